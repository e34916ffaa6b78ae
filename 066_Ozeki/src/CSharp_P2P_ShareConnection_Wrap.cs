/*
 * Keeps a connection's sharing settings and its outgoing subscriptions. OzPowerShare holds an
 * OzConf_Sharing that is read from PowerHost.PowerData when the owner is set. It writes the config
 * back and raises OnShared or OnUnShared whenever Share, UnShare or the admin form's save changes
 * it. Cancelling the form re-reads the stored values. OzPowerSubscribeTo builds an
 * OzSubscribeToManager when its owner is set, and the manager adds an OzPowerShare to the host if
 * none is there. Adding a subscription item sends a "subscribe" message through the connection,
 * and deleting one sends "unsubscribe".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ozeki
{
	/***********************/
	#region OzConf_Sharing
	/// <summary>
	/// "Share this connection, so others can communicate with it using messages."
	/// </summary>
	[OzA_NiceTypeName("Share"),OzA_Form("SharingConfig",TabPage="General"),OzA_Icon("ShareConnection_TypeIcon.svg")]
	[OzA_Description("Share this connection, so others can communicate with it using messages.")]
	[DataContract(Name="OzConf_Sharing",Namespace="Ozeki")]
	public class OzConf_Sharing :OzManagedItemWithName
		{
		#region members Shared
		/// <summary>Share this connection on the network so others can access it.</summary>
		[DataMember()]
		[OzA_Form("ShareConnectionFlag",Type=typeof(OzGPC_CheckBox),Description="Share this connection on the network so others can access it.",Label="",LabelPosition=OzA.LabelPosition.After,After="Share this connection",TabPage="General",GroupBox="Sharing")]
		public bool Shared { get; set; }
		#endregion members Shared
		#region members SharePassword
		/// <summary>The following password is required to add this connection to your friend list.</summary>
		[DataMember()]
		[OzA_Form("ShareConnectionPassword",Type=typeof(OzGPC_PasswordBoxSimple),Description="The following password is required to add this connection to your friend list.",Label="Share password",TabPage="General",Popup="This password protects your shared connection on the network",GroupBox="Sharing")]
		public string SharePassword { get; set; }
		#endregion members SharePassword
		
		#region Construct destruct
		/// <summary>
		/// New configs start unshared with a generated password; loadConfig overwrites both with
		/// stored values when keys are present, and the form edits these same fields.
		/// </summary>
		public OzConf_Sharing ()
			{
            Shared=false;
            SharePassword=CyneTraStrings.RandomPassword();
			}
        #endregion Construct destruct 
		}
	#endregion OzConf_Sharing
	
	/***********************/
	#region OzPowerShare
	/// <summary>
	/// Share this connection on the chat network to allow others to communicate with it.
	/// </summary>
	[OzA_NiceTypeName("Share"),OzA_Icon("OzIcon_social_media/007-networking-2.svg")]
	[OzA_Description("Share this connection on the chat network to allow others to communicate with it.")]
	[DataContract(Name="OzPowerShare",Namespace="Ozeki")]
	public class OzPowerShare :OzPowerOfC
		{
        #region Public events OnShared OnUnShared
        /// <summary>
        ///  when The OnShared  event is raised
        /// </summary>
		public event EventHandler<EventArgs> OnShared;
        /// <summary>
        ///  Raises  The OnShared  event
        /// </summary>
		public void CallOnShared()
			{
			// Raised by Share, and by a form save that leaves Shared true, always after the values
			// have been written to PowerData.
			OnShared.Raise(this,EventArgs.Empty);
			}
        /// <summary>
        ///  when The OnUnShared  event is raised
        /// </summary>
		public event EventHandler<EventArgs> OnUnShared;
        /// <summary>
        ///  Raises  The OnUnShared  event
        /// </summary>
		public void CallOnUnShared()
			{
			OnUnShared.Raise(this,EventArgs.Empty);
			}
		#endregion "Public events OnShared OnUnShared"

		#region Methods
        /// <summary>
        /// _config is only created in loadConfig, which runs from OwnerSet, so this and
        /// SharePassword depend on the owner having been set first.
        /// </summary>
        public bool IsShared()
            {
            return _config.Shared;
			}

        public string SharePassword()
            {
            return _config.SharePassword;
            }

        /// <summary>
        /// The flag and password are persisted before OnShared fires, so handlers that read
        /// PowerData or this object see the new values.
        /// </summary>
        public void Share(string password)
			{
			_config.Shared = true;
            _config.SharePassword = password;
			saveConfig();
			CallOnShared();
			}

        /// <summary>
        /// Only the flag changes; the stored password stays as it was, so the form still shows it
        /// after unsharing.
        /// </summary>
        public void UnShare()
			{
			_config.Shared = false;
            saveConfig();
			CallOnUnShared();
			}
		#endregion

		#region members Config
		/// <summary>
		/// Config 
		/// </summary>
		private OzConf_Sharing _config;
		#endregion members Config
		#region constructor destructor
		#region members const configNameShared
		/// <summary>
		/// String constant for data base key member Shared
		/// </summary>
		private const string configNameShared = "Shared";
		#endregion members const configNameShared
		#region members const configNameSharePassword
        /// <summary>
        /// String constant for data base key password
        /// </summary>
        private const string configNameSharePassword = "SharePassword";
		#endregion members const configNameSharePassword
		#endregion constructor destructor

		#region form
        #region private OzGPC_GForm createForm()
		/// <summary>
		/// Form_OnModify saves _config without reading its event arguments, so the form built here
		/// is relied on to write its edits straight into this same object; that is why cancel has
		/// to reload from storage.
		/// </summary>
		private OzGPC_GForm createForm()
			{
            OzGForm_Style style = new OzGForm_Style();
            style.ButtonType = OzButtonSet.OkCancel;
            style.IsDescriptionEnabled = true;
            style.IsTabcontrolEnabled = true;

            OzGPC_GForm form =
                OzGFormAdmin.Admin(
                                _config,
                                "Share settings updated.",
                                "",
                                ""); 
            form.CSS.Box.Margin = "10px";
            form.CSSUpdate();
            form.FormStyle = style;
            form.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            // Each call wires this power's handlers to a new form, and GetTabs calls it through
            // createGroupTab on every administrator request.
            subscribeFormEvents(form);

			return form;
			}
		#endregion private OzGPC_GForm createForm()

        #region private void subscribeFormEvents(OzGPC_GForm form)
        /// <summary>
        /// OnAdd, OnModify and OnCancel all lead to saving or reloading _config.
        /// </summary>
        private void subscribeFormEvents(OzGPC_GForm form)
			{
			form.OnAdd += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnAdd);
			form.OnModify += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnModify);
			form.OnCancel += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnCancel);
			}
        #endregion private void subscribeFormEvents(OzGPC_GForm form)

        #region private void unsubscribeFormEvents(OzGPC_GForm form)
        private void unsubscribeFormEvents(OzGPC_GForm form)
			{
			form.OnAdd -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnAdd);
			form.OnModify -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnModify);
			form.OnCancel -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnCancel);
			}
        #endregion private void unsubscribeFormEvents(OzGPC_GForm form)

		#region private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
        /// <summary>
        /// Adding is handled exactly like modifying: save, then raise the event that matches the
        /// flag.
        /// </summary>
        private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
			{
			Form_OnModify(sender,e);
			}
		#endregion private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)

		#region private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        /// <summary>
        /// Exactly one event fires per save, chosen by the saved flag, even when the flag did not
        /// change; for example, re-saving a shared connection with a new password raises OnShared
        /// again.
        /// </summary>
        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
			{
			saveConfig();
            if (_config.Shared)
                {
                CallOnShared();
                }
            else
                {
                CallOnUnShared();
                }
			}
		#endregion private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)

		#region private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        /// <summary>
        /// Edits are thrown away by re-reading PowerData; if no password key was ever saved,
        /// loadConfig generates yet another random one here.
        /// </summary>
        private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
			{
			loadConfig();
			}
		#endregion private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        #endregion form

        #region private void loadConfig()
        /// <summary>
        /// The existing _config object is reused when present, so a form bound to it sees the
        /// reloaded values.
        /// </summary>
        private void loadConfig()
            {
            if (_config == null)
                {
                _config = new OzConf_Sharing();
				}

            string strShareConnection;
            // A missing "Shared" key falls back to "False", which StringToBoolOnOff turns into an
            // unshared connection.
            if (!PowerHost.PowerData.TryGetValue(configNameShared, out strShareConnection))
				{
				strShareConnection = "False";
				}
            _config.Shared = CyneTraStrings.StringToBoolOnOff(strShareConnection);

            string strSharePassword;
            // A generated password is kept only in memory until saveConfig runs, so every load
            // before the first save can produce a different one.
            if (!PowerHost.PowerData.TryGetValue(configNameSharePassword, out strSharePassword))
                {
                // there is no password saved yet , we generate it now
                strSharePassword = CyneTraStrings.RandomPassword();
                }

            _config.SharePassword = strSharePassword;
            }
        #endregion private void loadConfig()
        #region private void saveConfig()
        /// <summary>
        /// Writes both keys every time; the flag goes through BoolToStringOnOff, the counterpart of
        /// the StringToBoolOnOff parse in loadConfig.
        /// </summary>
        private void saveConfig()
			{
			// save this
			string strValue = CyneTraStrings.BoolToStringOnOff(_config.Shared);
			// The update delegate ignores the old value, so the call inserts the key or overwrites
			// it with the new string.
			PowerHost.PowerData.AddOrUpdate(configNameShared, strValue, (key, oldvalue) => { return strValue; });

            // The delegate reads _config.SharePassword when it runs, giving the same
            // overwrite-or-insert result for the password key.
            PowerHost.PowerData.AddOrUpdate(configNameSharePassword, _config.SharePassword, (key, oldvalue) => { return _config.SharePassword; });
			}
        #endregion private void saveConfig()

		#region virtual void OwnerSet()
		/// <summary>
		/// Runs base.OwnerSet first, then loads the settings; this is the first point at which
		/// _config exists.
		/// </summary>
		protected override void OwnerSet()
			{
			base.OwnerSet();
            loadConfig();
			}
		#endregion virtual void OwnerSet()

		#region virtual void SafeDispose()
        protected override void SafeDispose()
			{
            base.SafeDispose();
			}
		#endregion virtual void SafeDispose()

        #region tabs
        #region Virtual core methods
        #region GetTabs
        /// <summary>
        /// Only users whose session user ID is an administrator get the Sharing tab; everyone else
        /// gets an empty list.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
            {
            List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();

            if(OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
                {
                OzProvidedTabPage tab = createGroupTab();
                tabs.Add(tab);
                }


            return tabs;
            }
        #endregion GetTabs
        #endregion Virtual core methods

        #region private OzProvidedTabPage createGroupTab()
        /// <summary>
        /// The tab content is the share settings form, so each call builds a new form with its own
        /// event subscriptions.
        /// </summary>
        private OzProvidedTabPage createGroupTab()
            {
            OzGPC admin = createGPC_GroupMembershipEditor();
            return new OzProvidedTabPage("Sharing", admin);
            }
        #endregion private OzProvidedTabPage createGroupTab()
        #region private OzGPC createGPC_GroupMembershipEditor()
        private OzGPC createGPC_GroupMembershipEditor()
            {
            OzGPC_GForm gpcItem = createForm();

            return gpcItem;
            }
        #endregion private OzGPC createGPC_GroupMembershipEditor()
        #endregion tabs
		}
	#endregion OzPowerShare
	
	/***********************/
	#region OzPowerSubscribeTo
	/// <summary>
	/// Let others subscribe to messages coming from this connection.
	/// </summary>
	[OzA_NiceTypeName("Subscribe to")]
	[OzA_Description("Let others subscribe to messages coming from this connection.")]
	[DataContract(Name="OzPowerSubscribeTo",Namespace="Ozeki")]
	public class OzPowerSubscribeTo :OzPowerOfC
		{
		/// <summary>
		/// Null until OwnerSet runs and again after SafeDispose.
		/// </summary>
		public OzSubscribeToManager SubscribeToManager;

		/// <summary>
		/// Creating the manager also creates an OzPowerShare on the connection's host if there was
		/// none, because the manager's constructor does so.
		/// </summary>
		protected override void OwnerSet()
			{
			SubscribeToManager=new OzSubscribeToManager(C);
			}

		protected override void SafeDispose()
			{
			disposeSubscriptionManager();

			base.SafeDispose();
			}

		/// <summary>
		/// The null check and the reset to null let this run more than once without disposing the
		/// manager twice.
		/// </summary>
		private void disposeSubscriptionManager()
			{
			if(SubscribeToManager==null)
				{
				return;
				}
			SubscribeToManager.Dispose();
			SubscribeToManager=null;
			}

		#region tabs
		#region Virtual core methods
		#region GetTabs
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
			{
			List<OzProvidedTabPage> tabs=new List<OzProvidedTabPage>();

			createTab(r,tabs);

			return tabs;
			}
		#endregion GetTabs
		#endregion Virtual core methods

		/// <summary>
		/// Unlike the sharing tab, this tab is added for every requester, and it uses
		/// SubscribeToManager, which is only set once OwnerSet has run.
		/// </summary>
		public void createTab(OzHttpRequestParams r,List<OzProvidedTabPage> tabs)
			{
			OzGPC admin=SubscribeToManager.Admin();
			OzProvidedTabPage tab=new OzProvidedTabPage("Subscribe to",admin);
			tabs.Add(tab);
			}
		#endregion tabs
		}
	#endregion OzPowerSubscribeTo
	
	/***********************/
	#region OzSubscribeToManager
	public class OzSubscribeToManager :OzItemManager<OzSubscribeTo>
		{
		#region members C
		/// <summary>
		/// The owning connection: its ID is the sender of subscribe messages, and its Msg.Out sends
		/// them.
		/// </summary>
		private OzC C;
		#endregion members C
		#region members _subscriberAccess
		private object _subscriberAccess;
		#endregion members _subscriberAccess

		#region protected virtual void CallOnItemAdded(OzSubscribeTo to)
		/// <summary>
		/// The subscribe message is sent before the base class raises the item-added event.
		/// </summary>
		protected override void CallOnItemAdded(OzSubscribeTo to)
			{
			subscribe(to);
			base.CallOnItemAdded(to);
			}
		#endregion protected virtual void CallOnItemAdded(OzSubscribeTo to)

		#region private void subscribe(OzSubscribeTo to)
		/// <summary>
		/// Builds a message from this connection, with an empty sender address, to the item's
		/// connection and address; the text "subscribe" is the request itself. SubscribeToAddress
		/// may be empty, since the form marks it optional.
		/// </summary>
		private void subscribe(OzSubscribeTo to)
			{
			// subscribe to the connection
			OzMessage subscribeMessage=new OzMessage();
			subscribeMessage.FromConnection=C.ID;
			subscribeMessage.FromAddress="";
			// SubscribeToConnection carries a not-empty validator on the form, so items entered
			// through it always name a target connection.
			subscribeMessage.ToConnection=to.SubscribeToConnection;
			subscribeMessage.ToAddress=to.SubscribeToAddress;
			subscribeMessage.Text="subscribe";

			C.Msg.Out(subscribeMessage);
			}
		#endregion private void subscribe(OzSubscribeTo to)

		#region Protected virtual void CallOnItemDeleted(OzSubscribeTo item, bool raiseEvent = true)
		/// <summary>
		/// The unsubscribe message goes out before the base class removes the item and optionally
		/// raises the deleted event.
		/// </summary>
		protected override void CallOnItemDeleted(OzSubscribeTo item, bool raiseEvent=true)
			{
			unsubscribe(item);
			base.CallOnItemDeleted(item,raiseEvent);
			}
		#endregion Protected virtual void CallOnItemDeleted(OzSubscribeTo item, bool raiseEvent = true)

		#region private void unsubscribe(OzSubscribeTo to)
		/// <summary>
		/// Mirrors subscribe: same sender and target fields, with the text "unsubscribe".
		/// </summary>
		private void unsubscribe(OzSubscribeTo to)
			{
			// unsubscribe from the connection
			OzMessage unSubscribeMessage=new OzMessage();
			unSubscribeMessage.FromConnection=C.ID;
			unSubscribeMessage.FromAddress="";
			unSubscribeMessage.ToConnection=to.SubscribeToConnection;
			unSubscribeMessage.ToAddress=to.SubscribeToAddress;
			unSubscribeMessage.Text="unsubscribe";

			C.Msg.Out(unSubscribeMessage);
			}
		#endregion private void unsubscribe(OzSubscribeTo to)

		#region constructor destructor
		/// <summary>
		/// _subscriberAccess and C are set before MakePersistent, which receives C.ID among its
		/// path parts, so each connection has its own subscription list.
		/// </summary>
		public OzSubscribeToManager(OzC owner)
			{
			_subscriberAccess=new object();
			C=owner;
			MakePersistent("Communication","ConnectionDetails",C.ID,"Subscribeto","SubTo_");

			// Subscribing needs the share power on the same host, so one is created when HasPower
			// reports none.
			if(C.PowerHost.HasPower<OzPowerShare>()==false)
				{
				C.PowerHost.CreatePower<OzPowerShare>();
				}
			}
		#endregion constructor destructor
		}
	#endregion OzSubscribeToManager
	
	/***********************/
	#region OzSubscribeTo
	/// <summary>
	/// Subscribe to any connection shared at an Ozeki 10 client. Do it by providing the connection ID and the connection address.
	/// </summary>
	[OzA_NiceTypeName("Subscription",Plural="Subscriptions")]
	[DataContract(Name="OzSubscription",Namespace="Ozeki"),OzA_Icon("Pen_TypeIcon.svg")]
	[OzA_FormHeader(DescriptionLabel="Subscribe to any connection shared at an Ozeki 10 client. Do it by providing the connection ID and the connection address.")]
	public class OzSubscribeTo :OzManagedItem
		{
		#region members SubscribeToConnection
		/// <summary>Enter the connection ID you wish to subscribe to.</summary>
		[DataMember()]
		[OzA_NiceTypeName("Subscribe to"),OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
		[OzA_Form("SubscribeToConnection",TabPage="General",GroupBox="Subscribe",Label="Connection",Description="Enter the connection ID you wish to subscribe to.",Below="e.g.: mygps@mydomain.com")]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_List("Subscribe to connection")]
		public string SubscribeToConnection { get; set; }
		#endregion members SubscribeToConnection
		#region members SubscribeToAddress
		/// <summary>Enter the address you wish to subscribe to.</summary>
		[DataMember()]
		[OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
		[OzA_Form("SubscribeToAddress",TabPage="General",GroupBox="Subscribe",Description="Enter the address you wish to subscribe to.",After="optional",Popup="Leave empty if unsure",Below="e.g.: johnsmith@mydomain.com")]
		[OzA_List("Subscribe to address")]
		public string SubscribeToAddress { get; set; }
		#endregion members SubscribeToAddress
		}
	#endregion OzSubscribeTo
}
