/*
 * A navigation panel with two nodes: a welcome page at index 0 and the chat domain page at index
 * 1. On each request, IndexB picks the node to show before rendering. An integer in the
 * ChatServerTabIndex parameter wins; otherwise the domain node is chosen when any OzSrvChat
 * service exists; otherwise the welcome page's config decides. The welcome page's Get started
 * button also jumps to the domain node.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class Page_ChatServer_Domains : OzGPC_NavigationPanelWithIcons
    {
        /// <summary>
        /// Request parameter whose integer value selects a node; for example, ChatServerTabIndex=1
        /// opens the domain page.
        /// </summary>
        public const string tabIndexParamName = "ChatServerTabIndex";

        /// <summary>
        /// Kept so the button handler can be removed and the welcome config read; it is released in
        /// Dispose.
        /// </summary>
        private Page_Welcome_ChatServer _welcomeGpc;

        #region Constructor

        public Page_ChatServer_Domains() : base(OzContentStoreMode.ServerSide)
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            AddWelcomeNode();
            AddDomainNode();
        }

        #endregion


        #region Add nodes

        private void AddWelcomeNode()
        {
            string title = "Get started";
            string description = "Find out what a chat server can be used for";
            _welcomeGpc = new Page_Welcome_ChatServer();
            _welcomeGpc.OnGetStartedBtnClick += Welcome_OnGetStartedBtnClick;

            AddNode(CreatePanelNode(title, description, "OzQuestion_TypeIcon.svg", _welcomeGpc));
        }

        private void Welcome_OnGetStartedBtnClick(object sender, EventArgs e)
        {
            // Index 1 is the domain node, because nodes are numbered in the order the constructor
            // adds them.
            SelectNode(1, true);
        }

        private void AddDomainNode()
        {
            string title = "Domain";
            string description = "Create a chat domain for your company or your organization";
            var gpc = new Page_ChatDomains();
            AddNode(CreatePanelNode(title, description, "PC_top_menu.svg", gpc));
        }

        #endregion


        #region index

        public override void IndexB(OzHttpRequestParams r)
        {
            if (determineSelectedNodeByRequestParam(r))
            {
                base.IndexB(r);
                return;
            }

            if (determineSelectedNodeByInstalledServers())
            {
                base.IndexB(r);
                return;
            }

            determineSelectedNodeByConfig();

            base.IndexB(r);
        }

        private bool determineSelectedNodeByInstalledServers()
        {
            // hasUsers is true when at least one OzSrvChat service exists, and the domain node is
            // then shown.
            bool hasUsers = OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query().Count > 0;
            if (hasUsers)
            {
                SelectNode(1, false);
                return true;
            }
            return false;
        }

        private bool determineSelectedNodeByConfig()
        {
            if (_welcomeGpc != null && _welcomeGpc.Config != null)
            {
                // Moves to the domain node only when the welcome node is still selected and its
                // config asks for the quick start page.
                if (SelectedIndex < 1 && _welcomeGpc.Config.DisplayPage == OzPageType.QuickStart)
                {
                    SelectNode(1, false);
                }
                return true;
            }
            return false;
        }

        private bool determineSelectedNodeByRequestParam(OzHttpRequestParams r)
        {
            int nodeIndex;
            // A missing or non-integer value falls through to the other rules.
            if (r.RequestParamList.ContainsKey(tabIndexParamName) && int.TryParse(r.RequestParamList[tabIndexParamName], out nodeIndex))
            {
                SelectNode(nodeIndex, false);
                return true;
            }
            return false;
        }

        #endregion


        #region Dispose

        /// <summary>
        /// Checks IsDisposed again under SYNC, then removes the welcome page's handler and disposes
        /// it before the base panel.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                disposeWelcomeGpc();
                base.Dispose();
            }
        }

        private void disposeWelcomeGpc()
        {
            if (_welcomeGpc != null)
            {
                _welcomeGpc.OnGetStartedBtnClick -= Welcome_OnGetStartedBtnClick;
                _welcomeGpc.Dispose();
                _welcomeGpc = null;
            }
        }


        #endregion
    }
}
