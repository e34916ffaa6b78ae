/*
 * An upload control that puts a drag-and-drop uploader next to a vertical list of OzGPC_Attachment
 * rows. It keeps the uploaded paths in AbsPaths, which form binding reads and writes through
 * IOzInputCollection. An upload travels from Uploader.OnFileUploaded through filemanager_Upload
 * into AddAttachment, which adds both a row and the path. A delete travels the other way: a row's
 * OnAttachmentDeleted reaches Attachment_OnDeleted, which removes the row and the path and raises
 * this control's own OnAttachmentDeleted. Each constructor creates Filemanager before Init,
 * because Init configures Filemanager and subscribes to its uploader.
 */
using Ozeki.Base;
using Ozeki.Drawing;
using Ozeki.Html;
using System.IO;
using System.Collections.Generic;
using System;

namespace Ozeki
{
    public class OzGPC_AttachmentUpload : OzGPC_List, IOzInputCollection, IName
    {
        /// <summary>
        /// Set in each constructor before Init runs; null after Dispose.
        /// </summary>
        public OzGPC_FileUploadDragNDrop Filemanager;

        public string Name { get; set; }

        /// <summary>
        /// Holds each path at most once. TryParse and SetValueOfObject copy from this list, so it
        /// is the control's value.
        /// </summary>
        public OzAttachmentList AbsPaths { get; private set; }

        #region Display purpose

        /// <summary>
        /// Can hold more rows than AbsPaths has paths, because AddAttachment adds a row even for a
        /// path it already has.
        /// </summary>
        public OzGPC_List AttachmentDisplay { get; private set; }

        public int AttachmentCount { get { return AbsPaths.Count; } }

        #endregion

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> hhs = base.HeadElements();
            hhs.Add(new OzHtmlHead_CSS("EmailAttachment.css"));
            return hhs;
        }

        /// <summary>
        /// Goes through the style overload to the name overload with "Attachments".
        /// </summary>
        public OzGPC_AttachmentUpload() : this(OzAttachmentStyle.Normal, false)
        {

        }

        public OzGPC_AttachmentUpload(OzAttachmentStyle style = OzAttachmentStyle.Normal, bool multiple = false) : this("Attachments", style, multiple)
        {

        }

        /// <summary>
        /// Filemanager exists only after the chained constructor has run, so the extension is set
        /// here, afterwards.
        /// </summary>
        public OzGPC_AttachmentUpload(string extension, bool isMultiple, OzAttachmentStyle style = OzAttachmentStyle.Normal) : this("Attachments", style, isMultiple)
        {
            Filemanager.Uploader.Extension = extension;
        }

        public OzGPC_AttachmentUpload(string name, OzAttachmentStyle style = OzAttachmentStyle.Normal, bool multiple = false)
        {
            ItemDistance = "5px";

            Filemanager = new OzGPC_FileUploadDragNDrop();

            Init(name, style, multiple);
        }
        /// <summary>
        /// Where is the folder root that will be the root for the uploader.
        /// </summary>
        /// <param name="path"></param>
        public OzGPC_AttachmentUpload(string path)
        {
            // A single string argument picks this constructor, not the name overload, because C#
            // prefers an overload that needs no default arguments; new OzGPC_AttachmentUpload("x")
            // therefore sets the uploader's folder, not the name.
            ItemDistance = "5px";

            Filemanager = new OzGPC_FileUploadDragNDrop("", path);

            Init("Attachments", OzAttachmentStyle.Normal, false);
        }

        public OzGPC_AttachmentUpload(string path, bool multiple)
        {
            ItemDistance = "5px";

            Filemanager = new OzGPC_FileUploadDragNDrop("", path);

            Init("Attachments", OzAttachmentStyle.Normal, multiple);
        }

        protected void Init(string name, OzAttachmentStyle style = OzAttachmentStyle.Normal, bool multiple = false)
        {
            AbsPaths = new OzAttachmentList(new());

            AttachmentDisplay = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "3px"
            };

            Filemanager.Uploader.Multiple = multiple;
            // Detached again in Dispose.
            Filemanager.Uploader.OnFileUploaded += filemanager_Upload;

            // Normal gives a fixed 400px uploader. QuickEmail turns the control into a 58px-high
            // horizontal strip with items aligned to the bottom.
            if (style == OzAttachmentStyle.Normal)
            {
                Filemanager.CSS.Box.Width = "400px";
            }
            else
            {
                Filemanager.CSS.Box.MinWidth = "220px";
                Filemanager.CSS.Box.Width = "100%";
                Filemanager.CSS.Box.MarginLeft = "10px";

                Orientation = OzListItemType.Horizontal;
                CSS.Box.AlignItems = BoxAlignItems.Flex_End;
                CSS.Box.Height = "58px";

                CSSUpdate();

                AttachmentDisplay.AddClass("AttachList");
            }

            Filemanager.CSSUpdate();

