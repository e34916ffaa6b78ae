/*
 * Install page for one connection type that returns to Home and fills its left blue box with the
 * type's nice name and an information panel built from that type.
 */
using System;
using Ozeki;

namespace Ozeki
{
    public class Page_InstallSoloWithInfoPanel : Page_Install_Solo
    {
        public Page_InstallSoloWithInfoPanel() : base("Install connection")
        {
            InstallPage = "Home";
        }

        public override void SetupLeftSideBlueBox(System.Type installType)
        {
            string friendlyTypeName = OzEntityDescription.Create(installType).NiceTypeName;
            Left = new OzGPC_BlueBox(new OzGPC_BlueCaptionWithIcon(friendlyTypeName), new OzGPC(), new OzGPC_InformationPanel(installType), new OzGPC());
        }

    }
}
