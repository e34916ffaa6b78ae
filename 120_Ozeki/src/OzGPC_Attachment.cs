/*
 * Builds one horizontal row for a file on disk: a link that downloads the file, a file-size
 * element and, if allowed, a delete icon. The constructor first resolves the path, then turns it
 * into a URL relative to ZenbeNex.DataDir. Clicking the icon deletes the file, empties the row and
 * raises OnAttachmentDeleted, which OzGPC_AttachmentUpload listens to so it can drop the path.
 * Dispose detaches the click handler before it releases the icon.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ozeki.Base;
using Ozeki.Html;

namespace Ozeki
{
    public class OzGPC_Attachment : OzGPC_List
    {
        /// <summary>
        /// Resolved path; the delete handler removes this file.
        /// </summary>
        private string _abspath;
        /// <summary>
        /// Stays null when the row is not deletable or the file was not found.
        /// </summary>
        private OzGPC_Image delImage;
        private bool _deleteable;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> hhs = base.HeadElements();
            hhs.Add(new OzHtmlHead_CSS("EmailAttachment.css"));
            return hhs;
        }

        /// <summary>
        /// A path that does not exist as given is tried relative to ZenbeNex.DataDir; if
        /// neither exists the row stays empty.
        /// </summary>
        public OzGPC_Attachment(string abspath, bool deleteable = true)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "3px";
            CSS.Box.MinHeight = "16px";
            CSSUpdate();

            _abspath = abspath;

            if (!File.Exists(_abspath))
            {
                // If _abspath is already rooted, Path.Combine returns it unchanged.
                _abspath = Path.Combine(ZenbeNex.DataDir, _abspath);
            }

            // Leaves the row with no children and _deleteable false.
            if (!File.Exists(_abspath)) return;

            _deleteable = deleteable;

            // create a URI relative of the path to ZenbeNex.DataDir
            var rootUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
            var fileUri = new Uri(_abspath, UriKind.Absolute);

            // get relative path from rootUri to fileUr
            string relativePath = rootUri.MakeRelativeUri(fileUri).ToString();

            // decedode it, download uses only decoded address
            relativePath = Uri.UnescapeDataString(relativePath);

            OzGPC_Label oLabel = new OzGPC_Label(Path.GetFileName(abspath));
            oLabel.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            oLabel.CSSUpdate();

            if (!relativePath.StartsWith("/"))
            {
                relativePath = "/" + relativePath;
            }

            // label & download
            Add(new OzGPC_Hyperlink(relativePath, oLabel, OzTargetPage._blank) { Download = true });
            // fileSize
            Add(new OzGPC_FileSize(abspath, true));

            if (_deleteable)
            {
                delImage = new OzGPC_Image("kuka_16x16.png");
                // The OnClick script is set up before the handler is attached.
                delImage.JS.Script.InitScript(OzScriptType.OnClick);
                delImage.Class = "attachmentdelete";
                delImage.JS.OnClick += I_OnClick;
                Add(delImage);
            }
        }

        private void I_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                if (File.Exists(_abspath))
                {
                    File.Delete(_abspath);
                }

                // Removes the link, size and icon so the row shows as empty.
                Clear(false);
                Refresh();

                // The handler in OzGPC_AttachmentUpload matches on this file name to find which
                // path to remove.
                CallOnAttachmentDeleted(new OzAttachmentArgs(Path.GetFileName(_abspath), _abspath));
            }
            catch { }
        }

        #region DeleteEvent

        public event EventHandler<OzAttachmentArgs> OnAttachmentDeleted;

        private void CallOnAttachmentDeleted(OzAttachmentArgs args)
        {
            // An exception thrown by a subscriber is logged instead of being passed on to the
            // click.
            OnAttachmentDeleted.Raise(this, args,
                x =>
                {
                    OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not handle OnAttachmentDeleted event", x.Message, true);
                });
        }
        #endregion

        public override void Dispose()
        {
            if (IsDisposed) return;

            // The check is repeated inside the lock so two threads cannot both dispose the icon.
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (delImage != null)
                {
                    delImage.JS.OnClick -= I_OnClick;
                    delImage.Dispose();
                    delImage = null;
                }

                base.Dispose();
            }
        }
    }
}
