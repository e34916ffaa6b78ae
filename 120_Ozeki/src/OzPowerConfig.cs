/*
 * Adds a configuration tab to an entity's pages. The tab appears only when the owner provides
 * configuration and the requesting session's user is an administrator. Otherwise GetTabs returns
 * an empty list. Order -900 sets the tab's position among the provided tabs.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki {
    [OzA_Icon ("TwoUsers_top_menu.svg")]
    [OzA_NiceTypeName ("Config")]
    [OzA_Description ("View the configuration form of this connection. This form allows you to apply changes.")]
    [System.Runtime.Serialization.DataContract (Name = "OzPowerConfig", Namespace = "Ozeki")]
    public class OzPowerConfig : OzPower {
        protected IOzConfigProvider ConfigProvider { get { return this.Owner as IOzConfigProvider; } }


        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) {
            List<OzProvidedTabPage> result = new List<OzProvidedTabPage>();

            createTab(r, result);

            return result;
        }

        public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs) {


            if (ConfigProvider == null)
                return;

            // Without administrator rights no tab is added at all, so other users never see the
            // form.
            if (!OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
                return;

            OzProvidedTabPage tab = OzGPC_EntityDetails.createTab_Configure(ConfigProvider);
            tab.Order = -900;
            tabs.Add(tab);
        }
    }
}
