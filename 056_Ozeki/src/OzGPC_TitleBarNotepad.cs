/*
 * Extends the title bar with a label showing the open file's path. InitContent builds the bar in a
 * fixed order, placing the file label between the IP label and the license info. IndexB updates
 * that label on every render from the request's File parameter.
 */
namespace Ozeki
{
    /// <summary>
    /// Represents a gpc title bar notepad.
    /// </summary>
    internal class OzGPC_TitleBarNotepad : OzGPC_TitleBarWithX
    {
        #region Fields (1)

        private OzGPC_Label _filePath;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_TitleBarNotepad" /> class.
        /// </summary>
        /// <param name="app">The application.</param>
        public OzGPC_TitleBarNotepad(OzApp app)
            : base(app)
        {
        }

        #endregion Constructors

        #region Methods (4)

        // Protected Methods (2)

        /// <summary>
        /// Initialize the content.
        /// </summary>
        protected override void InitContent()
        {
            // Without an app there is nothing to build. _filePath then stays null, which makes
            // IndexB skip its update.
            if (App == null)
            {
                return;
            }

            Shortcut = App.CreateShortCut();

            AddClass("TitleBarWithX");
            CreateLeftContainer();
            CreateAppIcon();
            CreateAppName();
            CreateIPLabel();
            CreateFileName();
            CreateLicenseInfo();
            CreateUserLabel();
            CreateMinimizeIcon();
            CreateFullScreenIcon();
            CreateCloseX();
        }

        /// <summary>
        /// Creates the name of the file.
        /// </summary>
        protected void CreateFileName()
        {
            _filePath = new OzGPC_Label();
            _filePath.AddClass("TitleBarWithX_Label");
            // Adds to LeftContent, so it must run after CreateLeftContainer.
            LeftContent.Add(_filePath);
        }

        // Public Methods (1)

        public override void IndexB(OzHttpRequestParams r)
        {
            base.IndexB(r);

            if (_filePath == null)
            {
                return;
            }

            string sourceFile;
            if (!r.RequestParamList.TryGetValue("File", out sourceFile))
            {
                // No File parameter means no open file, so the label is cleared.
                _filePath.Text = null;
                _filePath.Refresh();
                return;
            }

            var path = sourceFile.TrimStart("File__".ToCharArray()).DecodeFromBase64String();
            var oldPath = _filePath.Text;
            // An unchanged path avoids a needless refresh. A label of "*" plus the same path also
            // counts as unchanged, so an existing star prefix is kept rather than reset.
            if (oldPath == path || oldPath == "*" + path)
            {
                return;
            }

            _filePath.Text = path;
            _filePath.Refresh();
        }

        #endregion Methods
    }
}
