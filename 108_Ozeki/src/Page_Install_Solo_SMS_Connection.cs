/*
 * Install page for SMS applications and connections. It chooses an install list by the interface a
 * type implements, and it applies a license count limit to network SMS client connections. For a
 * type implementing IOzSMSNetConnection, showInstallFormGenerated asks the
 * OzConstraint_SMSConnectionCount singleton whether another client may be installed. If one may,
 * it defers to the base form; if not, it paints the left blue box and replaces the right content
 * with a limit message. All other types go straight to the base form.
 */
using System;
#region using directives



using System.Linq;

#endregion

namespace Ozeki
{
	/// <summary>
    /// Install SMS 
	/// </summary>
	public class Page_Install_Solo_SMS_Connection : Page_Install_Solo
	{
        #region Vars.Static
        #endregion

        #region Methods.Private 
        #endregion

        #region Methods.Protected 
        #endregion

        #region Methods.Public 

        public override OzGPC_BlueInstallList SetupInstallList(Type t)
        {
            // The application check runs first, so a type implementing both interfaces gets the
            // application list. A type implementing neither gets null.
            if (typeof(IOzSMSApplication).IsAssignableFrom(t))
                return new OzGPC_ApplicationInstallList();
            else if (typeof(IOzSMSConnection).IsAssignableFrom(t))
                return new OzGPC_ConnectionInstallList();

            return null;
        }
        
        protected override void showInstallFormGenerated(Type installType)
        {
            // if type is SMS client extension
            if (installType.GetInterfaces().Contains<Type>(typeof(IOzSMSNetConnection)))
            {
                // if we can install one 
                if (OzConstraint_SMSConnectionCount.Instance.CanInstallSMSClient())
                {
                    base.showInstallFormGenerated(installType);
                }
                else
                {
                    displayLicenseLimitMessage(installType);
                }
                // This return keeps the final base call from running, which would otherwise show
                // the install form even when the limit blocks it.
                return;
            }

            base.showInstallFormGenerated(installType);
        }

        private void displayLicenseLimitMessage(Type installType)
        {
            // The footer text is set before the panels are painted and the message is placed.
            SetRightFooterText("Upgrade your SMS license to install another SMS connection.");

            // paint left and right panel
            SetupLeftSideBlueBox(installType);

            // create license exceed warning message
            OzGPC message_parent = createLicenseLimitMessage();

            // display warning message
            Right.Main.Content = message_parent;

            return;
        }

        private OzGPC createLicenseLimitMessage()
        {
            // Items appear in the order they are added: title, explanation, then link.
            OzGPC_List result_holder = new OzGPC_List();
            
            // [Section title]
            OzGPC_SectionTitle message_SectionTitle = new OzGPC_SectionTitle("License limitation", "You have reached the maximum number of SMS connections your license allows you to use.");
            result_holder.Add(message_SectionTitle);

            // [explanation]
            OzGPC_Label message_explanation = new OzGPC_Label("We are happy you like this system, in order to upgrade your license to be able to install another SMS connection, please open the following link.");
            result_holder.Add(message_explanation);

            // [hyperlink]
            OzGPC_Hyperlink site = new OzGPC_Hyperlink("https://www.product-site.example", "Click here to go to https://www.product-site.example.");
            result_holder.Add(site);

            return result_holder;
        }
        #endregion

        #region Inheritance
        #endregion

        // constructors

        #region Constructors
        public Page_Install_Solo_SMS_Connection() :  base("Install connection") { InstallPage = "Driver install"; Left = new OzGPC_ServiceProviderList(); }
        /// <summary>
        /// Setup is delegated entirely to the parameterless constructor.
        /// </summary>
        public Page_Install_Solo_SMS_Connection(OzApp app) : this() { }
        #endregion

    }
    
}
