/*
 * Shows a two-pane connection help page with a tree of connection categories and types on the left
 * and the clicked type's help on the right. LoadTypes must run before the page is constructed. It
 * fills the static _types list, shared by all instances, with the non-abstract OzC types that
 * implement IOzHelp and do not derive from any ExcludeTypes entry, sorted by nice name. The
 * constructor adds one main node per distinct category name and one endpoint node per type under
 * it. Clicking an endpoint creates an instance of the type, asks it for its help GPC, caches that
 * GPC per type and shows it in the right pane.
 */
using Ozeki.Ozbase.Essence;
using Ozeki.Ozbase.GPC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Type = System.Type;

namespace Ozeki
{
    [OzA_Icon(ResIconSource.OzConnectionManager_icon)]
    [OzA_NiceTypeName("Connections")]
    [OzA_Description("Available connections for messaging")]
    public class Page_CHelp : OzGPC_List
    {
        /// <summary>
        /// Read by findCTypes, so entries must be added before LoadTypes runs; any type assignable
        /// to an entry, including the entry type itself, is left out.
        /// </summary>
        public static List<Type> ExcludeTypes = new List<Type>();

        private const string TreeviewerId = "C_Treeviewer";

        /// <summary>
        /// Static and null until LoadTypes succeeds; while it is null, pages are built with an
        /// empty tree.
        /// </summary>
        private static List<Type> _types;
        /// <summary>
        /// Maps each endpoint tree node to its connection type so a click can be resolved; category
        /// nodes are never added, so clicks on them are ignored.
        /// </summary>
        private ConcurrentDictionary<OzGPC, Type> _helpPages;
        /// <summary>
        /// Caches the help GPC per type, so each type is instantiated at most once per page.
        /// </summary>
        private ConcurrentDictionary<Type, OzGPC> _helpContainers;

        /// <summary>
        /// Names of nodes already added. Categories and types share this single list, so the same
        /// nice name never produces two nodes.
        /// </summary>
        List<string> _nodeNameList;

