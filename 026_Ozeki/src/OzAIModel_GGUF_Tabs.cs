/*
 * Builds the tabs for this model's page: configuration, events, a hidden Unload button, and an
 * Uninstall tab for admins only.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> ret = new List<OzProvidedTabPage>();

            ret.Add(OzGPC_EntityDetails.createTab_Configure(this));

            ret.Add(OzGPC_EntityDetails.createTab_Events(this));

            ret.Add(createTabUnload());

            // The Uninstall tab is added only when the session's user is an admin.
            if (OzFeatureAuthentication.Instance.IsAdmin(r.Session.UserID))
                ret.Add(createTabUninstall());

            return ret;
        }

        public OzProvidedTabPage createTabUnload()
        {
            OzGPC_Null ret = new OzGPC_Null();
          
            // TabVisible is Hidden, but RaiseButtonEvent lets the page act as a button.
            OzProvidedTabPage page = new OzProvidedTabPage("Unload", ret, "OzIcon_Essentials/dislike.svg", OzVisibility.Visible, "OzOrangeControlButton OzControlButton", false) { RaiseButtonEvent = true, Order = 1000, TabVisible = OzVisibility.Hidden };

            page.OnButtonClick += Unload_OnButtonClick;

            return page;
        }

        private void Unload_OnButtonClick(object sender, OzAjaxUpdateArgs e)
        {
             // Stop unloads the model through PerformStop.
             Stop();
        }
    }
}
