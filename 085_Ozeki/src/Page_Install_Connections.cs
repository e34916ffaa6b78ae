/*
 * Install page for connections: the left box lists installed connections, and the right box lists
 * connection types that can be installed. With a gateway app, both sides use that app's list,
 * caption and type selector; without one they use defaults.
 */
using Ozeki.Common;
namespace Ozeki
{
    public class Page_Install_Connections : OzGPC_BlueInstallPage
    {
        private OzAppGw _app;
        public Page_Install_Connections( OzAppGw app ) :
            base()
        {
            _app = app;
            base.Init();
        }
        public Page_Install_Connections() :
            base()
        {
            base.Init();
        }
        protected override void Init()
        {
            // do nothing
        }
        protected override OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return _app == null ? new OzGPC_ServiceProviderList() : new OzGPC_ServiceProviderList( _app );
        }
        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            // Sets the right box's caption and footer, then fills the install list from the app's
            // selector or the default SMS network connection selector.
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon( _app == null ? "Add a connection" : _app.Text_ConnectionPanelAdd() );
            Right.Footer.Content = new OzGPC_Label( "Click install" );
            var plist = new OzGPC_ConnectionInstallList();
            var selection = _app == null ? new OzTypeSelector_SMSNetConnection() : _app.AvailableConnectionsForInstall();
            plist.RegisterTypeSelector( selection, false );
            return plist;
        }
    }
}
