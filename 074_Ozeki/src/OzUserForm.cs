/*
 * Keeps a user-designed business form: its name, title, description, icon, plural name and a
 * persistent list of form items. It turns this data at runtime into a real .NET type through
 * Reflection.Emit. CreateType reads all items, and CompileResultType emits a class derived from
 * OzManagedItem in a fresh dynamic assembly, with one field-backed property per item. Each
 * property carries OzA_Form, OzA_Export and DataMember attributes, plus OzA_List when the item is
 * list-visible, all derived from the item's settings. The built type is cached in _t and the
 * record manager in _itemManager. Both caches are cleared when items are added, removed or
 * updated. The class also supplies admin tabs for settings, inputs with a live preview, a
 * standalone preview and a data grid of records.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Form")]
    [OzA_Icon("OzIcon_social_media/037-document.svg")]
    [DataContract(Name = "OzUserForm", Namespace = "Ozeki")]
    [OzA_Description("This a business form with several inputs. It can be used in business processes")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Details)]
    [OzA_FormHeader(DescriptionLabel = "Forms are used to collect information in a structured way. They are used in business processes.")]
    public class OzUserForm : OzManagedItemWithName, IOzUpdateNotification, IOzTabpageProvider
    {
        public OzA_NiceTypeName NiceTypeName;

        /// <summary>
        /// Cache for the built type. It is filled on the first read of T and cleared by
        /// refreshCache.
        /// </summary>
        private Type _t;
        /// <summary>
        /// Incremented once per emitted property in setAttributeOnProperty_OzA_Export.
        /// GetExportHeader only uses it as a sort key, so the export columns follow the order in
        /// which properties were created.
        /// </summary>
        private int _propCounter;
        public OzA_ListHeader ListHeader;

        private OzItemManager<OzUserFormItem> _formItems;
        private OzItemManager _itemManager;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        [OzA_SQLColumn("name")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_NiceTypeName("Name")]
        [OzA_Details_ControlTable("Name", Section = "Identificatoin")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_List("Name", Order = -1000)]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", Description = "Please provide a name for your form.", GroupBox = "Form", Order = 10)]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public override string Name { get => base.Name; set => base.Name = value; }

        [DataMember]
        [OzA_List("PluralName", Label = "Plural name", Type = typeof(OzGPC_Label))]
        [OzA_Form("PluralName", Label = "Plural name", Type = typeof(OzGPC_TextBox), GroupBox = "Form", TabPage = "General", Order = 100, Popup = "It is recommended to fill it in if the plural name does not end with the character 's'.", Description = "You may provide a unique plural name for this form.")]
        public string PluralName { get; set; }

        [DataMember]
        [OzA_List("FormTitle", Order = 150)]
        [OzA_Form("FormTitle", Type = typeof(OzGPC_TextBox), TabPage = "General", Popup = "This can be the same as the name", Description = "Please provide a title to display on top of your form.", GroupBox = "Form", Order = 10)]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public string Title { get; set; }

        [DataMember]
        [OzA_List("Description", Type = typeof(OzGPC_Label))]
        [OzA_Form("Description", Type = typeof(OzGPC_TextArea), LabelPosition = OzA.LabelPosition.Above, GroupBox = "Description", TabPage = "General", Order = 200, Description = "You may provide an optional descrition for this form.")]
        public string Description { get; set; }

        [DataMember]
        [OzA_Form("Icon", Type = typeof(OzGPC_TextBox), GroupBox = "Icon", TabPage = "General", Order = 300, Description = "You may provide an icon from the resource library.")]
        public string Icon { get; set; }

        /// <summary>
        /// Adds an OzA_NiceTypeName taken from the NiceTypeName field, if that field is set. It
        /// runs after setAttributesOnClass, which has already added one built from Name and
        /// PluralName. The one-argument constructor is used when ShortName is null, and the
        /// three-argument one otherwise.
        /// </summary>
        private void setNiceTypeName(TypeBuilder typeBuilder)
        {
            if (NiceTypeName == null) { return; }

            if (NiceTypeName.ShortName == null)
            {
                setCustomAttributeOnClass(typeBuilder, typeof(OzA_NiceTypeName), new object[] { NiceTypeName.Name });
            }
            else
            {
                setCustomAttributeOnClass(typeBuilder, typeof(OzA_NiceTypeName), new object[] { NiceTypeName.Name, NiceTypeName.ShortName, NiceTypeName.Plural });
            }
        }

        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public virtual OzManagedItem ButtonDetails
        {
            get
            {
                return this;
            }
        }
        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_EntityDetails(r, this);
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Any exception from building the type is turned into a false result, with type set to
        /// null and the exception's message returned as errorMessage.
        /// </summary>
        public bool BuildType(out Type type, out string errorMessage)
        {
            try
            {
                type = CreateType();
                errorMessage = "Could not build type yet.";
                return true;
            }
            catch (Exception ex)
            {
                type = null;
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Comparison is case-insensitive and tries three names in order: the built type's name,
        /// the form's Name, then its ID. For a form named "Order", both "ozbuilt_order" and "ORDER"
        /// match. Each call builds a fresh type through CreateType rather than reading T.
        /// </summary>
        public bool Matches(string formName)
        {
            string test = formName.ToLowerInvariant();

            if(CreateType().Name.ToLowerInvariant() == test)
            {
                return true;
            }

            if(Name.ToLowerInvariant() == test)
            {
                return true;
            }

            if(ID.ToLowerInvariant() == test)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the type once and then returns the cached one until refreshCache clears _t.
        /// </summary>
        public Type T => _t ?? (_t = CreateType());
        /// <summary>
        /// The item manager is generic over the built type, so it is dropped together with _t.
        /// Otherwise it would keep serving records of the previous type.
        /// </summary>
        private void refreshCache()
        {
            _t = null;
            _itemManager = null;
        }

        private void setAttributeOnProperty_DataMember(PropertyBuilder propertyBuilder, OzUserFormItem formItem)
        {
            setCustomAttributeOnProperty(propertyBuilder, typeof(DataMemberAttribute), new object[] {});
        }

        /// <summary>
        /// The OzA_Form constructor is found from the runtime types of these arguments. Null
        /// strings are therefore replaced with "", because setCustomAttributeOnProperty calls
        /// GetType on every argument.
        /// </summary>
        private void setAttributeOnProperty_OzA_Form(PropertyBuilder propertyBuilder, OzUserFormItem formItem)
        {
            Type gpcType = OzReflection.GetInputGPCTypeByName(formItem.InputType);

            string propFormLabel = getFormLabel(formItem);

            setCustomAttributeOnProperty(propertyBuilder, typeof(OzA_Form), new object[]{
                formItem.Name,
                gpcType,
                formItem.TabPage ?? "",
                formItem.GroupBox ?? "",
                formItem.GroupBoxClosed,
                formItem.Description ?? "",
                propFormLabel,
                getLabelPosition(formItem, gpcType, propFormLabel),
                formItem.AfterLabel ?? "",
                formItem.BelowLabel ?? "",
                formItem.PopupLabel ?? "",
                formItem.Order,
                formItem.CSS ?? "",
                getInitParams(formItem)
            });
        }

        /// <summary>
        /// Keeps only the non-empty init parameters, in order, so blanks shift later ones forward.
        /// For example, an empty InitParam1 with InitParam2 "x" gives ["x"]. The result is an
        /// object[], so the constructor lookup needs an object[] parameter.
        /// </summary>
        private object[] getInitParams(OzUserFormItem formItem)
        {
            List<object> list = new List<object>();

            if(!string.IsNullOrEmpty(formItem.InitParam1))
            {
                list.Add(formItem.InitParam1);
            }

            if (!string.IsNullOrEmpty(formItem.InitParam2))
            {
                list.Add(formItem.InitParam2);
            }

            if (!string.IsNullOrEmpty(formItem.InitParam3))
            {
                list.Add(formItem.InitParam3);
            }

            return list.ToArray();
        }

        /// <summary>
        /// An empty FormLabel falls back to the item Name, or to a random string when Name is null.
        /// The marker "_EMPTY_" produces an empty label, which getLabelPosition then maps to None.
        /// </summary>
        private string getFormLabel(OzUserFormItem formItem)
        {
            if (string.IsNullOrEmpty(formItem.FormLabel))
            {
                return formItem.Name ?? CyneTraStrings.RandomString();
            }

            if(formItem.FormLabel == "_EMPTY_")
            {
                return "";
            }

            return formItem.FormLabel;
        }

        /// <summary>
        /// Order of decisions: an empty label always gives None. Otherwise the item's LabelPosition
        /// text is parsed. Text that does not parse, or parses to None, is replaced by a default
        /// that depends on the input type.
        /// </summary>
        private OzA.LabelPosition getLabelPosition(OzUserFormItem formItem, Type inputType, string formLabel)
        {
            if(string.IsNullOrEmpty(formLabel))
            {
                return OzA.LabelPosition.None;
            }

            // Try to parse the label position enum
            OzA.LabelPosition labelPosition;
            if(!Enum.TryParse<OzA.LabelPosition>(formItem.LabelPosition, out labelPosition))
            {
                labelPosition = OzA.LabelPosition.None;
            }

            if(labelPosition == OzA.LabelPosition.None)
            {
                // Above is chosen when an OzGPC_TextArea can be assigned to the input type but an
                // OzGPC_TextBox cannot. Every other input type gets Before_middle_left.
                if(inputType.IsAssignableFrom(typeof(OzGPC_TextArea)) && !inputType.IsAssignableFrom(typeof(OzGPC_TextBox)))
                {
                    return OzA.LabelPosition.Above;
                }
                else
                {
                    return OzA.LabelPosition.Before_middle_left;
                }
            }

            return labelPosition;
        }
        private void setAttributeOnProperty_OzA_Export(PropertyBuilder propertyBuilder, OzUserFormItem formItem)
        {
            setCustomAttributeOnProperty(propertyBuilder, typeof(OzA_Export), new object[] {
                formItem.Name,
                _propCounter++
            });
        }

        /// <summary>
        /// For each item with a non-empty Value, the JSON is deserialized and assigned to the
        /// instance property with the same name. Exceptions are caught per item, so a value that
        /// fails to convert leaves that property at its default and the loop moves on.
        /// </summary>
        public void SetValues(object o)
        {
            foreach(OzUserFormItem i in FormItems)
            {
                try
                {
                    if (string.IsNullOrEmpty(i.Value))
                    {
                        continue;
                    }

                    object value = OzSerialize.DeserializeJsonEnv(i.Value);

                    foreach (PropertyInfo p in o.GetType().GetProperties())
                    {
                        if (p.Name == i.Name)
                        {
                            setValue(p, o, value);
                        }
                    }
                }
                catch { }
            }
        }

        private void setValue(PropertyInfo prop, object o, object value)
        {
            // Make sure the minimum date is given in UTC
            if (prop.PropertyType == typeof(DateTime))
            {
                // The value is cast to DateTime here, so a value of another type throws, and
                // SetValues catches that.
                if ((DateTime)value == DateTime.MinValue)
                {
                    DateTime dt = DateTime.MinValue;
                    value = dt.ToUniversalTime();
                }
            }

            prop.SetValue(o, value);
        }

        private void setListHeader(TypeBuilder typeBuilder)
        {
            // Nothing is added when ListHeader is null. The argument order and types must match
            // one OzA_ListHeader constructor exactly.
            if (ListHeader == null) { return; }

            setCustomAttributeOnClass(typeBuilder, typeof(OzA_ListHeader), new object[] {
                ListHeader.Name,
                ListHeader.CheckBoxVisible,
                ListHeader.AddButtonVisible,
                ListHeader.DeleteButtonVisible,
                ListHeader.IndexVisible,
                ListHeader.HeadVisible,
                ListHeader.RemoveVisible,
                ListHeader.SelectionCountVisible,
                ListHeader.EmptyRowVisible,
                ListHeader.ItemsPerPage,
                ListHeader.MultiSelect,
                ListHeader.RemoveEmptyColumns,
                ListHeader.RowClickBehaviour
            });
        }
        /// <summary>
        /// A blank PluralName defaults to Name plus "s", so "Order" becomes "Orders". A null Name
        /// becomes "" and the plural becomes "s". DataContract is added so the emitted DataMember
        /// properties take part in serialization.
        /// </summary>
        private void setAttributesOnClass(TypeBuilder typeBuilder)
        {
            setCustomAttributeOnClass(typeBuilder, typeof(OzA_FormHeader), new object[] { this.Title ?? "", this.Description ?? "" });

            string name = this.Name ?? "";
            string shortName = name;
            string plural = string.IsNullOrWhiteSpace(this.PluralName) ? name + "s" : this.PluralName;

            setCustomAttributeOnClass(typeBuilder, typeof(OzA_NiceTypeName), new object[] { name, shortName, plural });
            if(!string.IsNullOrEmpty(this.Icon))
            {
                setCustomAttributeOnClass(typeBuilder, typeof(OzA_Icon), new object[] { this.Icon });
            }

            setCustomAttributeOnClass(typeBuilder, typeof(DataContractAttribute), new object[] { });
        }

        /// <summary>
        /// The list label falls back from ListLabel to FormLabel to Name, with "_EMPTY_" treated
        /// like a missing value. When ListVisibility is false no OzA_List attribute is added, so
        /// the property appears on the form but not in the list.
        /// </summary>
        private void setAttributeOnProperty_OzA_List(PropertyBuilder propertyBuilder, OzUserFormItem formItem)
        {
            string propFormLabel = formItem.ListLabel;
            if(propFormLabel == null || propFormLabel == "_EMPTY_") { propFormLabel = formItem.FormLabel; }
            if (propFormLabel == null || propFormLabel == "_EMPTY_") { propFormLabel = formItem.Name; }

            if(!formItem.ListVisibility)
            {
                return;
            }

            Type displayType = OzReflection.GetDispalyGPCTypeByName(formItem.DisplayType);

            setCustomAttributeOnProperty(propertyBuilder, typeof(OzA_List), new object[]{
                propFormLabel,
                displayType,
                formItem.Order
            });
        }

        /// <summary>
        /// Reads the current items on every call and compiles a new type named "OzBuilt_" plus the
        /// form Name.
        /// </summary>
        public Type CreateType()
        {
            string typeName = "OzBuilt_" + Name;
            List<OzUserFormItem> formItems = FormItems.Select().Query();

            return CompileResultType(typeName, formItems);
        }

        /// <summary>
        /// Every call creates its own dynamic assembly, so building the same type name again does
        /// not collide with an earlier build. A missing attribute constructor or a missing
        /// OzA_SelectableInput throws out of here, and BuildType turns that into its error message.
        /// </summary>
        public Type CompileResultType(string typeName, List<OzUserFormItem> formItems)
        {
            // Get the type builder for this form
            TypeBuilder tb = GetTypeBuilder(typeName);

            // Set the type attributes
            setAttributesOnClass(tb);
            setListHeader(tb);
            setNiceTypeName(tb);

            // Add a default constructor
            tb.DefineDefaultConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);

            // Create each property
            foreach (OzUserFormItem p in formItems)
            {
                CreateProperty(tb, p);
            }

            // Return the newly created type
            return tb.CreateType();
        }
        /// <summary>
        /// The assembly is created with Run access only, so it lives in memory and is not saved.
        /// The type is reparented to OzManagedItem so instances fit the item manager.
        /// </summary>
        private TypeBuilder GetTypeBuilder(string typeName)
        {
            string testName = typeName;

            var assemblyName = new AssemblyName(testName);
            var assemblyBuilder = AssemblyBuilder.
                            DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");

            TypeBuilder builder = moduleBuilder.DefineType(testName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, null);
            builder.SetParent(typeof(OzManagedItem));
            return builder;
        }
        /// <summary>
        /// The property type is not the input control type itself. It is the T from the control's
        /// OzA_SelectableInput attribute, meaning the value type that control edits. Its backing
        /// field is named "_" plus the item name.
        /// </summary>
        private void CreateProperty(TypeBuilder tb, OzUserFormItem formItem)
        {
            string propertyName = formItem.Name;
            Type gpcType = OzReflection.GetCustomAttribute<OzA_SelectableInput>(OzReflection.GetInputGPCTypeByName(formItem.InputType)).T;

            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, gpcType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.HasDefault, gpcType, null);

            #region Set the get method
            // Initialize the property get method
            MethodBuilder getPropMthdBldr = tb.DefineMethod("get_" + propertyName,
                MethodAttributes.FamANDAssem |
                    MethodAttributes.Family |
                    MethodAttributes.HideBySig |
                    MethodAttributes.SpecialName,
                gpcType,
                Type.EmptyTypes);

            //Initialize the get method generator
            ILGenerator getIl = getPropMthdBldr.GetILGenerator();

            // Getter body: loads this, reads the backing field and returns its value.
            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);
            #endregion

            #region Set the set method
            // Initialize the property set method
            MethodBuilder setPropMthdBldr = tb.DefineMethod("set_" + propertyName,
              MethodAttributes.FamANDAssem |
                 MethodAttributes.Family |
                 MethodAttributes.HideBySig |
                 MethodAttributes.SpecialName,
             null, new Type[] { gpcType });

            //Initialize the set method generator
            ILGenerator setIl = setPropMthdBldr.GetILGenerator();
            Label modifyProperty = setIl.DefineLabel();
            Label exitSet = setIl.DefineLabel();

            // Setter body: stores argument 1 into the backing field of this. The labels only mark
            // positions and are never branched to.
            setIl.MarkLabel(modifyProperty);
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);
            setIl.Emit(OpCodes.Nop);
            setIl.MarkLabel(exitSet);
            setIl.Emit(OpCodes.Ret);
            #endregion

            // Set the get and set methods of the property
            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);

            // Each helper adds one attribute; only the OzA_List helper may skip adding its
            // attribute. Each Export call advances _propCounter.
            setAttributeOnProperty_OzA_Form(propertyBuilder, formItem);
            setAttributeOnProperty_OzA_List(propertyBuilder, formItem);
            setAttributeOnProperty_OzA_Export(propertyBuilder, formItem);
            setAttributeOnProperty_DataMember(propertyBuilder, formItem);
        }

        /// <summary>
        /// Constructor lookup uses the exact runtime types of the arguments. A null argument throws
        /// at GetType, and if no matching constructor exists, building the attribute fails.
        /// </summary>
        private void setCustomAttributeOnProperty(PropertyBuilder propertyBuilder, Type attributeType, object[] attributeConstructorArgs)
        {
            List<Type> types = new List<Type>();

            foreach (object o in attributeConstructorArgs)
            {
                types.Add(o.GetType());
            }

            var attBuilder = new CustomAttributeBuilder(attributeType.GetConstructor(types.ToArray()), attributeConstructorArgs);
            propertyBuilder.SetCustomAttribute(attBuilder);
        }

        private void setCustomAttributeOnClass(TypeBuilder typeBuilder, Type attributeType, object[] attributeConstructorArgs)
        {
            List<Type> types = new List<Type>();

            foreach (object o in attributeConstructorArgs)
            {
                types.Add(o.GetType());
            }

            var attBuilder = new CustomAttributeBuilder(attributeType.GetConstructor(types.ToArray()), attributeConstructorArgs);
            typeBuilder.SetCustomAttribute(attBuilder);
        }

        /// <summary>
        /// The header comes from the first stored record's OzA_Export properties, sorted by their
        /// Order and projected to their Name. It is empty when no records exist.
        /// </summary>
        public string[] GetExportHeader()
        {
            List<OzManagedItem> items = ItemManager.GetItems();

            if (items.Count == 0)
            {
                return new string[] { };
            }

            return items[0].EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Export)).OrderBy(x => x.GetAttribute<OzA_Export>().Order).Select(x => x.GetAttribute<OzA_Export>().Name).ToArray();
        }

        public OzItemManager<OzUserFormItem> FormItems
        {
            get => _formItems ?? (_formItems =  createFormItems());
        }

        private OzItemManager<OzUserFormItem> createFormItems()
        {
            OzItemManager<OzUserFormItem> e = new OzItemManager<OzUserFormItem>();
            // Items are persisted under a path that includes this form's ID, so each form keeps
            // its own inputs. Both handlers clear the cached type whenever the items change.
            e.MakePersistent(new string[] { "AppData", "FormDesigner", "FormInputs", ID, "fris_" });
            e.OnItemUpdated += Inputs_OnItemUpdated;
            e.OnItemCountChanged += Inputs_OnItemCountChanged;

            return e;
        }

        private void Inputs_OnItemCountChanged(object sender, EventArgs e)
        {
            refreshCache();
        }

        private void Inputs_OnItemUpdated(object sender, OzEventArgs<OzUserFormItem> e)
        {
            refreshCache();
        }

        public OzItemManager ItemManager
        {
            get => _itemManager ?? (_itemManager = createItemManager());
        }

        private OzItemManager createItemManager()
        {
            // Builds an OzItemManager<T> over the built type and registers that type under its
            // assembly-qualified name. The manager persists records under a per-ID path and is set
            // as the default manager for T. Reading T here also builds the type if it is not yet
            // cached.
            OzItemManager e = (Activator.CreateInstance(typeof(OzItemManager<>).MakeGenericType(T)) as OzItemManager);

            OzObjEnvelope.RegisterRunTypeType(T.AssemblyQualifiedName, T);

            e.MakePersistent(new string[] { "AppData", "Forms", "FormDesigner", "ItemManagers", ID, "itm_" });
            OzDefaultItemManagerList.SetDefaultItemManager(T, e, true);

            return e;
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The four form tabs are appended after whatever tabs the base class supplies.
            List<OzProvidedTabPage> list = base.GetTabs(r);

            list.Add(createTab_FormDetails());
            list.Add(createTab_FormItems());
            list.Add(createTab_FormPreview());
            list.Add(createTab_DataGrid());

            return list;
        }

        private OzProvidedTabPage createTab_FormDetails()
        {
            OzGPC gpc = OzGFormAdmin.Admin(this);
            return new OzProvidedTabPage("Form", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
        }
        private OzProvidedTabPage createTab_FormItems()
        {
            // The left pane is a live preview and the right pane is the item admin. Edits on the
            // right raise FormItems events that make the left view rebuild. The splitter range is
            // set to 450 pixels.
            OzGPC_SplitContainer_LeftRight container = new OzGPC_SplitContainer_LeftRight();
            container.Left = new OzGPC_FormView(this);
            container.Right = FormItems.Admin();
            container.Splitter.SetRangesInPixels(450);

            return new OzProvidedTabPage("Inputs", container, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
        }

        private OzProvidedTabPage createTab_FormPreview()
        {
            OzGPC_FormView container = new OzGPC_FormView(this);
            return new OzProvidedTabPage("Preview", container, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
        }

        private OzProvidedTabPage createTab_DataGrid()
        {
            OzGPC gpc = ItemManager.Admin();

            return new OzProvidedTabPage("Data", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton");
        }
    }
}
