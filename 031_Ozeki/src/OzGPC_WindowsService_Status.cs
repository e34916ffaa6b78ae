/*
 * Builds a horizontal row showing a service status as text followed by a 16-pixel icon, with both
 * aligned to the end of the row.
 */
using System.ServiceProcess;

namespace Ozeki
{
    public class OzGPC_WindowsService_Status : OzGPC_List
    {
        public OzGPC_WindowsService_Status(ServiceControllerStatus status)
        {
            init(status);
        }

        public void init(ServiceControllerStatus status) {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            var imgStatus = new OzGPC_Image();
            // Only these four states get an icon source; any other status, such as Paused, leaves
            // the image without one while the label still shows the name.
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    imgStatus.Src = "green-tick.png";
                    break;
                case ServiceControllerStatus.Stopped:
                    imgStatus.Src = "red-x.png";
                    break;
                case ServiceControllerStatus.StartPending:
                    imgStatus.Src = "grey-tick.png";
                    break;
                case ServiceControllerStatus.StopPending:
                    imgStatus.Src = "grey-x.png";
                    break;
            }

            imgStatus.CSS.Box.Height = "16px";
            imgStatus.CSS.Box.Width = "16px";
            imgStatus.CSSUpdate();

            // The label text is the enum member name, such as "Running", so the order of these
            // adds puts the text before the icon.
            this.Add_Label(status.ToString(),"auto","auto");
            Add(imgStatus,"16px","16px");

            CSS.Box.JustifyContent = BoxJustifyContent.Flex_End;
            CSSUpdate();
        }
    }
}
