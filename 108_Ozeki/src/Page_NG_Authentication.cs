/*
 * Builds the authentication page from two boxes: the left holds the authentication menu group, and
 * the right holds the admin view of the authentication provider manager. The menu group class is
 * also placed on the welcome page and defines page-name constants. Its items use a reddish title
 * colour and a grey item colour.
 */
namespace Ozeki
{
    public class Page_NG_Authentication : Page_DoubleBox
    {
        public Page_NG_Authentication()
        {
            base.Left.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Authentication");
            base.Left.Main.Content = new OzGPC_NGR_Authentication();

            base.Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Authentication providers");
            base.Right.Main.Content = OzAuthenticationProviderManager.Instance.Admin();
        }
    }

    internal class OzGPC_NGR_Authentication : OzGPC_FrontMenuGroup
    {
        public const string PageName_NGAuthentication = "NGAuthentication";
        public const string PageName_InstallConnections = "Add connection";
        public const string PageName_InstallApplications = "Add applications";

        /// <summary>
        /// These are constants because they are passed to the base constructor call, where instance
        /// fields cannot be used.
        /// </summary>
        const string colorAccountingTitle = "#A06060";
        const string colorAccounting = "#303030";

        public OzGPC_NGR_Authentication()
            : base("Authentication", colorAccountingTitle)
        {
            Group.Add(new OzGPC_FrontMenuItem("/?a=Authentication+providers", "accounting.png", "Authentication providers", "Use LDAP, SQL, HTTP, Radius, etc...", colorAccounting));
            // This link is built from PageName_NGAuthentication, so renaming that page only needs
            // the constant changed.
            Group.Add(new OzGPC_FrontMenuItem("/?a=" + PageName_NGAuthentication, "credits.png", "Create local users", "Create local user accounts", colorAccounting));
            Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "glasses.png", "Create user groups", "Change my password", colorAccounting));
            Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "invoice.png", "Grant privileges", "Write an invoice for a period", colorAccounting));
            Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "notifications.png", "Change my password", "Setup notifications", colorAccounting));
        }
    }
}
