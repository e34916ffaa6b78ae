using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The Camera Recorder's split view: the live view of every camera device side by side.
    /// </summary>
    public class Page_CameraSplitViewManager : OzGPC_List
    {
        public Page_CameraSplitViewManager()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            var cameras = OzConnectionManager.Instance.Select().Where(x => x is OzC_CameraDevice).Query();
            if (cameras.Count == 0)
            {
                this.Add_Label("No camera found.");
                return;
            }
            foreach (OzC_CameraDevice camera in cameras)
            {
                var view = new OzGPC_CameraViewer(camera);
                view.CSS.Box.Width = "48%";
                view.CSSUpdate();
                Add(view);
            }
        }
    }
}
