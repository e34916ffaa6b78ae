/*
 * Makes a camera mini-thumbnail clickable so that a click asks OzGPC_CreateDesktopIcon to create a
 * desktop shortcut for its camera, then reports the outcome with AlertAllBrowsers. The click
 * handler is hooked in the constructor and unhooked in Dispose.
 */
namespace Ozeki
{
    public class OzGPC_CameraThumbnail_Desktop : OzGPC_CameraThumbnail_Mini
    {   
        public OzGPC_CameraThumbnail_Desktop(OzC_Camera camera) : base(camera)
        {
            base.JS.Script.InitScript(OzScriptType.OnClick);
            base.JS.Script.OnClick.Function.IsStopPropagation = true;
            JS.OnClick += Icon_OnClick;
           OzGPCEx_ToolTip.AddToolTip(this, "Create shortcut on the desktop.");
        }

        private void Icon_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (OzGPC_CreateDesktopIcon.CreateShortcut(e, _camera, out string error))
            {
                AlertAllBrowsers("Created shortcut on the desktop!");
                return;
            }

            // A failed attempt with a null or empty error message stays silent; only a non-empty
            // message is shown.
            if (!string.IsNullOrEmpty(error))
            {
                AlertAllBrowsers(error);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            // IsDisposed is checked again under SYNC so that two concurrent Dispose calls cannot
            // both unhook the handler and dispose the base.
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (JS != null)
                {
                    JS.OnClick -= Icon_OnClick;
                }

                base.Dispose();
            }
        }
    }
}
