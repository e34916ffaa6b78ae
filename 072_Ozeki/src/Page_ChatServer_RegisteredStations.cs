/*
 * Full-width list showing the grid admin view of OzP2PRemoteStationManager's remote stations, with
 * 20px spacing between list items.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.ShareConnection;

using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("Smart devices")]
    [OzA_Description("Manage devices as clients")]
    [OzA_Icon("OzGPC_SmartDevices_TypeIcon.svg")]
    public class Page_ChatServer_RegisteredStations : OzGPC_List 
    {
        public const string TypeIcon_Big = "OzGPC_SmartDevices_TypeIcon.svg";
        public const string TypeIcon_Mini = "SmartDevices_toolbar.svg";
        public Page_ChatServer_RegisteredStations()
        {

            ItemDistance = "20px";
            CSS.Box.Width = "100%";
            CSSUpdate();

            OzGPC_Grid<OzP2PRemoteStation> grid = null;

            // The as cast yields null if Admin returns another control type, and that value is
            // what gets added.
            grid = OzP2PRemoteStationManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzP2PRemoteStation>;


            Add(grid, width:"100%", height:"auto");


        }


    }
}
