/*
 * Solo install page for connections, showing installed connections on the left and choosing an
 * install list by type. Modbus installs are guarded by the license count constraint. When the
 * limit is reached, the right side shows a license message and an upgrade link instead of the
 * install form.
 */
namespace Ozeki
{
    public class Page_Install_Solo_Connection : Page_Install_Solo
    {
        public Page_Install_Solo_Connection() : base("Install connection")
        {
            InstallPage = "Driver install";
            Left = new OzGPC_ServiceProviderList();;
        }

        public override OzGPC_BlueInstallList SetupInstallList(System.Type t)
        {
            if (typeof(IOzSMSApplication).IsAssignableFrom(t))
            {
                return new OzGPC_ApplicationInstallList();
            }
            if (typeof(OzC_ModbusConn).IsAssignableFrom(t))
            {
                return new OzGPC_ConnectionInstallList();
            }
            
            return null;
        }

        /// <summary>
        /// Only types whose direct base class is OzC_ModbusConn go through the license check; every
        /// other type, OzC_ModbusConn itself included, goes straight to the base form.
        /// </summary>
        protected override void showInstallFormGenerated(System.Type installType)
        {
            if (installType.BaseType != typeof(OzC_ModbusConn))
            {
                base.showInstallFormGenerated(installType);
                return;
            }
            if(OzConstraint_ModbusConnectionCount.Instance.CanInstallModbusC())
            {
                base.showInstallFormGenerated(installType); 
            }
            else
            {
                displayLicenseLimitMessage(installType);
            }
        }
        
        /// <summary>
        /// Sets the right footer text and the left box for the type, then replaces the right main
        /// content with the license message.
        /// </summary>
        private void displayLicenseLimitMessage(System.Type installType)
        {
            SetRightFooterText("Upgrade your Modbus license to install another Modbus connection.");
            SetupLeftSideBlueBox(installType);
            OzGPC content = createLicenseLimitMessage();
            Right.Main.Content = content;
        }

        /// <summary>
        /// Adds a section title, an explanatory label and the upgrade hyperlink to the list in that
        /// order.
        /// </summary>
        private OzGPC createLicenseLimitMessage()
        {
            OzGPC_List list = new OzGPC_List();
            
            OzGPC_SectionTitle sec = new OzGPC_SectionTitle("License limitation",
                "You have reached the maximum number of Modbus connections your license allows you to use.");
            list.Add(sec);

            OzGPC_Label label = new OzGPC_Label("We are happy you like this system, in order to upgrade your " +
                                                "license to be able to install another Modbus connection, " + 
                                                "please open the following link.");
            list.Add(label);

            OzGPC_Hyperlink link = new OzGPC_Hyperlink(
                "https://license-upgrade.example",
                "Click here to go to https://license-upgrade.example.");
            list.Add(link);
            return list;
        }
    }
}
