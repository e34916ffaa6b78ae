/*
 * Lays out a data grid beside a form panel. Selecting a row opens an edit form for it, the Add
 * button opens an insert form, and saving, cancelling or deleting closes the panel again. The
 * constructors build or take the grid, create the form provider and the form container, and wire
 * the grid's selection events and the provider's insert, update and cancel events to handlers
 * here. _selectedRecord and _isFormClosed are the shared state: the record shown in the edit form,
 * and whether the panel is hidden. On a full page load, IndexB reads the URL to open an insert
 * form, select a named record or close the panel.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_GWF<T> : OzGPC_List
        where T : OzManagedItem, new()
    {
        /// <summary>
        /// Record currently shown in the edit form, or null after CloseForm. Update events only
        /// apply while it is set.
        /// </summary>
        private T _selectedRecord;
        /// <summary>
        /// True while the form panel is hidden. It lets CloseForm return early on repeated calls,
        /// and displayForm clears it.
        /// </summary>
        private bool _isFormClosed;
        public OzGPC_Button AddButton;
        private OzGPC_Button _removeButton;
        public OzGPC_GridWithForm_FormContainer FormContainer { get; set; }
        public OzGFormProviderNonGeneric Form { get; set; }
        public OzGPC_Grid<T> Grid { get; set; }
        /// <summary>
        /// initForm sets this to true, so by default the panel closes after each insert.
        /// </summary>
        public bool FormCloseAfterAdd { get; set; }

        private void _form_Close(object sender, EventArgs e)
        {
            CloseForm();
        }

        /// <summary>
        /// Replaces the grid row that has the selected record's ID with the edited item, then
        /// closes the panel. With no selected record, the event does nothing.
        /// </summary>
        protected virtual void Form_OnUpdatedDataAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            if (_selectedRecord != null)
            {
                object newItem = e.Item;

                Grid.UpdateRecord(_selectedRecord.ID, (T)newItem);

                CloseForm();
            }
        }

        protected virtual void Form_OnDataForInsertAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // The cast throws InvalidCastException when the form delivers an object that is not a
            // T.
            T newItem = (T)e.Item;
            Grid.AddNewRecord(newItem, e);

            if (FormCloseAfterAdd)
            {
                CloseForm();
            }
        }

        public virtual void RemoveItemEvent(object sender, OzAjaxUpdateArgs e)
        {
            // Lets the grid remove records with the flag true, then closes the panel.
            Grid.RemoveRecords(true);
            CloseForm();
        }

        public OzGPC_Button InitAdd(string label = "Add")
        {
            // Disposing any earlier Add button first means repeated calls leave this component
            // holding one button with one click handler.
            DisposeAddButton();

            AddButton = new OzGPC_Button(label);
            AddButton.JS.OnClick += addButton_OnClick;
            AddButton.Class = "OzBlueControlButton OzControlButton";
            Grid.ActionsButtons.Add(AddButton);

            return AddButton;
        }

        protected virtual void addButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // default(T) selects the blank insert form for ItemDescription.T, and true makes the
            // form container refresh itself.
            CallAddButton_Click(e.Request, default(T), true);
        }

        /// <summary>
        /// Opens an insert form for a given type, as used by OpenNewForm and after a cancel that
        /// names a type. Unlike the other overload, it refreshes the whole component.
        /// </summary>
        public void CallAddButton_Click(OzHttpRequestParams request, Type type)
        {
            Grid.UnSelect();
            displayForm();
            CreateNewRecord(request, type);
            Refresh();
        }

        public virtual void CallAddButton_Click(OzHttpRequestParams request, T item = default(T), bool flag = false)
        {
            // When the header's check combo is on an option other than the first, the check is
            // cleared while index 0 is selected and the earlier index is then put back. For
            // example, index 2 becomes 0, the check is unchecked, and index 2 is restored.
            if (Grid.Model.Table != null && Grid.Model.Table.Header != null && Grid.Model.Table.Header.CheckCombo != null)
            {
                int ind = Grid.Model.Table.Header.CheckCombo.Combo.SelectedIndex;
                if (ind != 0)
                {
                    Grid.Model.Table.Header.CheckCombo.Combo.SelectedIndex = 0;
                    Grid.Model.Table.Header.CheckCombo.Check.UnCheck();
                    Grid.Model.Table.Header.CheckCombo.Combo.SelectedIndex = ind;
                }
            }
            
            Grid.UnSelect();
            displayForm();
            CreateNewRecord(request, item, null, flag);
        }

        private void displayForm()
        {
            // Only an explicit display:none is removed, and CSSUpdate then pushes the style
            // change. The closed flag is cleared either way.
            if (FormContainer.CSS.Box.Display == BoxDisplay.None)
            {
                FormContainer.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                FormContainer.CSSUpdate();
            }

            _isFormClosed = false;
        }

        public virtual void CreateNewRecord(OzHttpRequestParams request, Type type)
        {
            OzGPC gpC = Form.GetFormForInsert(request, type, false);
            SetForm(gpC, false);
        }

        public virtual void CreateNewRecord(OzHttpRequestParams request, T item = default(T), Type type = null, bool flag = false)
        {
            OzGPC gpC;

            // With no item, the form is blank and built for type, which falls back to the entity
            // type in ItemDescription. With an item, the insert form is built around that object.
            if (item == null)
            {
                if (type == null)
                {
                    type = ItemDescription.T;
                }

                gpC = Form.GetFormForInsert(request, type, false);
            }
            else
            {
                gpC = Form.GetFormForInsertWithObject(item);
            }

            SetForm(gpC, flag);
        }

        protected void SetForm(OzGPC gpc, bool flag)
        {
            // Disposes the previous form content before placing the new one. flag decides whether
            // the container refreshes itself, and OnFormCreatedForInsert is raised last, once the
            // new form is in place.
            FormContainerFormDispose();

            FormContainer.Content = gpc;
            FormContainer.Visibility = OzVisibility.Visible;
            if (flag)
            {
                FormContainer.Refresh();
            }

            CallOnFormCreatedForInsert();
        }

        protected virtual void GridItemSelected(object sender, OzAjaxUpdateArgs_ItemSelected e)
        {
            GridItemSelected((T)e.SelectedItem, true);
        }
        private void GridItemSelected(T item, bool isrefresh)
        {
            // Row clicks open the form only in the View or Edit view styles. Clicking the row
            // already shown, compared by ID, does nothing.
            if (Grid.Display.ViewStyle == OzFormViewMode.View || Grid.Display.ViewStyle == OzFormViewMode.Edit)
            {
                if (_selectedRecord != null && _selectedRecord.ID == item.ID)
                {
                    return;
                }

                if (IsFormEnabled())
                {
                    _selectedRecord = item;
                    ModifyRecord(_selectedRecord);
                    displayForm();
                    if (!_isFormClosed)
                    {
                        return;
                    }

                    if (isrefresh)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the edit form for a record directly, skipping the view-style, same-record and
        /// row-click checks that GridItemSelected makes, then refreshes the whole component.
        /// </summary>
        public void DisplayForm(T selectedRecord)
        {
            _selectedRecord = selectedRecord;
            ModifyRecord(_selectedRecord);
            displayForm();
            Refresh();
        }

        /// <summary>
        /// Row clicks open the form unless the ListHeader attribute sets a behaviour other than
        /// Form or Both.
        /// </summary>
        private bool IsFormEnabled()
        {
            // Reads the attributes of T itself, not of ItemDescription, so a description passed to
            // a constructor does not change this decision.
            OzEntityDescription itemDesc = OzEntityDescription.Create(typeof(T));

            if (itemDesc.HasAttribute<OzA_ListHeader>())
            {
                OzEnum_RowClickBehaviour headerAttribute = itemDesc.Attribute<OzA_ListHeader>().RowClickBehaviour;
                return headerAttribute == OzEnum_RowClickBehaviour.Form || headerAttribute == OzEnum_RowClickBehaviour.Both;
            }

            return true;
        }

        protected virtual void GridItemUnSelected(object sender, OzAjaxUpdateArgs_ItemSelected e)
        {
            // The panel hides only when the unselected row is the one whose form is shown.
            // Unselecting another row leaves it open.
            if (_selectedRecord != null && _selectedRecord.ID == ((T) e.SelectedItem).ID)
            {
                SetDefaultSeparator(true);
                Refresh();
            }
        }

        /// <summary>
        /// Override to supply a different edit form. ModifyRecord calls it before disposing the
        /// current form content.
        /// </summary>
        protected virtual OzGPC ModifyRecordGetGPC(T item)
        {
            return Form.GetFormForUpdate(item);
        }

        private void FormContainerFormDispose()
        {
            // Returns at once when there is no container or no content.
            if (FormContainer == null || FormContainer.Content == null)
            {
                return;
            }

            FormContainer.Content.Dispose();
            FormContainer.Content = null;
        }

        private void ModifyRecord(T item)
        {
            // The new edit form is created first, and only then is the old content disposed.
            OzGPC gpc = ModifyRecordGetGPC(item);

            FormContainerFormDispose();

            if (FormContainer == null)
            {
                return;
            }

            FormContainer.Content = gpc;
            FormContainer.Visibility = OzVisibility.Visible;
            // Unlike SetForm, this path always refreshes the container, then raises
            // OnFormCreatedForModify.
            FormContainer.Refresh();
            CallOnFormCreatedForModify();
        }

        /// <summary>
        /// Rebuilds the edit form for item without changing _selectedRecord or the panel's open
        /// state.
        /// </summary>
        public void RefreshForm(T item)
        {
            ModifyRecord(item);
        }

        public event EventHandler OnFormCreatedForInsert;
        public event EventHandler OnFormCreatedForModify;

        protected virtual void CallOnFormCreatedForInsert()
        {
            OzEventArgsExtension.Raise(OnFormCreatedForInsert, this, EventArgs.Empty);
        }
        protected virtual void CallOnFormCreatedForModify()
        {
            OzEventArgsExtension.Raise(OnFormCreatedForModify, this, EventArgs.Empty);
        }

        /// <summary>
        /// Flex weights for the grid and the form container. initAll sets 75 and 25, and SetRanges
        /// changes them.
        /// </summary>
        protected int Left;
        protected int Right;
        protected OzItemManager<T> ItemManager;
        protected OzEntityDescription ItemDescription;
        private const string Class_GWF = "GridWithForm";

        public void ChangeOrientation(OzListItemType orientation)
        {
            Orientation = orientation;
            AddClass(Class_GWF);
        }
        
        /// <summary>
        /// Hides the form container with display:none. isRefresh chooses RefreshStyle over a plain
        /// CSSUpdate; init passes false.
        /// </summary>
        private void SetDefaultSeparator(bool isRefresh = true)
        {
            FormContainer.CSS.Box.Display = BoxDisplay.None;
            if (!isRefresh)
            {
                FormContainer.CSSUpdate();
            }
            else
            {
                FormContainer.RefreshStyle();
            }
        }

        public void InitRemove(string label = "Remove")
        {
            // As with InitAdd, an earlier Remove button is disposed first so only one
            // RemoveItemEvent handler stays attached.
            DisposeRemoveButton();

            _removeButton = new OzGPC_Button(label);
            _removeButton.JS.OnClick += RemoveItemEvent;
            Grid.ActionsButtons.Add(_removeButton);
        }

        private void DisposeAddButton()
        {
            if(AddButton != null)
            {
                if(AddButton.JS != null)
                {
                    AddButton.JS.OnClick -= addButton_OnClick;
                }
                AddButton.Dispose();
                AddButton = null;
            }
        }

        private void DisposeRemoveButton()
        {
            if (_removeButton != null)
            {
                if (_removeButton.JS != null)
                {
                    _removeButton.JS.OnClick -= RemoveItemEvent;
                }
                _removeButton.Dispose();
                _removeButton = null;
            }
        }

        /// <summary>
        /// Sets both flex weights as strings. For example, SetRanges(60, 40) gives the grid flex 60
        /// and the form container flex 40. A hidden container also loses its display:none here, so
        /// calling this shows the panel as well.
        /// </summary>
        public void SetRanges(int left, int right)
        {
            Left = left;
            Right = right;

            if(FormContainer.CSS.Box.Display == BoxDisplay.None)
            {
                FormContainer.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            }
            Grid.CSS.Box.Flex = Left.ToString();
            Grid.CSSUpdate();
            FormContainer.CSS.Box.Flex = Right.ToString();
            FormContainer.CSSUpdate();
        }

        /// <summary>
        /// On a page load the URL picks the form: type opens an insert form, name selects that
        /// record, and neither closes the form.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Only full page downloads read the URL. type wins over name when both are present,
            // and base.IndexB runs in every case.
            if (r.DownloadMode == OzHttpDownloadMode.PageDownload)
            {
                string name = null;
                if (r.RequestParamList.TryGetValue("type", out name))
                {
                    OpenNewForm(r, name);
                }
                else if(r.RequestParamList.TryGetValue("name", out name))
                {
                    OpenFormByName(name);
                }
                else
                {
                    CloseForm();
                }
            }
            base.IndexB(r);
        }

        public void OpenNewForm(OzHttpRequestParams request, string typeName)
        {
            try
            {
                // Opens only when the name resolves to T or a type derived from it. Any exception
                // during lookup or opening is ignored.
                System.Type type = OzReflection.FindTypeByName(typeName);
                if ((type != null) && typeof(T).IsAssignableFrom(type))
                {
                    CallAddButton_Click(request, type);
                }
            }
            catch
            {
                //nothing to do
            }
        }

        private void OpenFormByName(string name)
        {
            // Items that are not OzManagedItemWithName never match, so records without a Name
            // cannot be opened this way.
            Expression<Func<T, bool>> v = Ozeki.OzExtension.ToExpression<T, bool>((T x) =>
            {
                OzManagedItemWithName y = x as OzManagedItemWithName;
                if (y == null)
                {
                    return false;
                }
                return y.Name == name;
            });
            
            T selectedItem = ItemManager.Select().Where(v).First();
            if(selectedItem == null)
            {
                return;
            }
            string id = selectedItem.ID;
            if(_selectedRecord != null && _selectedRecord.ID == id)
            {
                return;
            }

            // The record's position in the item manager decides which grid page must be shown.
            T item = ItemManager[id];
            int i = ItemManager.IndexOf(item);
            int itemsPerPage = Grid.Display.ItemsPerPage;
            // Start index of that page. With i = 23 and 10 items per page, integer division gives
            // 23 / 10 = 2, so w = 20. The table is regenerated only when the grid is on another
            // page.
            int w = (i / itemsPerPage) * itemsPerPage;
            if (Grid.Filter.Start != w)
            {
                Grid.Filter.Start = w;
                Grid.GenerateTable(false);
            }

            // false skips the component refresh that a row click would request.
            GridItemSelected(selectedItem, false);
        }

        private void CloseForm()
        {
            // Returns early when already closed or when no grid exists. Otherwise it clears the
            // grid's current row and the selected record, then hides the panel with a style
            // refresh.
            if(_isFormClosed)
            {
                return;
            }

            if(Grid == null)
            {
                return;
            }

            Grid.Current = null;
            _selectedRecord = default(T);
            SetDefaultSeparator();
            _isFormClosed = true;
        }

        /// <summary>
        /// Every constructor calls initAll before init, so the 75/25 weights are set before the
        /// grid and container are added.
        /// </summary>
        public OzGPC_GWF(OzItemManager<T> itemManager, OzListItemType orientation = OzListItemType.Horizontal)
        {
            Orientation = orientation;
            ItemDistance = "0";
            OzItemManager<T> gridDataProvider = itemManager;
            // The description comes from the item manager's ItemType rather than from typeof(T).
            OzEntityDescription itemDesc = OzEntityDescription.Create(itemManager.ItemType);
            initAll();
            init(gridDataProvider, itemDesc);
        }

        public OzGPC_GWF(OzItemManager<T> itemManager, OzEntityDescription itemDesc, OzListItemType orientation = OzListItemType.Horizontal)
        {
            Orientation = orientation;
            ItemDistance = "0";
            OzItemManager<T> gridDataProvider = itemManager;
            initAll();
            init(gridDataProvider, itemDesc);
        }

        public OzGPC_GWF(OzItemManager<T> itemManager, OzEntityDescription itemDesc, Expression<Func<T, bool>> filter, OzListItemType orientation = OzListItemType.Horizontal)
        {
            Orientation = orientation;
            ItemDistance = "0";
            OzItemManager<T> gridDataProvider = itemManager;
            initAll();
            init(gridDataProvider, itemDesc, filter);
        }

        /// <summary>
        /// Wraps an existing grid. ItemManager is not set by this constructor, and the Add button
        /// is added only when newItemButton is true.
        /// </summary>
        public OzGPC_GWF(OzGPC_Grid<T> grid, OzEntityDescription itemDesc = null, bool newItemButton = false)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";

            // Must run before init, because initForm reads ItemDescription to choose the form
            // type.
            InitEntityDescription(itemDesc);

            initAll();
            init(grid);

            if (newItemButton)
            {
                addNewItemButton();
            }

            FormContainer.Title = CyneTraStrings.UcFirst(ItemDescription.NiceTypeNameLCFrist) + " details";
        }

        private void initAll()
        {
            Left = 75;
            Right = 25;
        }

        private void InitEntityDescription(OzEntityDescription itemDesc)
        {
            if (itemDesc == null)
            {
                itemDesc = OzEntityDescription.Create(typeof(T));
            }
            ItemDescription = itemDesc;
        }

        private void init(OzItemManager<T> gridDataProvider, OzEntityDescription itemDesc, Expression<Func<T, bool>> filter = null)
        {

            // The description is set first, because the grid constructor, initForm and
            // addNewItemButton all read ItemDescription.
            InitEntityDescription(itemDesc);
            ItemManager = gridDataProvider;
            OzGPC_Grid<T> grid = new OzGPC_Grid<T>(gridDataProvider, this.ItemDescription, filter, true);

            init(grid);

            addNewItemButton();

            FormContainer.Title = ItemDescription.NiceTypeName + " details";
        }

        private void addNewItemButton()
        {
            // No button is added unless the grid's header style shows it. The caption comes from
            // the ListHeader attribute, or else is "Create new " plus the type's nice name.
            if (this.Grid.ListHeaderStyle.AddButtonVisible != OzVisibility.Visible)
            {
                return;
            }

            OzA_ListHeader header = this.ItemDescription.Attribute<OzA_ListHeader>();

            if (header == null)
            {
                header = new OzA_ListHeader();
            }

            if (String.IsNullOrEmpty(header.TableNewButtonCaption))
            {
                InitAdd("Create new " + this.ItemDescription.NiceTypeName);
            }
            else
            {
                InitAdd(header.TableNewButtonCaption);
            }
        }

        private void init(OzItemManager<T> gridDataProvider)
        {
            ItemManager = gridDataProvider;
            OzGPC_Grid<T> grid = new OzGPC_Grid<T>(gridDataProvider, null, null, true);
            init(grid);
        }

        private void init(OzGPC_Grid<T> grid)
        {
            // initForm creates FormContainer, so it has to run before the container is added after
            // the grid and hidden. The panel then starts closed.
            AddClass(Class_GWF);
            IsResponsive = true;
            initGrid_ButtonEvents(grid);
            initForm(grid);
            Add(grid);
            Add(FormContainer);
            this.SetDefaultSeparator(false);

            _isFormClosed = true;
        }

        private void initGrid_ButtonEvents(OzGPC_Grid<T> grid)
        {
            Grid = grid;

            if (Grid.DeleteButton != null)
            {
                Grid.DeleteButton.JS.OnClick += DeleteButton_OnClick;
            }
            Grid.OnItemSelected += GridItemSelected;
            Grid.OnItemUnSelected += GridItemUnSelected;
        }

        private void initForm(OzGPC_Grid<T> grid)
        {
            try
            {
                // Uses ItemDescription.T for the form provider only when it derives from
                // OzManagedItemWithName, and typeof(T) otherwise. Any exception, for example from
                // a null ItemDescription, falls back to typeof(T).
                if (!ItemDescription.T.IsSubclassOf(typeof (OzManagedItemWithName)))
                {
                    Form = new OzGWF_FormProvider4GeneratedFormMultiType(typeof (T));
                }
                else
                {
                    Form = new OzGWF_FormProvider4GeneratedFormMultiType(ItemDescription.T);
                }
            }
            catch
            {
                Form = new OzGWF_FormProvider4GeneratedFormMultiType(typeof (T));
            }
            Form.ItemManager = grid.ItemManager;
            Form.TypeSelectorType = ItemDescription.TypeSelector;
            // The provider's insert, update and cancel events go to the handlers in this class,
            // which change the grid and close the panel.
            Form.OnDataForInsertAvailable += Form_OnDataForInsertAvailable;
            Form.OnUpdatedDataAvailable += Form_OnUpdatedDataAvailable;
            Form.OnDataCancelled += Form_OnDataCanceled;

            // The container starts hidden, and its OnCancel closes the panel through CloseForm.
            FormContainer = new OzGPC_GridWithForm_FormContainer();
            FormContainer.OnCancel += _form_Close;
            FormContainer.Visibility = OzVisibility.Hidden;
            FormCloseAfterAdd = true;
        }

        private void Form_OnDataCanceled(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // After closing, a cancel that carries a Type reopens a fresh insert form for that
            // type.
            CloseForm();
            if (e.Type == null)
            {
                return;
            }
            CallAddButton_Click(e.Request, e.Type);
        }

        protected virtual void DeleteButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Hides the panel with a style refresh, then clears the selection state through
            // CloseForm.
            SetDefaultSeparator(true);
            CloseForm();
        }

        public override void Dispose()
        {
            // Checked again inside the lock so concurrent Dispose calls tear down only once.
            // Handlers are removed before each part is disposed, and base.Dispose runs last.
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

                if (Form != null)
                {
                    Form.OnDataForInsertAvailable -= Form_OnDataForInsertAvailable;
                    Form.OnUpdatedDataAvailable -= Form_OnUpdatedDataAvailable;
                    Form.OnDataCancelled -= Form_OnDataCanceled;
                    Form.Dispose();
                    Form = null;
                }

                if (FormContainer != null)
                {
                    FormContainer.OnCancel -= _form_Close;
                    FormContainer.Dispose();
                    FormContainer = null;
                }

                DisposeAddButton();
                DisposeRemoveButton();

                if (Grid != null)
                {
                    if (Grid.DeleteButton != null && Grid.DeleteButton.JS != null)
                    {
                        Grid.DeleteButton.JS.OnClick -= DeleteButton_OnClick;
                    }
                    Grid.OnItemSelected -= GridItemSelected;
                    Grid.OnItemUnSelected -= GridItemUnSelected;
                    Grid.Dispose();
                    Grid = null;
                }
                

                base.Dispose();
            }
        }
    }
}