        OzGPC_Treeviewer _treeviewer;
        OzGPC_Container _helpContainer;

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("PageConnectionHelp.css"));
            return list;
        }

        /// <summary>
        /// Any exception is swallowed, so on failure _types keeps its previous value.
        /// </summary>
        public static void LoadTypes()
        {
            try
            {
                _types = findCTypes()
                    .OrderBy(x => OzA_NiceTypeName.GetName(x))
                    .ToList();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The tree and the container must exist before AddItems places them side by side; nodes
        /// are filled in afterwards, and the first node is opened last.
        /// </summary>
        public Page_CHelp() : base()
        {
            Orientation = OzListItemType.Horizontal_Stretched;
            Class += " ConnectionHelp"; 
            createTreeView();
            createHelpContainer();
            AddItems(_treeviewer, _helpContainer);
            addHelpPagesToTreeView();
            _treeviewer.OpenFirstNode();
        }

        /// <summary>
        /// Finds and filters connection types that should be included in the help page
        /// </summary>
        private static List<Type> findCTypes()
        {
            // A type must be found as deriving from IOzHelp, be assignable to OzC, lack
            // OzA_Abstract, and match no ExcludeTypes entry.
            var helpType = typeof(IOzHelp);
            var cType = typeof(OzC);
            var types = OzReflection.FindDerivedTypesInAllAssemblies(helpType, true);
            var cTypes = new List<Type>(types.Length);
            foreach (var type in types)
            {
                if (cType.IsAssignableFrom(type)
                    && !OzReflection.HasCustomAttribute(type, typeof(OzA_Abstract)))
                {
                    bool isExcluded = false;
                    foreach (var excludedParent in ExcludeTypes)
                    {
                        if (excludedParent.IsAssignableFrom(type))
                        {
                            isExcluded = true;
                            break;
                        }
                    }
                    if (!isExcluded) { cTypes.Add(type); }
                }
            }
            return cTypes;
        }

        private void createTreeView()
        {
            _nodeNameList = new List<string>();
            _treeviewer = new OzGPC_Treeviewer(TreeviewerId);
            _treeviewer.IsNumberEnabled = false;
            // This handler is unsubscribed in disposeTreeView before the tree is disposed.
            _treeviewer.OnNodeClicked += Treeviewer_OnNodeClicked;
        }

        private void createHelpContainer()
        {
            _helpContainer = new OzGPC_Container();
            // Flex 1 makes the help pane take the width the tree leaves free in the stretched
            // horizontal list, and Overflow Auto lets long help content scroll.
            _helpContainer.CSS.Box.Flex = "1";
            _helpContainer.CSS.Box.Overflow = BoxOverflow.Auto;
            _helpContainer.CSSUpdate();
        }

        /// <summary>
        /// Uses all connection categories and types to create a hierarchy in the tree view control
        /// </summary>
        private void addHelpPagesToTreeView()
        {
            // Returning here leaves _helpPages null, which the click handler checks before use.
            if (_types == null) { return; }
            _helpContainers = new ConcurrentDictionary<Type, OzGPC>();
            _helpPages = new ConcurrentDictionary<OzGPC, Type>();
            foreach (var cType in _types)
            {
                createTreeViewNode_ForConnection(cType);
            }
        }

        /// <summary>
        /// Creates a pair of tree nodes for connection category and connection type 
        /// if the nodes does not already exist in the tree view control
        /// </summary>
        private void createTreeViewNode_ForConnection(Type connectionType)
        {
            try
            {
                // With fewer than two entries there is no entry before the last one to act as the
                // category, so the type gets no node.
                var types = OzReflection.GetRecursiveTypes(connectionType, typeof(OzC));
                if (types.Count < 2) { return; }

                var connectionNiceTypeName = OzA_NiceTypeName.GetName(connectionType);
                // Index 0 is the category and index 1 the connection type; handling the category
                // first ensures the parent node exists before the endpoint looks it up.
                var cTypes = new[] { types[types.Count - 2], connectionType };
                for (var i = 0; i < cTypes.Length; ++i)
                {
                    var nodeName = OzA_NiceTypeName.GetName(cTypes[i]);
                    // For two types in the same category, the first adds the category node and its
                    // endpoint; the second finds the category name already listed, skips case 0
                    // and adds only its endpoint.
                    if (!_nodeNameList.Contains(nodeName))
                    {
                        switch (i)
                        {
                            case 0:
                                {
                                    OzGPC_TreeNode node = new OzGPC_TreeNode(nodeName, OzNodeType.Simple);
                                    node.TitleAndNumber.Class += " page_c_help_mainnode";
                                    _treeviewer.AddMainNode(node);
                                    _nodeNameList.Add(nodeName);
                                    break;
                                }
                            case 1:
                                {
                                    OzGPC_TreeNode node = new OzGPC_TreeNode(connectionNiceTypeName, OzNodeType.Endpoint);
                                    _helpPages.TryAdd(node, connectionType);
                                    string nodeName0 = OzA_NiceTypeName.GetName(cTypes[0]);
                                    // The parent is found by title text among all nodes; if none
                                    // matches, FirstOrDefault yields null, and that is what
                                    // AddSubNode receives.
                                    OzGPC_TreeNode parentNode = _treeviewer.AllNode.FirstOrDefault(x => x.Title.Text == nodeName0);
                                    _treeviewer.AddSubNode(node, parentNode);
                                    _nodeNameList.Add(connectionNiceTypeName);
                                    break;
                                }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void Treeviewer_OnNodeClicked(object sender, NodeClickedArgs e)
        {
            if (_helpPages == null) { return; }
            // Only endpoint nodes are keys here, so clicks on category nodes end here.
            if (_helpPages.TryGetValue(e.Node, out Type connectionType) == false) { return; }
            if (!_helpContainers.TryGetValue(connectionType, out OzGPC helpGpc))
            {
                // Creates a throwaway instance through the parameterless constructor just to
                // obtain its help content; if GetHelpGPC returns null, nothing is cached and the
                // next click tries again.
                helpGpc = (Activator.CreateInstance(connectionType) as IOzHelp).GetHelpGPC();
                if (helpGpc == null) { return; }
                // Tab controls get a style class on each tab item; any other help content gets
                // 10px padding instead.
                if (helpGpc is OzGPC_TabControl tabControl)
                {
                    foreach (var tabItem in tabControl.TabItems)
                    {
                        var gpc = (OzGPC)tabItem;
                        gpc.AddClass(cls.ConnectionHelpTabItem);
                        gpc.RefreshClass();
                    }
                }
                else
                {
                    helpGpc.CSS.Box.Padding = "10px";
                    helpGpc.CSSUpdate();
                }
                _helpContainers.TryAdd(connectionType, helpGpc);
            }
            // Clicking the node that is already shown does not trigger a refresh.
            if (_helpContainer.Content == helpGpc) { return; }
            _helpContainer.Content = helpGpc;
            _helpContainer.Refresh();
        }

        /// <summary>
        /// The help pages (whose keys are tree nodes) and the cached help GPCs are disposed before
        /// the tree and the container that hosted them; the base is disposed last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                disposeHelpPages();
                disposeHelpContainers();
                disposeNodeList();
                disposeTreeView();
                disposeHelpContainer();
                base.Dispose();
            }
        }
        private void disposeHelpContainers()
        {
            if (_helpContainers == null) { return; }
            // Each cached help GPC is disposed, including the one currently shown as the
            // container's Content.
            foreach (var helpContainer in _helpContainers)
            {
                if (helpContainer.Value != null)
                {
                    helpContainer.Value.Dispose();
                }
            }
            _helpContainers.Clear();
            _helpContainers = null;
        }

        private void disposeHelpPages()
        {
            if (_helpPages == null) { return; }
            foreach (var helpPage in _helpPages)
            {
                if (helpPage.Key != null)
                {
                    helpPage.Key.Dispose();
                }
            }
            _helpPages.Clear();
            _helpPages = null;
        }

        private void disposeTreeView()
        {
            if (_treeviewer == null) { return; }
            _treeviewer.OnNodeClicked -= Treeviewer_OnNodeClicked;
            _treeviewer.Dispose();
            _treeviewer = null;
        }

        private void disposeNodeList()
        {
            if (_nodeNameList == null) { return; }
            _nodeNameList.Clear();
            _nodeNameList = null;
        }

        private void disposeHelpContainer()
        {
            if (_helpContainer == null) { return; }
            _helpContainer.Dispose();
            _helpContainer = null;
        }
    }
}
