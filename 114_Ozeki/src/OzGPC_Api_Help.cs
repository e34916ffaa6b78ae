/*
 * Builds the API help page: a tree of command and example names beside the help page of the
 * selected node. LoadTypes discovers command and example types once into static fields. A page
 * created before that shows a loading screen and subscribes to the static OnHelpPageLoaded event,
 * then rebuilds itself when the event fires. Help pages are made on the first click of a node and
 * cached per type. Links inside a page select another node, and a test button hands data to the
 * tester tab of the connection's tab control.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// This GPC is the main API Help page that is displayed on the Test tab, too.
    /// </summary>
    public class OzGPC_Api_Help : OzGPC_List
    {
        private const string _treeviewerId = "OzApi_Commands_Treeviewer";
        /// <summary>
        /// _cmdTypes, _exampleTypes and _cmdWithExampleTypes are static, shared by every help page
        /// and written only by LoadTypes.
        /// </summary>
        private static List<Type> _cmdTypes; // The sorted command types.
        private static List<Type> _exampleTypes;
        /// <summary>
        /// Maps each command type to the example types that list it in CommandTypes, without
        /// duplicates.
        /// </summary>
        private static ConcurrentDictionary<Type, List<Type>> _cmdWithExampleTypes;
        private OzGPC_Treeviewer _treeviewer;
        private OzGPC_Container _helpContainer;
        private OzGPC_TreeNode _commandsMainNode;
        private OzGPC_TreeNode _examplesMainNode;
        private ConcurrentDictionary<Type, OzGPC> _helpPages; //<type of command or example, help page>
        /// <summary>
        /// Keyed by tree node, so a click can be resolved to its type; the two main nodes are not
        /// keys, so clicks on them do nothing.
        /// </summary>
        private ConcurrentDictionary<OzGPC, Type> _helpNodes; // the treenodes with their types
        private OzC _conn;

        // displaying loading before loading the types
        private void displayLoading()
        {
            OzGPC_List loadingList = new OzGPC_List()
            {
                ItemDistance = "0"
            };

            loadingList.CSS.Box.Width = "100%";
            loadingList.CSS.Box.AlignItems = BoxAlignItems.Center;
            loadingList.CSS.Box.AlignSelf = BoxAlignItems.Center;
            loadingList.CSSUpdate();


            OzGPC_Image loadingImage = new OzGPC_Image("loading.svg", "Loading...");
            loadingImage.CSS.Box.Width = "60px";
            loadingImage.CSSUpdate();

            OzGPC_Header loadingHeading = new OzGPC_Header(new OzGPC_Label("Loading"));
            loadingList.Add(loadingImage);
            loadingList.Add(loadingHeading);

            this.Add(loadingList);
        }

        /// <summary>
        /// IsDisposed is checked again under SYNC so two concurrent calls dispose only once. The
        /// static event handler is removed first, because the static event would otherwise keep
        /// this instance reachable and call into it after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                OnHelpPageLoaded -= ozGPC_Api_Help_OnHelpPageLoaded;

                if (this._treeviewer != null)
                {
                    this._treeviewer.OnNodeClicked -= treeviewer_OnNodeClicked;
                    this._treeviewer.Dispose();
                    this._treeviewer = null;
                }

                if (this._helpContainer != null)
                {
                    this._helpContainer.Dispose();
                    this._helpContainer = null;
                }

                if (this._commandsMainNode != null)
                {
                    this._commandsMainNode.Dispose();
                    this._commandsMainNode = null;
                }

                if (this._examplesMainNode != null)
                {
                    this._examplesMainNode.Dispose();
                    this._examplesMainNode = null;
                }

                // Page event handlers are detached before each cached page is disposed.
                if (this._helpPages != null)
                {
                    foreach (var kvp in this._helpPages)
                    {
                        if (kvp.Value != null)
                        {
                            if (kvp.Value.GetType().IsAssignableFrom(typeof(OzGPC_Api_CommandHelp)))
                            {
                                (kvp.Value as OzGPC_Api_CommandHelp).OnFurtherExampleClicked -= cmdHelpPage_OnHelpLinkClicked;
                                (kvp.Value as OzGPC_Api_CommandHelp).OnTestButtonClicked -= cmdHelpPage_OnTestButtonClicked;
                            }

                            if (kvp.Value.GetType().IsAssignableFrom(typeof(OzGPC_Api_Example)))
                            {
                                (kvp.Value as OzGPC_Api_Example).OnRelatedCommandClicked -= cmdHelpPage_OnHelpLinkClicked;
                            }

                            kvp.Value.Dispose();
                        }
                    }

                    this._helpPages.Clear();
                    this._helpPages = null;
                }

                if (this._helpNodes != null)
                {
                    foreach (var kvp in this._helpNodes)
                    {
                        if (kvp.Key != null)
                        {
                            kvp.Key.Dispose();
                        }
                    }

                    this._helpNodes.Clear();
                    this._helpNodes = null;
                }

                // Base disposal runs last, after the children held in these fields are released.
                base.Dispose();
            }

        }

        /// <summary>
        /// Adds this page's stylesheet to the base head elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(
                new OzHtmlHead_CSS(
                    "OzGPC_Api_Help.css"
                    )
                );
            return headElements;

        }

        private void createTreeView()
        {
            _treeviewer = new OzGPC_Treeviewer(_treeviewerId);
            _treeviewer.IsNumberEnabled = false;

            OzGPC_Label commandsMainLabel = new OzGPC_Label("Commands")
            {
                FontSize = 18
            };
            OzGPC_Label exampleMainLabel = new OzGPC_Label("Examples")
            {
                FontSize = 18
            };
            _commandsMainNode = new OzGPC_TreeNode(commandsMainLabel, OzNodeType.Simple, true);
            _examplesMainNode = new OzGPC_TreeNode(exampleMainLabel, OzNodeType.Simple, false);
            _treeviewer.AddMainNode(_commandsMainNode);
            _treeviewer.AddMainNode(_examplesMainNode);
            _treeviewer.OnNodeClicked += treeviewer_OnNodeClicked;
        }

        private void createHelpContainer()
        {
            _helpContainer = new OzGPC_Container();

            _helpContainer.AddClass(nameof(OzGPC_Api_Help) + "_HelpContainer");
        }

        /// <summary>
        /// Order matters here. The container and tree must exist before addLabelsToTreeView, which
        /// needs _treeviewer and both main nodes. The layout then gets the tree, a divider and the
        /// help container, in that order.
        /// </summary>
        private void init()
        {
            this.AddClass(nameof(OzGPC_Api_Help));
            createHelpContainer();
            createTreeView();
            addLabelsToTreeView();
            OzGPC_HRVertical hr = new OzGPC_HRVertical("auto", "1px")
            {
                HideIfScreenSmall = true
            };
            hr.AddClass(nameof(OzGPC_Api_Help) + "_HR");

            this.Add(_treeviewer);
            this.Add(hr);
            this.Add(_helpContainer);

            _treeviewer.OpenFirstNode();
        }

        private void addLabelsToTreeView()
        {
            // The maps are recreated, so each init starts empty. Any exception is swallowed, and
            // the nodes added up to that point remain.
            try
            {
                _helpNodes = new ConcurrentDictionary<OzGPC, Type>();
                _helpPages = new ConcurrentDictionary<Type, OzGPC>();
                // Command types arrive sorted by display name from loadCommandTypes; example types
                // keep their discovery order.
                foreach (Type type in _cmdTypes)
                {
                    addLabelToTreeView(type, _commandsMainNode);
                }

                foreach (Type type in _exampleTypes)
                {
                    addLabelToTreeView(type, _examplesMainNode);
                }
            }
            catch (Exception)
            {

            }
        }

        private void addLabelToTreeView(Type type, OzGPC_TreeNode mainNode)
        {
            OzEntityDescription entity = OzEntityDescription.Create(type);
            // A type whose OzA_Api_Param attribute has Hidden visibility gets no node and
            // therefore no help page.
            if (entity.HasAttribute<OzA_Api_Param>())
            {
                var attr = entity.Attribute<OzA_Api_Param>();
                if (attr.Visibility == OzVisibility.Hidden)
                {
                    return;
                }
            }

            // The node text is the nice type name, the same key the command list is sorted by.
            OzGPC_TreeNode node = new OzGPC_TreeNode(OzA_NiceTypeName.GetName(type), OzNodeType.Endpoint, false);
            _helpNodes.TryAdd(node, type);
            _treeviewer.AddSubNode(node, mainNode);
        }

        /// <summary>
        /// Raised when all command types and all example types are loaded.
        /// </summary>
        public static event EventHandler OnHelpPageLoaded;

        /// <summary>
        /// Loads all assemblies with commands and examples.
        /// </summary>
        public static void LoadTypes()
        {
            // Commands must load before examples. The event is raised only if both loads succeed;
            // any exception is swallowed, and waiting pages then keep their loading screen.
            try
            {
                loadCommandTypes();
                loadExampleTypes();
                OnHelpPageLoaded.Raise(null);
            }
            catch (Exception)
            {

            }
        }

        private static void loadCommandTypes()
        {
            // Each managed item is read as a command factory and its T is collected; sorting by
            // nice name lists types named B and A as A, B.
            var cmds = OzApi_Commands.Instance.GetItems();
            List<Type> list = new List<Type>(cmds.Count);
            foreach (OzManagedItem cmd in cmds)
            {
                Type type = (cmd as OzApi_CommandFactory).T;
                list.Add(type);
            }

            list = list.OrderBy(x => OzA_NiceTypeName.GetName(x)).ToList();
            _cmdTypes = new List<Type>(list);
        }

        // Every command type and the example types that contain it in their property CommandTypes
        private static void loadExampleTypes()
        {
            // Scans all assemblies for OzApi_Example descendants; each one is instantiated once,
            // only to read its CommandTypes.
            List<Type> exampleTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzApi_Example), true).ToList();
            ConcurrentDictionary<Type, List<Type>> cmdWithExampleTypes = new ConcurrentDictionary<Type, List<Type>>();
            foreach (Type exampleType in exampleTypes)
            {
                // Example types that cannot be created or have no CommandTypes are skipped.
                OzApi_Example example;
                try
                {
                    example = Activator.CreateInstance(exampleType) as OzApi_Example;
                }
                catch (Exception)
                {
                    continue;
                }

                if (example == null || example.CommandTypes == null)
                {
                    continue;
                }

                foreach (Type cmdType in example.CommandTypes)
                {
                    // For example, if examples E1 and E2 both list command C, C maps to [E1, E2];
                    // an example that lists C twice is added once.
                    if (cmdWithExampleTypes.ContainsKey(cmdType))
                    {
                        if (!cmdWithExampleTypes[cmdType].Contains(exampleType))
                        {
                            cmdWithExampleTypes[cmdType].Add(exampleType);
                        }
                    }
                    else
                    {
                        cmdWithExampleTypes.TryAdd(cmdType, new List<Type> { exampleType });
                    }
                }
            }

            // The static fields are assigned only after the full map is built, and _cmdTypes was
            // set earlier. The constructor's null check therefore passes only once both loads have
            // finished.
            _exampleTypes = exampleTypes;
            _cmdWithExampleTypes = cmdWithExampleTypes;
        }

        private void treeviewer_OnNodeClicked(object sender, NodeClickedArgs e)
        {
            if (_helpNodes == null || !_helpNodes.TryGetValue(e.Node, out Type nodeType))
            {
                return;
            }

            // The kind of page depends on which main node is the parent. The result is cached, so
            // later clicks reuse the same page and its event handlers.
            if (!_helpPages.TryGetValue(nodeType, out OzGPC content))
            {
                if (e.Node.ParentNode == _commandsMainNode)
                {
                    createCommandHelpPage(nodeType, out content);
                }

                if (e.Node.ParentNode == _examplesMainNode)
                {
                    createExampleHelpPage(nodeType, out content);
                }

                _helpPages.TryAdd(nodeType, content);
            }

            // Skips the refresh when there is no page or the page is already shown.
            if (content == null || _helpContainer.Content == content)
            {
                return;
            }

            _helpContainer.Content = content;
            this._helpContainer.Refresh();
        }

        private void createCommandHelpPage(Type type, out OzGPC helpPage)
        {
            // exampleTypes stays null for a command that no example refers to.
            _cmdWithExampleTypes.TryGetValue(type, out var exampleTypes);

            OzGPC_Api_CommandHelp commandHelp = new OzGPC_Api_CommandHelp(type, exampleTypes);
            commandHelp.OnFurtherExampleClicked += cmdHelpPage_OnHelpLinkClicked;
            commandHelp.OnTestButtonClicked += cmdHelpPage_OnTestButtonClicked;
            helpPage = commandHelp;
        }

        private void createExampleHelpPage(Type type, out OzGPC helpPage)
        {
            OzGPC_Api_Example exampleHelp = new OzGPC_Api_Example(type);
            exampleHelp.OnRelatedCommandClicked += cmdHelpPage_OnHelpLinkClicked;
            helpPage = exampleHelp;
        }

        private void cmdHelpPage_OnHelpLinkClicked(object sender, OzEventArgs<Type> e)
        {
            OzGPC_TreeNode node = null;
            // With no match, FirstOrDefault returns a default pair with a null key, so node is
            // null and nothing changes; with a match, the first node for that type becomes active.
            node = _helpNodes.Where(x => x.Value == e.Item).FirstOrDefault().Key as OzGPC_TreeNode;
            if (node == null)
            {
                return;
            }

            _treeviewer.SetActiveNode(node);
            _treeviewer.Refresh();
        }

        private void cmdHelpPage_OnTestButtonClicked(object sender, OzEventArgs<OzHttpResp, string> e)
        {
            // Without a connection or tab control, for instance after the parameterless
            // constructor, an alert script runs in the current response instead.
            if (_conn == null || _conn.TabControl == null)
            {
                e.Item1.ExecuteInCurrentResponse("alert('Test cannot be used here!', 'Message');");
                return;
            }

            var tabCtrl = _conn.TabControl;
            // Finds the tab whose content is the HTTP API tester; if that content cannot be read
            // as a tester, an error alert is sent instead.
            var testTabIndex = tabCtrl.TabItems.FindIndex(x => x.Content is OzGPC_HttpApiTester);
            var testTabContent = tabCtrl.GetTabContent(testTabIndex) as OzGPC_HttpApiTester;
            if (testTabContent == null)
            {
                e.Item1.ExecuteInCurrentResponse("alert('Test tabpage cannot be reached!', 'Error');");
                return;
            }

            // e.Item2 is loaded into the tester as test data, and then that tab is selected within
            // the same response.
            testTabContent.LoadTestData(e.Item2);
            tabCtrl.ChangeSelectedIndex(testTabIndex, e.Item1);
        }

        /// <summary>
        /// Initiates an OzGPC_Api_Help object.
        /// </summary>
        public OzGPC_Api_Help() : this(null)
        {

        }

        /// <summary>
        /// Initiates an OzGPC_Api_Help object.
        /// </summary>
        /// <param name="conn">The connection is used when test is requested. It is necessary to know the tab number of tests.</param>
        public OzGPC_Api_Help(OzC conn)
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "0";
            this._conn = conn;

            // Subscribing before the check means a load that completes after the check still
            // reaches this instance.
            OnHelpPageLoaded += ozGPC_Api_Help_OnHelpPageLoaded;

            // if the types are not loaded yet
            if (_exampleTypes == null || _cmdWithExampleTypes == null || _cmdTypes == null)
            {
                displayLoading();
                return;
            }

            // if types are already loaded
            OnHelpPageLoaded -= ozGPC_Api_Help_OnHelpPageLoaded;
            init();
        }

        // if the types were loaded after the GPC was created
        private void ozGPC_Api_Help_OnHelpPageLoaded(object sender, EventArgs e)
        {
            // The handler removes itself first, so a later LoadTypes call does not rebuild this
            // page again. The loading screen is then replaced by the full layout and the page is
            // refreshed.
            OnHelpPageLoaded -= ozGPC_Api_Help_OnHelpPageLoaded;
            this.Clear(false); // removes the loading screen
            init();
            this.Refresh();
        }
    }
}
