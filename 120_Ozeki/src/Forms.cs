/*
 * Builds insert and update forms for managed items and relays the forms' events to whoever listens
 * on the provider. To insert, OzGFormProvider creates an instance of the requested type, raises
 * OnDataCreatedForInsertForm so listeners can prepare it, attaches the ItemManager, then asks
 * OzFormFactory for a form. Update forms are built straight from an existing item. Each form is
 * marked New or Modify and made visible, and its Add, Cancel and Modify events are re-raised as
 * the provider's own events. Only the most recently created form is held, and Dispose detaches and
 * disposes that one. OzGForm_Style carries the layout and property settings handed to the factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;

namespace Ozeki
{
	/// <summary>
	/// Immutable bundle of a type, a name, its property tree item and the parameters to initialise
	/// it with; every value is set once in the constructor.
	/// </summary>
	public class OzGeneratedType
	{
		public Type Type { get; private set; }
		public string Name { get; private set; }
		public OzPropertyTreeItem PropertyInfo { get; private set; }
		public object[] InitParameters { get; private set; }

		public OzGeneratedType(Type type, string name, OzPropertyTreeItem info, object[] initParameters)
		{
			Type = type;
			Name = name;
			PropertyInfo = info;
			InitParameters = initParameters;
		}
	}

    /// <summary>
    /// Base provider whose form-building methods return null and whose Dispose and
    /// SubscribeForEvents do nothing; subclasses override them, while the events and their Call
    /// helpers are shared.
    /// </summary>
    public class OzGFormProviderNonGeneric
    {
        public virtual OzGPC GetFormForInsert(OzHttpRequestParams request, Type t, bool isrefresh = true)
        {
            return null;
        }

        public virtual OzGPC GetFormForInsertWithObject(object myObject)
        {
            return null;
        }

        public virtual OzGPC GetFormForUpdate(object item)
        {
            return null;
        }

        public virtual void SubscribeForEvents(OzGPC_GForm form)
        {

        }

        public virtual void Dispose()
        {

        }

        public OzItemManager ItemManager { get; set; }
        public Type TypeSelectorType { get; set; }
        #region Form For Insert Events
        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnDataCreatedForInsertForm;
        /// <summary>
        /// Raised with the new, still unbound object before any form is built, so handlers can
        /// preset its values first.
        /// </summary>
        public void CallOnDataCreatedForInsertform(OzHttpRequestParams request, object item)
        {
            OzAjaxUpdateArgs_WithItem args = new OzAjaxUpdateArgs_WithItem(request, item);
            OnDataCreatedForInsertForm.Raise(this, args);
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnDataForInsertAvailable;
        public void CallOnDataForInsertAvailable(OzAjaxUpdateArgs_WithItem args)
        {
            OnDataForInsertAvailable.Raise(this, args);
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnUpdatedDataAvailable;
        public void CallOnUpdatedDataAvailable(OzAjaxUpdateArgs_WithItem args)
        {
            OnUpdatedDataAvailable.Raise(this, args);
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnDataCancelled;
        public void CallOnDataCanceled(OzAjaxUpdateArgs_WithItem args)
        {
            OnDataCancelled.Raise(this, args);
        }

        public event EventHandler<OzTypeArgs> OnAtomicTypeSelected;
        /// <summary>
        /// Returns whatever Raise reports for this event.
        /// </summary>
        public bool CallOnAtomicTypeSelected(OzTypeArgs typeArgs)
        {
           return OnAtomicTypeSelected.Raise(this, typeArgs);
        }
        #endregion
        /// <summary>
        /// The base provider reports no container id.
        /// </summary>
        public virtual string FormContainerID
        {
            get { return null; }
        }

    }

    public class OzGFormProvider : OzGFormProviderNonGeneric, IDisposable
    {
        /// <summary>
        /// Last form built by any GetForm method; replaced on each call and cleared by Dispose.
        /// </summary>
        private OzGPC_GForm form;

        public OzGFormProvider()
        {
            
        }

        /// <summary>
        /// Maps the form's Add, Cancel and Modify events onto OnDataForInsertAvailable,
        /// OnDataCancelled and OnUpdatedDataAvailable.
        /// </summary>
        public override void SubscribeForEvents(OzGPC_GForm form)
        {
            form.OnAdd += Form_OnAdd;
            form.OnCancel += Form_OnCancel;
            form.OnModify += Form_OnModify;
   
        }

        /// <summary>
        /// Must remove the same three handlers SubscribeForEvents added, or the disposed form keeps
        /// a reference to this provider.
        /// </summary>
        private void unsubscribeFromEvents(OzGPC_GForm form)
        {
            form.OnAdd -= Form_OnAdd;
            form.OnCancel -= Form_OnCancel;
            form.OnModify -= Form_OnModify;
      
        }

        private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            CallOnDataForInsertAvailable(e);
        }

        private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            CallOnDataCanceled(e);
        }

        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            CallOnUpdatedDataAvailable(e);
        }



        public override void Dispose()
        {
            disposeForm();

            base.Dispose();
        }

        /// <summary>
        /// The null check lets Dispose run more than once; handlers are removed before the form is
        /// disposed.
        /// </summary>
        private void disposeForm()
        {
            if (form == null) return;

            unsubscribeFromEvents(form);
            form.Dispose();
            form = null;
        }

       

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on t; a failure there
        /// or in an OnDataCreatedForInsertForm handler is logged and null is returned.
        /// </summary>
        public override OzGPC GetFormForInsert(OzHttpRequestParams request, Type t, bool isrefresh = true)
        {
            try
            {
                object myObject = Activator.CreateInstance(t);
          
                CallOnDataCreatedForInsertform(request, myObject);

                return this.GetFormForInsertWithObject(myObject);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzLogger.DefaultLogSource,ex,"An error occured ");
            }
            return null;
        }

        public override OzGPC GetFormForInsertWithObject(object item)
        {
            try
            {

                String error;
                // Non-managed items get a label showing the error text instead of a form.
                if (!createDefaultInstance(item, out error)) return new OzGPC_Label(error);

                OzFormFactory factory = new OzFormFactory("");
               factory.TabControlStyle = OzGPC_TabControl.TabControlStyle.Topline;
                OzGForm_Style styleCFG = new OzGForm_Style();       
                // No entity description is passed here, unlike the update path, which builds one
                // from the item's type.
                this.form = factory.Create(item, styleCFG, null);
                this.form.ActionType = OzGPC_GForm.OzGFormActionType.New;
           
                this.form.Visibility = OzVisibility.Visible;

                SubscribeForEvents(form);
            }
            catch (Exception e)
            {
                // Failures inside the factory are logged and yield an OzGPC_Null control rather
                // than null.
                OzLogger.Log(OzFramework.LogSource,LogLevel.ERROR, "Could not create insert form for '" + item.GetType().ToString() + "'. Reason: " + e.Message);
                return new OzGPC_Null();
            }
            return form;
        }

        /// <summary>
        /// Returns false with a message when myObject is not an OzManagedItem; otherwise binds it
        /// to this provider's ItemManager.
        /// </summary>
        private bool createDefaultInstance(object myObject, out String error)
        {
            error = "";
            try
            {
                // The cast throws InvalidCastException for other types, which the catch below
                // turns into the error message.
                OzManagedItem obj = (OzManagedItem)myObject; //Check if it is a managed item

                obj.M.SetItemManager(this.ItemManager);
            }
            catch (Exception e)
            {
                error = "Could not create insert form for '" + myObject.GetType().ToString() + "'. Reason: The object is not a managed item. " + e.Message;
                OzLogger.Log(OzFramework.LogSource,LogLevel.ERROR, error);
                return false;
            }
            return true;
        }

        public override OzGPC GetFormForUpdate(object item)
        {
            // The description comes from the item's runtime type; a null item skips it and gets a
            // label from the three-argument overload.
            OzEntityDescription des = item == null ? null : OzEntityDescription.Create(item.GetType());
            return GetFormForUpdate(item, new OzGForm_Style(), des);
        }

        public OzGPC GetFormForUpdate(object item, OzGForm_Style formStyle)
        {
            OzEntityDescription des = item == null ? null : OzEntityDescription.Create(item.GetType());
            return GetFormForUpdate(item, formStyle, des);
        }

        public OzGPC GetFormForUpdate(object item, OzGForm_Style formStyle, OzEntityDescription itemDesc)
    {
            // Checked before the factory is created, so a null item never reaches OzFormFactory.
            if (item == null)
                return new OzGPC_Label("No data object was provided, for the Veldafen form");
            OzFormFactory factory = new OzFormFactory("");
            factory.TabControlStyle = OzGPC_TabControl.TabControlStyle.Topline;
            this.form = factory.Create(item, formStyle, itemDesc);
            this.form.ActionType = OzGPC_GForm.OzGFormActionType.Modify;            
        
            this.form.Visibility = OzVisibility.Visible;
           
            this.SubscribeForEvents(form);
            return form;
        }

        /// <summary>
        /// Backing field for Tags; stays null until Tags is first read.
        /// </summary>
        ConcurrentDictionary<string, object> _tags;
        public ConcurrentDictionary<string, object> Tags
        {
            // Creates the dictionary on first read and returns the same instance afterwards.
            get { return _tags ?? (_tags = new ConcurrentDictionary<string, object>()); }
        }
	}



    public class OzGForm_Style
    {
        /// <summary>
        /// A CSS width string; the constructor sets it to "400px".
        /// </summary>
        public string GroupBoxWidth;
        public string TabControlWidth;
        public OzFormStyle DisplayStyle;
        public OzFormViewMode ViewStyle;
        public OzButtonSet ButtonType;

        /// <summary>
        /// If this list is empty or null then all the form fields are required else only the specified field names are requred
        /// </summary>
        public List<string> RequiredProperties;

        /// <summary>
        /// Stays null until IgnoreProperty is first called; the constructor does not create it.
        /// </summary>
        public List<String> IgnoreProperties;
        public ConcurrentDictionary<string, string> RequiredPropertyStyle; 

        public bool IsDescriptionEnabled;
        public bool IsTabcontrolEnabled;

        /// <summary>
        /// Adds the name under a lock on the list itself; the same name added twice is stored
        /// twice.
        /// </summary>
        public void IgnoreProperty(string propertyName)
        {
            if (IgnoreProperties == null) IgnoreProperties = new List<string>();
            lock (IgnoreProperties)
            {
                IgnoreProperties.Add(propertyName);
            }
        }

        /// <summary>
        /// Defaults: 400px group boxes, empty tab width, full form, OK and Cancel buttons,
        /// descriptions and tabs on. RequiredProperties is null and IgnoreProperties is unset, so
        /// no property is ignored. ViewStyle keeps its enum default.
        /// </summary>
        public OzGForm_Style()
        {
            GroupBoxWidth = "400px";
            TabControlWidth = string.Empty;
            DisplayStyle = OzFormStyle.FullForm;
            RequiredProperties = null;
            RequiredPropertyStyle = new ConcurrentDictionary<string, string>();
            ButtonType = OzButtonSet.OkCancel;
            IsDescriptionEnabled = true;
            IsTabcontrolEnabled = true;
        }
    }

    /// <summary>
    /// Event arguments carrying the form the event concerns.
    /// </summary>
    public class OzGFormArgs : EventArgs
    {
        public OzGPC_GForm Form { get; private set; }
        public OzGFormArgs(OzGPC_GForm form)
        {
            this.Form = form;
        }
    }
}
