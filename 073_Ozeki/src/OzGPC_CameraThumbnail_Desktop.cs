/*
 * Camera thumbnail in the small size that creates a desktop shortcut to the camera when clicked
 * and shows the result as an alert in all browsers.
 */
namespace Ozeki;

public class OzGPC_CameraThumbnail_Desktop : OzGPC_CameraThumbnail_Mini {
    public OzGPC_CameraThumbnail_Desktop(OzC_Camera camera) : base(camera) {
        JS.Script.InitScript(OzScriptType.OnClick);
        // Stops the click from reaching enclosing elements, so only the shortcut action runs.
        JS.Script.OnClick.Function.IsStopPropagation = true;
        JS.OnClick += Icon_OnClick;
        OzGPCEx_ToolTip.AddToolTip(this, "Create shortcut on the desktop.");
    }

    void Icon_OnClick(object sender, OzAjaxUpdateArgs e) {
        if (OzGPC_CreateDesktopIcon.CreateShortcut(e, _camera, out var errorMessage)) {
            AlertAllBrowsers("Created shortcut on the desktop!");
        } else if (!string.IsNullOrEmpty(errorMessage)) {
            AlertAllBrowsers(errorMessage);
        }
    }

    public override void Dispose() {
        if (IsDisposed) return;

        // Checked again under the lock, so the handler is detached and the base disposed only once
        // even when calls run concurrently.
        lock (SYNC) {
            if (IsDisposed) return;
            if (JS != null) {
                JS.OnClick -= Icon_OnClick;
            }
            base.Dispose();
        }
    }

}
