using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A page listing other pages in a navigation panel: one node per page type of
    /// GetPagesList, titled by the type's name, icon and description, showing a new instance
    /// of the page. Pages registered later are added when the page is shown again.
    /// </summary>
    public abstract class Page_NavigationPanel : OzGPC_NavigationPanel
    {
        public const string PAGE_ID = "NavigationPanel";

        private static readonly List<Type> _separatorsAfter = new List<Type>();
        private readonly Dictionary<Type, OzGPC_NavigationPanelNode> _nodesByType = new Dictionary<Type, OzGPC_NavigationPanelNode>();

        /// <summary>
        /// The page types shown, in order.
        /// </summary>
        protected abstract IEnumerable<Type> GetPagesList { get; }

        protected Page_NavigationPanel()
        {
            UpdateSettings();
        }

        /// <summary>
        /// Puts a separator after the node of the page type, in every navigation page.
        /// </summary>
        public static void AddPageSeparator(Type pageType)
        {
            lock (_separatorsAfter)
                if (!_separatorsAfter.Contains(pageType))
                    _separatorsAfter.Add(pageType);
        }

        /// <summary>
        /// Adds a node for each listed page type that has none yet.
        /// </summary>
        public void UpdateSettings()
        {
            IEnumerable<Type> pages = GetPagesList;
            if (pages == null)
                return;

            Type[] types;
            lock (pages)
                types = pages.ToArray();

            lock (_nodesByType)
            {
                foreach (Type type in types)
                {
                    if (type == null || _nodesByType.ContainsKey(type))
                        continue;

                    OzGPC content = createPage(type);
                    if (content == null)
                        continue;

                    OzGPC_NavigationPanelNode node = AddNode(CreateSelectorGPC(type), content);
                    _nodesByType[type] = node;

                    bool separator;
                    lock (_separatorsAfter)
                        separator = _separatorsAfter.Contains(type);
                    if (separator)
                        AddSeparatorToNode(node);
                }
                // Nodes made in the base constructor took the panel's first ID; a subclass that
                // names the panel afterwards (the Control Panel) gets it on its nodes here.
                foreach (OzGPC_NavigationPanelNode node in _nodesByType.Values)
                    node.NavPanelId = ID;
            }
        }

        private OzGPC createPage(Type type)
        {
            try
            {
                return Activator.CreateInstance(type) as OzGPC;
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not create page " + type.Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Selects a node; isComplete also sends the change to the browser.
        /// </summary>
        public void SelectNode(OzGPC_NavigationPanelNode node, bool isComplete)
        {
            base.SelectNode(node, isComplete);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            UpdateSettings();
            base.IndexB(r);
        }
    }
}