            // The attachment list comes first, then the uploader.
            AddItems(AttachmentDisplay, Filemanager);
        }

        protected void filemanager_Upload(object sender, FileUploadEventArgs e)
        {
            // In single-file mode a new upload replaces the old one: upload a.txt, then b.txt, and
            // only b.txt is left. This also raises OnAttachmentsCleared.
            if (!Filemanager.Uploader.Multiple) ClearAttachments(); // remove those collected earlier

            AddAttachment(e.Path);
        }


        #region IOzCollection implementation

        /// <summary>
        /// Null or an empty list clears everything. A non-empty list is added to what is already
        /// there without clearing first, so [a] plus SetValue([b]) gives [a, b]. Any other type is
        /// ignored.
        /// </summary>
        public void SetValue(object value)
        {
            if (value != null)
            {
                if (value is not OzAttachmentList coll) return;

                if (coll.Count > 0)
                {
                    foreach (var item in coll)
                    {
                        AddAttachment(item, true);
                    }
                }
                else if (coll.Count == 0)
                {
                    ClearAttachments(true);
                    return;
                }
            }
            else ClearAttachments(true);
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            SetValue(item);
        }

        /// <summary>
        /// Ignores the request data and returns a new list copied from AbsPaths, so it always
        /// succeeds.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            to = new OzAttachmentList();
            foreach (string item in AbsPaths)
            {
                ((OzAttachmentList)to).Add(item);
            }
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            // Replaces the target list's contents with AbsPaths.
            if (obj is not OzAttachmentList coll) return;

            coll.Clear();
            foreach (string item in AbsPaths)
            {
                coll.Add(item);
            }
        }
        #endregion

        /// <summary>
        /// Each row is deletable because the OzGPC_Attachment default is used.
        /// </summary>
        public virtual void AddAttachment(string abspath, bool isLoad = false)
        {
            OzGPC_Attachment oA = new OzGPC_Attachment(abspath);
            oA.OnAttachmentDeleted += Attachment_OnDeleted;

            AttachmentDisplay.Add(oA);
            AttachmentDisplay.Refresh();

            if (AbsPaths.Contains(abspath)) return;

            AbsPaths.Add(abspath);
        }

        /// <summary>
        /// Handlers are detached before each row is removed, so removed rows no longer call back
        /// into this control. OnAttachmentsCleared is raised even when the list was already empty.
        /// </summary>
        public virtual void ClearAttachments(bool isRefresh = true)
        {
            while (AttachmentDisplay.Count > 0)
            {
                if (AttachmentDisplay[0] is OzGPC_Attachment attachment)
                {
                    attachment.OnAttachmentDeleted -= Attachment_OnDeleted;
                }
                AttachmentDisplay.RemoveAt(0);
            }

            if (isRefresh) AttachmentDisplay.Refresh();

            AbsPaths.Clear();

            CallOnAttachmentsCleared();
        }

        protected void Attachment_OnDeleted(object sender, OzAttachmentArgs e)
        {
            OzGPC_Attachment att = sender as OzGPC_Attachment;
            att.OnAttachmentDeleted -= Attachment_OnDeleted;

            // "Forgotten"
            AttachmentDisplay.Remove(att);
            AttachmentDisplay.Refresh();

            // Matches by file name only, so the first stored path whose file name equals e.Name is
            // removed.
            string path = AbsPaths.Find(x => Path.GetFileName(x) == e.Name);
            AbsPaths.Remove(path);

            // Passes on the row's arguments unchanged, so subscribers get the deleted file's name
            // and path.
            CallOnAttachmentDeleted(e);
        }

        #region Implement the AttachmentDeleted event

        public event EventHandler<OzAttachmentArgs> OnAttachmentDeleted;

        private void CallOnAttachmentDeleted(OzAttachmentArgs args)
        {
            OnAttachmentDeleted.Raise(this, args);
        }
        #endregion

        #region AttachmentsCleared event

        public event EventHandler<EventArgs> OnAttachmentsCleared;

        private void CallOnAttachmentsCleared()
        {
            OnAttachmentsCleared.Raise(this, EventArgs.Empty);
        }
        #endregion

        public enum OzAttachmentStyle : byte
        {
            /// <summary>
            /// Byte-backed; QuickEmail is 1.
            /// </summary>
            Normal = 0,
            QuickEmail
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (AttachmentDisplay != null)
                {
                    // Runs before the display is disposed, so handlers are detached first; it also
                    // raises OnAttachmentsCleared during disposal.
                    ClearAttachments(false);
                    AttachmentDisplay.Dispose();
                    AttachmentDisplay = null;
                }

                if (Filemanager != null)
                {
                    if (Filemanager.Uploader != null)
                    {
                        Filemanager.Uploader.OnFileUploaded -= filemanager_Upload;
                    }
                    Filemanager.Dispose();
                    Filemanager = null;
                }

                base.Dispose();
            }
        }
    }
}
