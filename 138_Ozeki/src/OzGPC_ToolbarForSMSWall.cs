/*
 * Builds the SMS Wall toolbar with Home, Post, Fullscreen, Clear, Addresses and Events buttons.
 * Post opens the post dialog. Clear opens a yes/no box, and only a result of Ok goes on to call
 * the app's CallOnClearSMSWall. Dispose detaches the click and message handlers before disposing
 * each child and clearing the field.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarForSMSWall : OzGPC_Toolbar
    {
        private OzGPC_SMSWallPostDialog _postDialog;
        private OzGPC_ToolbarButton _postButton;
        private OzGPC_ToolbarButton _clearButton;
        private OzGPC_MessageBox _msgBox;

        public OzGPC_ToolbarForSMSWall(OzApp app, OzGPC rightContent = null) : base(rightContent, "OzAppSMSWall_image.svg", true)
        {

            // Matches the sitemap prefix set in CreatePages. The navigation buttons use it
            // together with _blank as their target.
            string skin_prefix = "/" + app.AppName;

            _postDialog = new OzGPC_SMSWallPostDialog();

            AddIcon(OzAppSMSWall.PageName_SMSWallHome, new OzGPC_ToolbarButton("Home.svg", OzAppSMSWall.PageName_SMSWallHome),
                    enableWhenSelected: false, isToggle: false, 
                    targetPage: skin_prefix, 
                    clickAction: OzTargetPage._blank);

            AddSeparator(false);

            // Its click handler is attached further down, after the navigation icons are added.
            _postButton = new OzGPC_ToolbarButton("img_keyword_moderation_mini.svg", "Post",
                                                  "Post some messages to the display");
            this.AddIcon(_postButton);
            this.AddIcon(new OzGPC_ToolbarButton_Fullscreen("fullscreen.svg", "Fullscreen",
                                                 "Display the messages in full screen", new OzGPC_WelcomeDisplay(false)), false, true);
            _clearButton = new OzGPC_ToolbarButton("CleanupWithoutClock_top_menu.svg", "Clear", "Clear messages from the display");
            // The OnClick script is set up before the server-side handler is attached, the same
            // order the Post button uses.
            _clearButton.JS.Script.InitScript(OzScriptType.OnClick);
            _clearButton.JS.OnClick += JS_Clear;
            this.AddIcon(_clearButton);

            AddSeparator(false);

            AddIcon(OzAppSMSWall.PageName_SendSMS, new OzGPC_ToolbarButton("addressbook_Standard_mini.svg", "Addresses", "Setup an address book to collect phone numbers"), true, false,
                skin_prefix,
                OzTargetPage._blank);

            AddIcon(OzAppSMSWall.PageName_SMSWallLogs, new OzGPC_ToolbarButton("Page_Events_icon.svg", "Events"), isToggle: false, enableWhenSelected: false,
                targetPage: skin_prefix,
                clickAction: OzTargetPage._blank);

            this._postButton.JS.Script.InitScript(OzScriptType.OnClick);
            this._postButton.JS.OnClick += JS_OnClick;

            // Label styling is applied through CSSUpdate before the label is placed in the message
            // box.
            OzGPC_Label label = new OzGPC_Label("Are you sure?", fontSize: "20px");
            label.CSS.Box.MarginTop = "8px";
            label.CSSUpdate();
            // The box only collects the answer. The actual clearing happens in
            // _msgBox_OnMessageArrived.
            _msgBox = new OzGPC_MessageBox(label, "Warning", OzMessageBoxType.YesNo);
            _msgBox.OnMessageArrived += _msgBox_OnMessageArrived;

            // The message box and the post dialog's alert are added as children of the toolbar, so
            // Show has something rendered to display.
            this.Add(_msgBox);

            this.Add(_postDialog.AlertDialog);
            // Reading Instance here can create the app singleton if it does not exist yet.
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        /// <summary>
        /// Any result other than Ok, including closing the box, leaves the wall unchanged.
        /// </summary>
        void _msgBox_OnMessageArrived(object sender, OzMessageBoxArgs e)
        {
            if (e.Result != OzMessageBoxResult.Ok)
                return;
            OzAppSMSWall.Instance.CallOnClearSMSWall();
        }

        /// <summary>
        /// Only asks for confirmation. Nothing is cleared until the box reports Ok.
        /// </summary>
        private void JS_Clear(object sender, OzAjaxUpdateArgs e)
        {
            if (_msgBox == null)
                return;
            _msgBox.Show();
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _postDialog.AlertDialog.Show();
        }

        /// <summary>
        /// Checks IsDisposed both before and after taking the lock, so concurrent calls dispose
        /// only once. base.Dispose runs last, still inside the lock.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_clearButton != null)
                {
                    if (_clearButton.JS != null)
                        _clearButton.JS.OnClick -= JS_Clear;
                    _clearButton.Dispose();
                    _clearButton = null;
                }

                if (_postButton != null)
                {
                    if (_postButton.JS != null)
                        _postButton.JS.OnClick -= JS_OnClick;
                    _postButton.Dispose();
                    _postButton = null;
                }

                if (_postDialog != null)
                {
                    _postDialog.Dispose();
                    _postDialog = null;
                }

                if (_msgBox != null)
                {
                    _msgBox.OnMessageArrived -= _msgBox_OnMessageArrived;
                    _msgBox.Dispose();
                    _msgBox = null;
                }

                base.Dispose();
            }
        }
    }
}
