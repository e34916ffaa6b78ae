/*
 * Install page for a single user or application, with the installed list on the left.
 * SetupInstallList picks the install list from the type's interfaces, testing IOzSMSApplication
 * first and returning null for other types.
 */
namespace Ozeki
{
    using System;

    public class Page_Install_Solo_Application : Page_Install_Solo
    {
        public Page_Install_Solo_Application()
            : base("Install user/application")
        {
            InstallPage = "User install";
            Left = new OzGPC_ApplicationList();
        }


        public override OzGPC_BlueInstallList SetupInstallList(Type t)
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
