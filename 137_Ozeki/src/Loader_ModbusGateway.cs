/*
 * Registers OzC_UserStandard under the IOzSMSApplication type selector, then sets the Modbus
 * gateway app's desktop and start-menu options before asking the installed-apps manager to install
 * it if it is not yet installed.
 */
namespace Ozeki
{
    public class Loader_ModbusGateway: OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_UserStandard));
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            OzAppModbusGw.Instance.CanInstallOnDesktop = true;
            OzAppModbusGw.Instance.CanInstallInStartMenu = true;
            // The start-menu entry goes under this subfolder name.
            OzAppModbusGw.Instance.StartmenuSubfolder = "Devices";

            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppModbusGw.Instance);
        }
    }
}
