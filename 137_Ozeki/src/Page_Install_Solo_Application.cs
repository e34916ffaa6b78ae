/*
 * Solo install page for users and applications, with installed ones on the left; SetupInstallList
 * picks the install list by type, SMS applications first, then SMS connections, otherwise null.
 */
namespace Ozeki
{
    public class Page_Install_Solo_Application : Page_Install_Solo
    {
        public Page_Install_Solo_Application() : base("Install user/application")
        {
            InstallPage = "User install";
            Left = new OzGPC_ApplicationList();
        }

        public override OzGPC_BlueInstallList SetupInstallList(System.Type t)
        {
            if (typeof(IOzSMSApplication).IsAssignableFrom(t))
            {
                return new OzGPC_ApplicationInstallList();
            }
            if (typeof(IOzSMSConnection).IsAssignableFrom(t))
            {
                return new OzGPC_ConnectionInstallList();
            }
            
            return null;
        }
    }
}
