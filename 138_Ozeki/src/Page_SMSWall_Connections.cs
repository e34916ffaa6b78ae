/*
 * Shows a page with a fixed 350px quick-start panel beside a view of the SMS Wall's connection
 * selection. The view lists only IOzSMSNetConnection connections and uses the SMS client type
 * selector for adding new ones.
 */
using System.Linq.Expressions;
using System.Web;
using Ozeki.Ext.Business;
using Ozeki.Ext.SMS;

namespace Ozeki
{
    public class Page_SMSWall_Connections : OzGPC_List
    {
        public Page_SMSWall_Connections()
        {
            Orientation =
                OzListItemType.Horizontal;

            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(new Page_QuickStart_SMSWall(OzAppSMSWall.PageName_Connections), "350px", "auto");
            Add(new OzGPC_ItemManagerView<OzC>(OzSMSWallConnectionManager.Instance, 
                where: x => x is IOzSMSNetConnection, 
                typeSelectorType: typeof (OzTypeSelector_SMSClients)));
            
            LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}
