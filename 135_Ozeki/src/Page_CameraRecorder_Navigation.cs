using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_CameraRecorder_Navigation : Page_NavigationPanel
    {
        // Present page ID.
        //
        public const string PAGE_ID = "CameraRecorder_Navigation";

        // A page that returns the home page of the application.
        //
        protected override IEnumerable<Type> GetPagesList =>
            OzAppCameraRecorder.HomePages;

        // Constructor, creates empty element.
        //
        public Page_CameraRecorder_Navigation()
        {
            this.ID = PAGE_ID;
        }

        // Return the node of the camera recorder page linked to the page type.
        //
        public static string GetNodeUrl(Type page)
        {
            // Gives the zero-based position in HomePages; a type not in the list gives -1, for
            // example "CameraRecorder_Navigation_SelectedPanel=-1".
            int index = OzAppCameraRecorder.HomePages.IndexOf(page);
            return "CameraRecorder_Navigation_SelectedPanel=" + index;
        }
    }
}
