using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ToolbarForCameraRecorder : OzGPC_Toolbar
    {
        // Constructor, adds elements to the toolbar.
        //
        public OzGPC_ToolbarForCameraRecorder(OzApp app, OzGPC rightContent = null)
            : base(rightContent, "OzAppCameraManager_image.svg")
        {
            // Every button except Detect navigates inside the app root, "/" plus the app name, and
            // reuses a page that is already open.
            string path = "/" + app.AppName;
            base.AddIcon("Home", new OzGPC_ToolbarButton("/Home.svg", "Home"), false, false, path, OzTargetPage._self);
            base.AddSeparator(false);
            //-------------------------------
#if IP_CAMERA_DISCOVERY
            if (CyneTraWindows.IsRunningOnWindows())
            {
                // Detect has no page name or path; it acts through its own click handler.
                base.AddIcon(new OzGPC_ToolbarButton_DetectIPCamera("/Search_top_menu.svg", "Detect"), false, false);
                base.AddSeparator(false);
            }
#endif
            base.AddIcon("Split", new OzGPC_ToolbarButton("/SplitviewCamera_top_menu.svg", "Split"), false, false, path, OzTargetPage._self);
            base.AddIcon("List", new OzGPC_ToolbarButton("/CameraList_top_menu.svg", "List"), false, false, path, OzTargetPage._self);
            var pages = OzAppCameraRecorder.Instance;
            base.AddIcon(pages.PageName_NavPanel_RecordingJobs, new OzGPC_ToolbarButton("/RecordingJobs_top_menu.svg", "Record"), false, false, path, OzTargetPage._self);
            base.AddIcon(pages.PageName_NavPanel_Recordings, new OzGPC_ToolbarButton("/Cassette_top_menu.svg", "Watch"), false, false, path, OzTargetPage._self);
            base.AddSeparator(false);
            //-------------------------------
            base.AddIcon(pages.PageName_NavPanel_Cleanup, new OzGPC_ToolbarButton("/Cleanup_top_menu.svg", "Cleanup"), false, false, path, OzTargetPage._self);
            base.AddIcon(pages.PageName_NavPanel_Events, new OzGPC_ToolbarButton("/Log_top_menu.svg", "Events"), false, false, path, OzTargetPage._self);
            base.AddSeparator(false);
            //-------------------------------
            base.AddExitButton();
        }
    }
}
