/*
 * Single-type install page for a connection; it shows the app's installed connections on the left,
 * and its InstallPage names the driver install page.
 */
using Ozeki.Common;
using System;
namespace Ozeki
{
    public class Page_Install_Solo_Connection : Page_Install_Solo
    {
        private OzAppGw _app;
        public Page_Install_Solo_Connection( OzAppGw app ) :
            base( "Install connection" )
        {
            _app = app;
            InstallPage = OzAppGw.PageName_Gateway_DriverInstall;
            Left = new OzGPC_ServiceProviderList( app );
        }
        public override OzGPC_BlueInstallList SetupInstallList( Type t )
        {
            // Application types are matched first, then connection types, and any other type
            // yields null.
            if( typeof( IOzSMSApplication ).IsAssignableFrom( t ) )
            {
                return new OzGPC_ApplicationInstallList();
            }
            else if( typeof( IOzSMSConnection ).IsAssignableFrom( t ) )
            {
                return new OzGPC_ConnectionInstallList();
            }
            return null;
        }
        protected override void showInstallFormGenerated( Type installType )
        {
            base.showInstallFormGenerated( installType );
        }
    }
}
