/*
 * Provides the settings navigation panel behind the Control Panel home page. A static constructor
 * fills the page list with Connections, Routing and Servers. Each request selects the node named
 * in the Settings_NavigationPanel_SelectedPanel parameter, and falls back to Connections when no
 * node matches.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_ControlPanel_Home : Page_NavigationPanel
    {
        public new const string PAGE_ID = "Settings_NavigationPanel";

        private static List<Type> _customPageList;

        public static List<Type> CustomPageList
        {
            get
            {
                // Creates the list on first access, so the static constructor's first Add
                // allocates it.
                return _customPageList ?? (_customPageList = new List<Type>());
            }
        }

        protected override IEnumerable<Type> GetPagesList
        {
            get
            {
                return _customPageList ?? OzAppControlPanel.SettingsPages;
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so CustomPageList already holds these three
        /// types by the time GetPagesList is read.
        /// </summary>
        static Page_ControlPanel_Home()
        {
            CustomPageList.Add(typeof(Page_Connections));
            CustomPageList.Add(typeof(Page_Routing));
            AddPageSeparator(typeof(Page_Routing));
            CustomPageList.Add(typeof(Page_Servers));
        }

        public Page_ControlPanel_Home()
        {
            ID = PAGE_ID;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            UpdateSettings();

            string url;
            // If the request carries an "HTTP URL" that does not start with ControlPanelHome, the
            // method returns after UpdateSettings without selecting a node or calling the base; a
            // request without that entry is handled normally.
            if (r.RequestParamList.TryGetValue("HTTP URL", out url))
            {
                if (!url.StartsWith(OzAppControlPanel.ControlPanelHome))
                {
                    return;
                }
            }
            selectNodeFromRequest(r);
            base.IndexB(r);
        }

        private void selectNodeFromRequest(OzHttpRequestParams r)
        {
            OzGPC_NavigationPanelNode nodeToSelect = null;

            if (r.RequestParamList.ContainsKey(PAGE_ID + "_SelectedPanel"))
            {
                var param = r.RequestParamList[PAGE_ID + "_SelectedPanel"];
                var name = CyneTraStrings.UrlDecode(param);
                nodeToSelect = Nodes.Find(x => OzGPC_Label.GetLabelTextOfGPC(x.Title) == name);
            }
            if (nodeToSelect == null)
            {
                nodeToSelect = Nodes.Find(x => OzGPC_Label.GetLabelTextOfGPC(x.Title) == "Connections");
            }
            if (nodeToSelect != null)
            {
                SelectNode(nodeToSelect, isComplete: false);
            }
        }
    }
}
