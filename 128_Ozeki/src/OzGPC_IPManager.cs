/*
 * Full-width panel showing the IP addresses of the default network interface as a grid with an
 * edit form, used as the Advanced tab.
 */
using Ozeki.Admin.Components;
using Ozeki.Admin.GUI.IPManager;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.ManagerAPI;

namespace Ozeki
{
    public class OzGPC_IPManager : OzGPC_List
    {
        public OzGPC_IPManager()
        {
            setCSS();
            OzGPC admin = OzNetworkInterfaceManager.Instance.GetDefaultInterface()
                .IPAddresses.Admin(OzAdminType.GridWithForm);
            this.Add(admin);
        }

        private void setCSS()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
        }
    }
}
