/*
 * Shows, for each registered item manager, a client-side tree of the managed type and its
 * selectable subtypes with item counts, and keeps it current as counts change. AddItemManager
 * subscribes to the manager's count event and stores the manager's type and tree viewer in
 * Managers. The handler looks that pair up by sender, rebuilds the tree through MakeTree and swaps
 * the root node. Dispose unsubscribes every stored manager before clearing the map.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Environment_Resource : OzGPC_List
    {
        public OzGPC_Environment_Resource() : base()
        {
            Managers = new Dictionary<object, OzGPC_Resource_Dictionary>();
        }

        private Dictionary<object, OzGPC_Resource_Dictionary> Managers { get; set; }

        public void AddItemManager<T>(OzItemManager<T> manager) where T : OzManagedItemWithName, new()
        {
            // A manager that is already present is ignored, so its handler is never attached
            // twice.
            if (Managers.ContainsKey(manager))
                return;

            Type type = typeof(T);
            manager.OnItemCountChanged += Manager_OnItemCountChanged;
            OzGPC_Treeviewer expander = new OzGPC_Treeviewer(OzContentStoreMode.ClientSide);
            Managers.Add(manager, new OzGPC_Resource_Dictionary(type, expander));

            string Title = OzA_NiceTypeName.GetName(type);

            OzGPC_TreeNode entry = MakeTree(type,Title, manager);

            // The count MakeTree set is read before AddMainNode and written back afterwards, so
            // the attached node keeps that count.
            int number = entry.Number;
            expander.AddMainNode(entry);
            entry.SetNumber(number, false);

            expander.CSS.Box.Overflow = BoxOverflow.Auto;
            expander.CSSUpdate();

            this.Add(expander);
        }

        private void Manager_OnItemCountChanged(object sender, EventArgs e)
        {
            object manager = sender;
            // A lookup miss means the panel was disposed; the event is then ignored.
            if (!Managers.TryGetValue(manager, out OzGPC_Resource_Dictionary entry) || entry == null)
                return;
            OzGPC_Treeviewer tv = entry.Expander;
            Type type = entry.Type;

            // The existing root title is reused, so a rebuilt tree keeps the same heading.
            string Title = tv.AllNode[0].Title.ToString();

            OzGPC_TreeNode node = MakeTree(type, Title, sender);

            tv.ChangeNode(node, tv.AllNode[0]);
            tv.Refresh();
        }

        private OzGPC_TreeNode MakeTree(Type type, string name, object manager)
        {
            // A type without a type selector becomes a leaf node carrying the manager's item
            // count. A type with one becomes a branch node with one child per registered subtype,
            // built recursively. The same manager is passed all the way down, so each leaf shows
            // that manager's full item count.
            Type deviceSelector = OzEntityDescription.Create(type).TypeSelector;
            if (deviceSelector == null)
            {
                OzGPC_TreeNode tree = new OzGPC_TreeNode(new OzGPC_Label(name), OzNodeType.Endpoint, false);
                OzItemManager itemManager = manager as OzItemManager;
                if (itemManager != null)
                {
                    tree.SetNumber(itemManager.GetItems().Count, false);
                }
                return tree;
            }

            var returnValue = new OzGPC_TreeNode(new OzGPC_Label(name), OzNodeType.Simple, false);
            // If the selector type does not produce an OzTypeSelector, the branch node is returned
            // with no children.
            OzTypeSelector sel = Activator.CreateInstance(deviceSelector) as OzTypeSelector;
            if (sel != null)
            {
                foreach (Type ztype in sel.RegisteredTypeList)
                {
                    OzGPC_TreeNode childNode = MakeTree(ztype, OzA_NiceTypeName.GetName(ztype), manager);
                    returnValue.AddChild(childNode);
                }
            }

            return returnValue;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                // The item-count handlers are detached from their managers and the trees are disposed.
                foreach (KeyValuePair<object, OzGPC_Resource_Dictionary> entry in Managers)
                {
                    ((OzItemManager)entry.Key).OnItemCountChanged -= Manager_OnItemCountChanged;
                    OzGPC_Resource_Dictionary resource = entry.Value;

                    if (resource != null)
                    {
                        resource.Dispose();
                    }
                }
                Managers.Clear();

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Pairs the managed type with the tree viewer made for one manager; disposing the pair
    /// disposes the viewer.
    /// </summary>
    public class OzGPC_Resource_Dictionary : OzGPC
    {
        public OzGPC_Resource_Dictionary(Type type, OzGPC_Treeviewer expander)
        {
            Type = type;
            Expander = expander;
        }

        public Type Type { get; set; }

        public OzGPC_Treeviewer Expander { get; set; }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;
                if (Expander != null)
                {
                    Expander.Dispose();
                }


                base.Dispose();
            }
        }
    }
}
