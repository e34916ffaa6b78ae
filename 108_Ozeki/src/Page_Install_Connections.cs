/*
 * Builds the connection install page: the left box lists installed connections, and the right box
 * offers SMS network connection types for install, with its own caption and footer.
 */
namespace Ozeki
{
    public class Page_Install_Connections : OzGPC_BlueInstallPage
    {
        protected override OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return new OzGPC_ServiceProviderList();
        }

        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Add a connection");
            Right.Footer.Content = new OzGPC_Label("Click install");

            OzGPC_ConnectionInstallList list = new OzGPC_ConnectionInstallList();
            list.RegisterTypeSelector(new OzTypeSelector_SMSNetConnection(), false);

            return list;
        }
    }
}
