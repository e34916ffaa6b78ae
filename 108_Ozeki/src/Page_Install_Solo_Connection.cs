namespace Ozeki
{
    using System;
    using System.Linq;

    public class Page_Install_Solo_Connection : Page_Install_Solo
    {
        public Page_Install_Solo_Connection()
            : base("Install connection")
        {
            InstallPage = "Driver install";
            this.Left = new OzGPC_ServiceProviderList();
        }


        /// <summary>
        /// Same choice as on the application install page: applications first, then connections,
        /// otherwise null.
        /// </summary>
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


        /// <summary>
        /// Only types that implement IOzSMSNetConnection count against the licence. Everything else
        /// installs without a check.
        /// </summary>
        protected override void showInstallFormGenerated(Type installType)
        {
            //Still install it if it is not an SMS client, but do not install it in case we hit the sms client limit
            if (installType.GetInterfaces().Contains(typeof(IOzSMSNetConnection)) == false)
            {
                base.showInstallFormGenerated(installType);
                return;
            }

            if (OzConstraint_SMSConnectionCount.Instance.CanInstallSMSClient())
            {
                //the limit was not reached, we can install
                base.showInstallFormGenerated(installType);
                return;
            }

            //can not install an SMS client because the limit is reached
            displayLicenseLimitMessage(installType);
        }

        /// <summary>
        /// Shows the licence message in the right panel in place of the install form. The left
        /// panel is still set up for the type.
        /// </summary>
        private void displayLicenseLimitMessage(Type installType)
        {
            SetRightFooterText("Upgrade your SMS license to install another SMS connection.");

            // Let's set Blue box properties
            SetupLeftSideBlueBox(installType);

            // Let's set Gui for new system
            OzGPC content = createLicenseLimitMessage();
            Right.Main.Content = content;
        }

        private OzGPC createLicenseLimitMessage()
        {
            OzGPC_List toReturn = new OzGPC_List();

            // Section title
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("License limitation", "You have reached the maximum number of SMS connections your license allows you to use.");
            toReturn.Add(title);

            // Text
            OzGPC_Label explain = new OzGPC_Label("We are happy you like this system, in order to upgrade your license to be able to install another SMS connection, please open the following link.");
            toReturn.Add(explain);

            // Hyperlink
            OzGPC_Hyperlink OpenLink = new OzGPC_Hyperlink("https://vendor.example", "Click here to go to https://vendor.example.");
            toReturn.Add(OpenLink);

            return toReturn;
        }
    }
}
