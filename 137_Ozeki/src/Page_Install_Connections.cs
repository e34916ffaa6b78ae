/*
 * Supplies the connections side of the install pages. The install list links each available type
 * to InstallSoloDriver with the type name and a no-cache suffix. The service provider list shows
 * installed Modbus connections and devices, excluding OzC_AnyModbusConnection, ordered by type
 * name and then name, with a count footer. The install page pairs that list with the Modbus
 * connection type selector.
 */
using Ozeki.Common;
using Ozeki.Libs.HttpLib;
using Ozeki.Libs.NiceGrid;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ConnectionInstallList : OzGPC_BlueInstallList
    {
        protected override OzGPC CreateInstallItem(System.Type type)
        {
            string getUrl = "?a=InstallSoloDriver&typetoinstall=" + CyneTraStrings.UrlEncode(type.Name) + CyneTraStrings.NoCacheRandomString();
            return new OzGPC_BlueInstallItem(type, getUrl);
        }
    }

    public class OzGPC_ServiceProviderList : OzGPC_ConnectionList
    {
        /// <summary>
        /// Also serves as PageName, so the caption icon and the add link both lead to the Driver
        /// install page.
        /// </summary>
        private const string InstallConnectionLink = "Driver install";
        private OzGPC_Label _countLabel;

        public override string PageName
        {
            get { return InstallConnectionLink; }
        }

        /// <summary>
        /// Same as the base caption except for the tower icon.
        /// </summary>
        protected override void InitCaption()
        {
            CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon(Title, "/fronticotower.gif");
            CaptionRight.Content = new OzGPC_AddIcon("?a=" + PageName + CyneTraStrings.NoCacheRandomString());
        }

        public override string Title
        {
            get { return "Connections"; }
        }

        public override string AddText
        {
            get { return "Add new connection..."; }
        }

        protected override List<OzC> CreateFilterConnectionList()
        {
            return OzConnectionManager.Instance.Select()
                .Where((OzC x) => ((x is OzC_ModbusConn) || (x is OzC_ModbusDev)) && (!(x is OzC_AnyModbusConnection)))
                .Query()
                .OrderBy((OzC c) => c.EntityDescription.NiceTypeName)
                .ThenBy((OzC c) => c.Name)
                .ToList();
        }
        
        protected override OzGPC CreateCustomFooter(int fileteredCount)
        {
            return _countLabel = new OzGPC_Label();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // This predicate repeats the one in CreateFilterConnectionList, and the two must match
            // for the footer count to agree with the list. Zero gets a prompt instead of a count,
            // and 1 and 2 give "1 connection installed" and "2 connections installed".
            var count = OzConnectionManager.Instance.Select().Where(
                    x => ((x is OzC_ModbusConn) || 
                          (x is OzC_ModbusDev)) && 
                         (!(x is OzC_AnyModbusConnection))).Length;

            if (count == 0)
            {
                _countLabel.Text = "Please install a connection!";
            }
            else if (count > 1)
            {
                _countLabel.Text = count + " connections installed";
            }
            else
            {
                _countLabel.Text = count + " connection installed";
            }
            base.IndexB(requestParams);
        }
    }
    
    public class Page_Install_Connections : OzGPC_BlueInstallPage
    {
        protected override OzGPC_BlueBox createLeft_AlreadyInstalled_List()
        {
            return new OzGPC_ServiceProviderList();
        }

        protected override OzGPC_BlueInstallList createRight_AvailableForInstall_List()
        {
            Right.CaptionLeft.Content = new OzGPC_BlueCaptionWithIcon("Add a connection");
            Right.Footer.Content = new OzGPC_Label("Click install");
            OzGPC_ConnectionInstallList availableForInstallList = new OzGPC_ConnectionInstallList();
            availableForInstallList.RegisterTypeSelector(new OzGPC_TypeSelector_ModbusConnections());
            return availableForInstallList;
        }
    }
}
