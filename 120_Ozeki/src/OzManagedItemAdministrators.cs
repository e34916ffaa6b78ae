/*
 * Builds admin components on top of item managers. OzGPC_ItemManagerView asks a manager for an
 * admin component, sets its default filter and exposes the grid inside it. OzGPC_SelectionForm
 * offers, in a combo box, the source items that are not yet selected, and adds the chosen one on
 * Ok. OzGPC_SelectList places two grids side by side with Add and Remove buttons that move the
 * checked rows between them, either in the grids alone or through the selected-items manager. The
 * reference classes wrap an item; the global one keeps only an ID and resolves it through the
 * default manager for the type.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ItemManagerView<T> : OzGPC_List where T : OzManagedItem, new ()
    {
        /// <summary>
        /// Set by configureGridFilter. It stays null when the admin component is neither a
        /// grid-with-form nor a plain grid of T.
        /// </summary>
        public OzGPC_Grid<T> Grid { get; private set; }

        /// <summary>
        /// A view of the items the filter selects, with no type selector on its form.
        /// </summary>
        public OzGPC_ItemManagerView(OzItemManager<T> manager, Expression<Func<T, bool>> where)
            : this(manager, where, null)
        {
        }

        /// <summary>
        /// Style is set first. A null entity description is replaced by one built from T, and the
        /// filter is configured on the admin component before it is added as a child.
        /// </summary>
        public OzGPC_ItemManagerView(OzItemManager<T> manager, Expression<Func<T, bool>> where,
                Type typeSelectorType, OzEntityDescription entityDescription = null, OzAdminType adminType = OzAdminType.GridWithForm)
        {
            setStyle();
            if (entityDescription == null)
            {
                entityDescription = OzEntityDescription.Create(typeof(T));
            }

            var gpc = manager.Admin(entityDescription, adminType);
            configureGridFilter(gpc, where, typeSelectorType);
            Add(gpc);
        }

        private void setStyle()
        {
            // Flex display with flex 1 lets the view grow to fill the space of its parent list.
            this.CSS.Box.Display = BoxDisplay.Flex;
            this.CSS.Box.Flex = "1";
            CSSUpdate();
        }

        /// <summary>
        /// Both branches build a section title from the plural type name with the HTML description
        /// as content. A null description falls back to one created from T.
        /// </summary>
        private OzGPC setupTitle(OzEntityDescription entityDescription)
        {
            OzGPC title;

            if (entityDescription != null)
            {
                title = new OzGPC_SectionTitle(entityDescription.NiceTypeNamePlural)
                {
                    Content = new OzGPC_Label(entityDescription.Description, OzGPC_Label.ContentMode.Html)
                };
                
            }
            else
            {
                var desc = OzEntityDescription.Create(typeof(T));
                title = new OzGPC_SectionTitle(desc.NiceTypeNamePlural)
                {
                    Content = new OzGPC_Label(desc.Description, OzGPC_Label.ContentMode.Html)
                };
            }

            return title;
        }

        /// <summary>
        /// The grid-with-form case is checked first. It also sets the form's type selector (null
        /// when the two-argument constructor is used) and a 100% height. Both cases set where as
        /// the grid's default filter and store the grid in Grid.
        /// </summary>
        private void configureGridFilter(OzGPC gpc, Expression<Func<T, bool>> where, Type typeSelectorType)
        {
            if (gpc is OzGPC_GWF<T>)
            {
                OzGPC_GWF<T> gwf = gpc as OzGPC_GWF<T>;
                gwf.Grid.Filter.Default = where;
                gwf.Form.TypeSelectorType = typeSelectorType;

                gwf.CSS.Box.Height = "100%";
                gwf.CSSUpdate();
                
                Grid = gwf.Grid;
            }
            else if (gpc is OzGPC_Grid<T>)
            {
                OzGPC_Grid<T> grid = gpc as OzGPC_Grid<T>;
                grid.Filter.Default = where;
                Grid = grid;
            }
        }
    }


    public class OzGPC_SelectionForm<T> : OzGPC_GForm
        where T : OzManagedItem, new()
    {
        public OzItemManagerSelection<T> ItemManagerSelection { get; set; }
        public OzGPC_ComboBox4ItemManager<T> ComboBox { get; private set; }

        public OzGPC_SelectionForm(OzItemManagerSelection<T> itemManagerSelection) : base(null)
        {
            ItemManagerSelection = itemManagerSelection;
            // The form header is built from the selection's entity description.
            Description = OzFormFactory.GetHtmlFormHeader(itemManagerSelection.EntityDescription);
                

            ComboBox = new OzGPC_ComboBox4ItemManager<T>(ItemManagerSelection.SelectionSource, "", (string)null, null);
            // Every item already in the selection is removed from the combo box, so the same item
            // cannot be offered or added twice.
            foreach (var item in itemManagerSelection.Select().Query())
            {
                ComboBox.TryRemove(item);
            }

            // Two rows with an empty first column: the first holds the prompt label and the second
            // holds the combo box.
            OzGPC_Table table = new OzGPC_Table();
            table.AddItem_Label("", "auto", "auto");
            table.AddItem_Label("Please select:", "auto", "auto");
            table.AddRow();

            table.AddItem_Label("", "auto", "auto");
            table.AddItem(ComboBox, "auto", "auto");
            table.AddRow();

            Table = table;

            // Subscribed here and unsubscribed in Dispose, which then disposes Ok.
            Ok.JS.OnClick += OnSubmitClick;
        }

        

        /// <summary>
        /// With nothing chosen, nothing happens. Otherwise the action type is set to New before
        /// ModifySubmit runs. The item is then added to the selection, and a change of "Items" is
        /// raised.
        /// </summary>
        private void OnSubmitClick(object sender, OzAjaxUpdateArgs e)
        {
            var item = ComboBox.Value;
            if (item == null) { return; }

            ActionType = OzGFormActionType.New;
            ModifySubmit(e);

            ItemManagerSelection.Add(item);
            ItemManagerSelection.CallOnPropertyChanged("Items");
        }
        /// <summary>
        /// Double-checked disposal: the first check avoids the lock, and the second, under SYNC,
        /// stops a concurrent call from disposing twice. The handler is removed before Ok is
        /// disposed and cleared, because the event's delegate refers to this form.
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
                if (Ok != null)
                {
                    Ok.JS.OnClick -= OnSubmitClick;
                    Ok.Dispose();
                    Ok = null;
                }

                base.Dispose();
            }

        }
    }

    public class OzGPC_SelectList<T> : OzGPC_List
        where T : OzManagedItem, new()
    {
        /// <summary>
        /// RemoveSelected true moves rows out of AllGrid on Add and back into it on Remove.
        /// AddToManager true sends the changes through SelectedGridManager instead of only
        /// SelectedGrid's records.
        /// </summary>
        public bool RemoveSelected = true;
        public bool AddToManager = false;

        OzItemManager<T> AllGridManager;
        OzItemManager<T> SelectedGridManager;

        public OzGPC_Grid<T> AllGrid;
        public OzGPC_Grid<T> SelectedGrid;

        private OzGPC_Button _addBtn;
        private OzGPC_Button _removeBtn;

        public OzGPC_SelectList(OzItemManager<T> allGridManager, OzItemManager<T> selectedGridManager, OzEntityDescription entityDesc = null)
        {
            AllGridManager = allGridManager;
            SelectedGridManager = selectedGridManager;

            setupCSS();

            createAllGrid(allGridManager);
            createSelectGrid(selectedGridManager);

            // Hides from AllGrid any item whose ID is in SelectedGrid's manager. The lambda reads
            // SelectedGrid when it is evaluated, so SelectedGrid must already exist, which is why
            // createSelectGrid runs first.
            AllGrid.Filter.Add(x => !SelectedGrid.ItemManager.ContainsKey(x.ID));

            // The order of the Add calls sets the left-to-right layout: all items, then the
            // buttons, then the selected items.
            Add(AllGrid);
            Add(createButtonList());
            Add(SelectedGrid);
        }

        private void setupCSS()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";
            IsResponsive = true;
            this.CSS.Box.Flex = "1";
            this.CSS.Box.Height = "100%";
            // Horizontal, responsive, with children stretched, so both grids take the full height
            // of the list.
            this.CSS.Box.AlignItems = BoxAlignItems.Stretch;
            CSSUpdate();
        }


        private void createAllGrid(OzItemManager<T> allGridManager)
        {
            var gpc = allGridManager.Admin(OzAdminType.Grid);
            AllGrid = gpc as OzGPC_Grid<T>;
            // Both grids get flex 1, so they share the width around the button column.
            AllGrid.CSS.Box.Flex = "1";
            AllGrid.CSSUpdate();
        }

        private void createSelectGrid(OzItemManager<T> selectGridManager)
        {
            var gpc = selectGridManager.Admin(OzAdminType.Grid);
            SelectedGrid = gpc as OzGPC_Grid<T>;
            SelectedGrid.CSS.Box.Flex = "1";
            SelectedGrid.CSSUpdate();

            // disable remove checkbox and the remove button
            SelectedGrid.Display.RemoveVisible = OzVisibility.Hidden;
            // The delete button is hidden with display none, in addition to the hidden remove
            // checkboxes.
            SelectedGrid.DeleteButton.CSS.Box.Display = BoxDisplay.None;
            SelectedGrid.DeleteButton.CSSUpdate();
        }

        private OzGPC createButtonList()
        {
            var actionBtnList = new OzGPC_List
            {
                ItemDistance = "20px",
                CSS = { 
                    Box = {
                        Padding = "2em",
                        AlignItems = BoxAlignItems.Center,
                        JustifyContent = BoxJustifyContent.Center
                    } 
                }
            };

            // Applies the box settings given in the initializer, as every CSS change in this file
            // is followed by CSSUpdate.
            actionBtnList.CSSUpdate();

            actionBtnList.Add(createAddButton());
            actionBtnList.Add(createRemoveButton());

            return actionBtnList;
        }

        private OzGPC createAddButton()
        {
            _addBtn = new OzGPC_Button("Add >>");
            _addBtn.Class = "OzGreenControlButton OzControlButton";
            _addBtn.CSS.Box.Width = "90px";
            _addBtn.CSSUpdate();
            _addBtn.JS.OnClick += addButton_OnClick;
            return _addBtn;
        }

        /// <summary>
        /// The rows are moved first, and then the virtual OnItemInserted hook lets a subclass
        /// react.
        /// </summary>
        private void addButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            addToSelection();
            OnItemInserted(e);
        }
        public virtual void OnItemInserted(OzAjaxUpdateArgs e) { }

        /// <summary>
        /// The checked rows are read before AllGrid is changed and are then passed on. For example,
        /// with 3 rows checked and RemoveSelected true, they leave AllGrid and are added to
        /// SelectedGrid, or to SelectedGridManager when AddToManager is true. With RemoveSelected
        /// false, the checks are cleared and the table is regenerated, so the rows stay in AllGrid.
        /// </summary>
        private void addToSelection()
        {
            var List = AllGrid.SelectedRows;
            if (List.Count == 0)
            {
                return;
            }

            if (RemoveSelected)
            {
                AllGrid.RemoveSelectedItems(false);
            }
            else
            {
                AllGrid.ClearSelected();
                AllGrid.GenerateTable(true);
            }
            if (AddToManager)
            {
                SelectedGridManager.Add(List);
            }
            else
            {
                SelectedGrid.AddNewRecords(List);
            }
        }

        private OzGPC createRemoveButton()
        {
            _removeBtn = new OzGPC_Button("<< Remove");
            _removeBtn.Class = "OzRedControlButton OzControlButton";
            _removeBtn.CSS.Box.Width = "90px";
            _removeBtn.CSSUpdate();
            _removeBtn.JS.OnClick += removeButton_OnClick;
            return _removeBtn;
        }

        private void removeButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            removeFromSelection();
            OnItemDeleted(e);
        }

        public virtual void OnItemDeleted(OzAjaxUpdateArgs e) { }

        /// <summary>
        /// Mirrors addToSelection. With RemoveSelected true, the rows are handed back to AllGrid.
        /// With false, they never left AllGrid, so nothing is re-added. The rows then leave
        /// SelectedGridManager when AddToManager is true, otherwise only SelectedGrid.
        /// </summary>
        private void removeFromSelection()
        {

            var List = SelectedGrid.SelectedRows;
            if (List.Count == 0)
            {
                return;
            }
            if (RemoveSelected)
            {
                AllGrid.AddNewRecords(List);
            }

            if (AddToManager)
            {
                SelectedGridManager.Remove(List,true);
            }
            else
            {
                SelectedGrid.RemoveSelectedItems(false);
            }
        }

        /// <summary>
        /// The same double-checked pattern as the selection form. Both button handlers are removed
        /// and the buttons disposed before base.Dispose runs.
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

                disposeAddButton();
                disposeRemoveButton();

                base.Dispose();
            }
        }

        private void disposeAddButton()
        {
            if (_addBtn != null)
            {
                _addBtn.JS.OnClick -= addButton_OnClick;
                _addBtn.Dispose();
                _addBtn = null;
            }
        }

        private void disposeRemoveButton()
        {
            if (_removeBtn != null)
            {
                _removeBtn.JS.OnClick -= removeButton_OnClick;
                _removeBtn.Dispose();
                _removeBtn = null;
            }
        }

    }

    class OzValidator_EditOnCreate { }

    /// <summary>
    /// A plain holder for an item and its manager. ToString gives an empty string when Item is
    /// null.
    /// </summary>
    public class OzManagedItem_Ref<T>
        where T : OzManagedItem, new()
    {
        public T Item { get; set; }
        public OzItemManager<T> ItemManager { get; set; }

        public override string ToString()
        {
            if (Item != null)
            {
                return Item.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Keeps only the inherited ID and looks the item up in the default manager for T on every
    /// read.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
	public class OzManagedItem_RefGlobal<T> : OzManagedItem_RefGlobalNonGeneric
        where T : OzManagedItemWithName, new()
    {
        public T Item
        {
            get
            {
                return getItem();
            }
            set
            {
                // Only the ID of the value is stored; the item itself is looked up again on each
                // read.
                ID = value.ID;
            }
        }
        
        public OzItemManager<T> ItemManager
        {
            get
            {
                // Fetched from the default manager list on every access, with no field holding it.
                return OzDefaultItemManagerList.GetDefaultItemManager<T>();
            }
        }

        public override OzItemManager ItemManagerNonGeneric()
        {
            return ItemManager;
        }

        public Type ItemType
        {
            get
            {
                return typeof(T);
            }
        }

        private T getItem()
        {
            var itemManager = ItemManager;
            
            // An unset ID is filled from the manager's first item, so reading Item has a side
            // effect. With an empty manager, the ID stays unset.
            if (ID == null)
            {
                ID = itemManager.Select().FirstOrDefault()?.ID;
            }

            // An ID the manager does not contain gives null. For example, with ID null and a
            // manager holding items A and B, the ID becomes A's ID and A is returned.
            if (ID != null && itemManager.ContainsKey(ID))
            {
                return itemManager[ID];
            }

			return null;
        }


        public override string ToString()
        {
            // Gives an empty string when no item resolves.
            var item = Item;
            return item != null ? item.ToString() : string.Empty;
        }
    }
}
