/*
 * A red Kill button that calls Kill on the given application when clicked. Dispose unhooks the
 * click handler and drops the application.
 */
namespace Ozeki
{
    /// <summary>
    /// A button that stops a running external application.
    /// </summary>
    public class OzGPC_KillButton : OzGPC_Button
    {
        private OzAppExe _app;

        public OzGPC_KillButton(OzAppExe app) : base("Kill")
        {
            _app = app;
            Class = OzGPC_Button.RedControlButton;
            JS.OnClick += killButton_OnClick;
        }

        private void killButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Does nothing after Dispose has cleared the application.
            _app?.Kill();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            JS.OnClick -= killButton_OnClick;
            _app = null;
            base.Dispose();
        }
    }
}
