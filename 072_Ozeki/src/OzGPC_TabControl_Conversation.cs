/*
 * Tab control with a single Local Conversations tab showing the local conversation manager's grid
 * admin view, sized to fill its parent in both width and height.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.S2S;

using Ozeki.Common;

namespace Ozeki
{
    public class OzGPC_TabControl_Conversation: OzGPC_TabControl
    {
        public OzGPC_TabControl_Conversation()
        {
            OzGPC editor = OzConversationManagerLocal.Instance.Admin(OzAdminType.Grid);
            this.AddTab(new OzGPC_TabItem("Local Conversations", editor));
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();
        }


    }
}
