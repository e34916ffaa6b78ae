/*
 * Sets up the application install page: the left box lists installed users and applications, and
 * the right box lists SMS application types that can be installed, each linking to its own install
 * action.
 */
namespace Ozeki
{
	public class Page_Install_Applications : OzGPC_BlueInstallPage
	{
        protected override OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return new OzGPC_ApplicationList();
        }

        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Add user or application");
            Right.Footer.Content = new OzGPC_Label("Click install");

            OzGPC_ApplicationInstallList list = new OzGPC_ApplicationInstallList();
            list.RegisterTypeSelector(new OzTypeSelector_SMSApplications(), false);

            return list;
        }
    }
}
