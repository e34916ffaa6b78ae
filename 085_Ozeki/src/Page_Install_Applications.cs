/*
 * Install page for users and applications: the left box lists what is already installed, and the
 * right box lists application types that can be installed. With a gateway app, both sides use that
 * app's list, caption and type selector; without one they use defaults.
 */
using Ozeki.Common;
namespace Ozeki
{
    public class Page_Install_Applications : OzGPC_BlueInstallPage
    {
        private OzAppGw _app;
        public Page_Install_Applications( OzAppGw app ) :
            base()
        {
            _app = app;
            base.Init();
        }
        public Page_Install_Applications() :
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
            return _app == null ? new OzGPC_ApplicationList() : new OzGPC_ApplicationList( _app );
        }
        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            // Sets the right box's caption and footer, then fills the install list from the
            // selector; each item links to the solo application install page.
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon( _app == null ? "Add user or application" : _app.Text_AddPanelAdd() );
            Right.Footer.Content = new OzGPC_Label( "Click install" );
            var plist = new OzGPC_ApplicationInstallList();
            var selection = _app == null ? new OzTypeSelector_SMSApplications() : _app.AvailableAppsForInstall();
            plist.RegisterTypeSelector( selection, false );
            return plist;
        }
    }
}
