/*
 * Shows an audio file as a player above a read-only box with its file name, and serves as a form
 * input for that file's path. Setting AbsolutePath drives everything: it deletes the previously
 * held file and maps the new path to a web path under ZenbeNex.DataDir. It then registers that
 * path as static content so the player can load it, and refreshes both child controls. Form
 * parsing returns the current AbsolutePath instead of the submitted text.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzGPC_AudioFileInput : OzGPC_List, IInput<string>
    {
        public OzGPC_Audio Player { get; private set; }
        public OzGPC_TextBox FileNameBox
        {
            get;
            private set;
        }
        private string _absolutePath;
        public virtual string AbsolutePath
        {
            get { return _absolutePath; }
            set
            {
                // Assigning a new path deletes the file behind the previous one. Re-assigning the
                // same path, or null or empty, deletes nothing. A failed delete is only logged, so
                // the assignment still goes ahead.
                if (!string.IsNullOrEmpty(_absolutePath) && !string.IsNullOrEmpty(value)
                    && value != _absolutePath)
                {
                    try
                    {
                        ZenbeNex.DeleteFile(_absolutePath);
                    }
                    catch (Exception e)
                    {
                        OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Warning, "Could not delete old file " + _absolutePath + "." + e.Message);
                    }
                }

                _absolutePath = value;

                // A null or empty path stops here, leaving RelativePath, the player and the text
                // box showing the previous file.
                if (string.IsNullOrEmpty(_absolutePath))
                    return;

                // The trailing separator makes MakeRelativeUri treat the data folder as a
                // directory. For example, DataDir C:\Data and C:\Data\Audio\my file.wav give
                // Audio/my%20file.wav, which is unescaped to Audio/my file.wav, so the player path
                // is /Audio/my file.wav.
                Uri dataDir = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                Uri path = new Uri(_absolutePath);
                RelativePath = Uri.UnescapeDataString(dataDir.MakeRelativeUri(path).ToString());

                // Player and FileNameBox must exist here, which holds between construction and
                // Dispose. This is why the path constructor chains to this() before assigning.
                Player.Path = "/" + RelativePath;
                OzHttpRequestFilterStaticContent.RegisterContent("/" + RelativePath, _absolutePath, this);
                Player.Refresh();

                FileNameBox.Value = Path.GetFileName(_absolutePath);
                FileNameBox.Refresh();
            }
        }
        public string RelativePath { get; set; }

        public OzGPC_AudioFileInput(string absolutePath)
            : this()
        {
            AbsolutePath = absolutePath;
        }
        public OzGPC_AudioFileInput()
        {
            Orientation = OzListItemType.Vertical;

            ItemDistance = "5px";

            //Init File name txb
            FileNameBox = new OzGPC_TextBox();
            // Disabled so the box only displays the file name that AbsolutePath writes into it.
            FileNameBox.Enabled = false;

            //Init Player
            Player = new OzGPC_Audio("");

            //Css
            Player.CSS.Box.MaxWidth = "100%";
            Player.CSS.Box.Width = "300px";
            Player.CSSUpdate();

            Add<OzGPC_Audio>(Player);

            Add(FileNameBox, "100%", "auto");
        }

        #region IOzInput<string> Members
        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged;
        public string Name
        {
            get
            {
                return FileNameBox.Name;
            }
            set
            {
                FileNameBox.Name = value;
            }
        }
        /// <summary>
        /// An independent auto-property; nothing in this class ties it to AbsolutePath.
        /// </summary>
        public string Value { get; set; }
        #endregion

        #region IOzInput Members
        /// <summary>
        /// Null is ignored. A non-string value becomes null through the as-cast, which clears the
        /// stored path without deleting any file.
        /// </summary>
        public virtual void SetValue(object value)
        {
            if (value != null)
            {
                AbsolutePath = value as string;
            }
        }

        /// <summary>
        /// Always succeeds: any non-empty submitted text is replaced by the current AbsolutePath,
        /// while null or empty text is returned as is.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (!string.IsNullOrEmpty(from))
            {
                to = AbsolutePath;
                return true;
            }
            else
            {
                to = from;
                return true;
            }
        }
        #endregion

        public override void Dispose()
        {
            // IsDisposed is checked again inside the SYNC lock, so two concurrent calls dispose
            // the child controls only once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (Player != null)
                {
                    Player.Dispose();
                    Player = null;
                }
                if (FileNameBox != null)
                {
                    FileNameBox.Dispose();
                    FileNameBox = null;
                }

                base.Dispose();
            }
        }
    }
}
