/*
 * Single-type install page for a user or application, with the installed applications list on the
 * left; its InstallPage names the multi-type application install page, and SetupInstallList
 * chooses the install list from the type being installed.
 */
using Ozeki.Common;
using System;
namespace Ozeki
{
    public class Page_Install_Solo_Application : Page_Install_Solo
    {
        private OzAppGw _app;
        public Page_Install_Solo_Application( OzAppGw app ) :
            base( "Install user/application" )
        {
            _app = app;
            InstallPage = OzAppGw.PageName_Gateway_UserInstall;
            Left = new OzGPC_ApplicationList();
        }
        public Page_Install_Solo_Application() :
            this( null )
        {
        }
        protected override void Init( string caption )
        {
            base.Init( caption );
        }
        public override OzGPC_BlueInstallList SetupInstallList( Type t )
        {
            // IOzSMSApplication is checked before IOzSMSConnection, so a type that implements both
            // gets the application list; any other type yields null.
            if( typeof( IOzSMSApplication ).IsAssignableFrom( t ) )
            {
                return new OzGPC_ApplicationInstallList();
            }
            if( typeof( IOzSMSConnection ).IsAssignableFrom( t ) )
            {
                return new OzGPC_ConnectionInstallList();
            }
            return null;
        }
    }
}
