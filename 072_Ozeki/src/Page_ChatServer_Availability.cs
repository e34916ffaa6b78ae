/*
 * Shows availability in two top tabs, Relay and Client. Each tab holds the grid admin view from
 * the matching availability manager singleton, and the control fills its container.
 */
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ChatServer_Availability : OzGPC_TabControl
    {
        public Page_ChatServer_Availability() : base(TabPosition.Top)
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();
            
            OzAdminType adminType = OzAdminType.Grid;

            var relay = OzAvailabilityManagerOfRelay.Instance.Admin(adminType);
            this.AddTab(new OzGPC_TabItem("Relay", relay));

            var client = OzAvailabilityManagerOfClient.Instance.Admin(adminType);
            this.AddTab(new OzGPC_TabItem("Client", client));
        }
    }
}
