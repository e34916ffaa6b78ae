/*
 * Builds the robot controller's title bar, which adds a label for the open file's path and keeps
 * it in step with the File parameter of each request.
 */
using System;

namespace Ozeki
{
    class OzGPC_TitleBarRobotController : OzGPC_TitleBarWithX
    {
        private OzGPC_Label _filePath;

        public OzGPC_TitleBarRobotController(OzApp app)
            : base(app)
        {
        }

        protected override void InitContent()
        {
            // Without an app there is no shortcut or name to show, so the bar is left empty and
            // CreateFileName never runs, leaving _filePath null.
            if (App == null) return;
            Shortcut = App.CreateShortCut();

            AddClass("TitleBarWithX");

            CreateLeftContainer();
            CreateAppIcon();
            CreateAppName();
            CreateIPLabel();
            CreateFileName();
            // The parts are added in this order into the left container, so CreateFileName must
            // run after CreateLeftContainer.
            createTitleLabel();
            CreateUserLabel();

            CreateMinimizeIcon();
            CreateFullScreenIcon();
            CreateCloseX();
        }

        protected void CreateFileName()
        {
            _filePath = new OzGPC_Label();
            _filePath.AddClass("TitleBarWithX_Label");
            LeftContent.Add(_filePath);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            base.IndexB(r);

            // Guards against a bar whose InitContent returned early with no label built.
            if (_filePath == null) return;
            string encodedFilePath;
            if (!r.RequestParamList.TryGetValue("File", out encodedFilePath))
            {
                // A request with no File parameter is a new, unsaved document, so the label is
                // cleared.
                _filePath.Text = null;
                _filePath.Refresh();
                return;
            }
            string newFilePath = CyneTraStrings.DecodeFromBase64String(encodedFilePath.TrimStart("File__".ToCharArray()));
            string currentFilePath = _filePath.Text;
            // A label holding the path with a leading asterisk counts as the same file, so that
            // text is kept rather than replaced by the bare path.
            if (currentFilePath == newFilePath || currentFilePath == "*" + newFilePath) return;
            _filePath.Text = newFilePath;
            _filePath.Refresh();
        }
    }
}
