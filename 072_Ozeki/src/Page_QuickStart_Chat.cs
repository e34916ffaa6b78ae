/*
 * Top tab control with two quick-start pages, "Quick start" and "Network". Both are built when
 * this control is constructed.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.Server;
using Ozeki.Ext.P2P.GUI;
using Ozeki.Ext.P2P;
using Ozeki.Ext.P2P.S2S;

using Ozeki.Ext.P2P.Transport;
using Ozeki.Common;

namespace Ozeki
{
    public class Page_QuickStart_Chat : OzGPC_TabControl
    {

        public Page_QuickStart_Chat()
            : base(TabPosition.Top)
        {
            AddTab("Quick start", new Page_QuickStart_Chat_Main());
            AddTab("Network", new Page_QuickStart_Chat_Network());
        }

    }
}
