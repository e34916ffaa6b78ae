using Ozeki.Base;
using Ozeki.Common;
using Ozeki.Ext.AV;
using Ozeki.Ext.Business;
using Ozeki.Ext.SMS;
using Ozeki.GUI;
using Ozeki.Ext.AV.Base;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Top-level quick-start page: the bulk messenger left navigation beside a tab control holding
    /// the dashboard and the three quick-send tabs.
    /// </summary>
    public class Page_BulkMessenger_Home : OzGPC_List
    {
        public Page_BulkMessenger_Home()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            // The navigation gets the display name of the QuickStart page type, so that entry
            // shows as the current one.
            this.Add(new Page_BulkMessenger_LeftNavigation(OzA_NiceTypeName.Get(OzPageType.QuickStart))); 
            this.Add(CreateTabControl());
        }

        private OzGPC CreateTabControl()
        {
            // Tab order here sets the order shown, and Quick Start comes first.
            var tabcontrol = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, default(OzContentStoreMode));
            tabcontrol.CSS.Box.Width = "100%";
            tabcontrol.CSSUpdate();

            tabcontrol.AddTab("Quick Start", new Page_BulkMessenger_Dashboard());
            tabcontrol.AddTab("Email", new Page_QuickSend_Email());
#if QUICK_SEND
            tabcontrol.AddTab("SMS", new Page_QuickSend_SMS());
#endif
#if VOIP_PHONE
            tabcontrol.AddTab("VoIP", new Page_QuickSend_VoIP());
#endif

            return tabcontrol;
        }
    }
}
