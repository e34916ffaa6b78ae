using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki {

	[OzA_NiceTypeName("Chat account")]
	[OzA_Icon("OzIcon_social_media/030-website-1.svg")]
	[OzA_Description("Connect to the chat network with a chat account")]
	[DataContract(Name = "OzC_ChatAccount", Namespace = "Ozeki")]
	public class OzC_ChatAccount : OzC
	{
		OzChatAccount _account;
		bool _started = false;

		/// <summary>
		/// Setting the account rebuilds the Friends tab, if that tab has been created.
		/// </summary>
		public OzChatAccount Account
		{
			get { return _account; }
			set
			{
				_account = value;
				updateFriendList();
			}
		}
		/// <summary>
		/// Returns false when the name or password is missing. A live account that still matches
		/// the config is kept. Otherwise the old account is logged out and removed before the new
		/// one is created.
		/// </summary>
		private bool configureAccount()
		{
			if (isLiveAccount() == true)
			{
				// user may change the config while the chat service is running.
				// In this case we have to stop the old account and create a new account.
				if (isLiveAccountMatches())
					return true;
				unsubscribeAccountEvents();
				Account.ClearPassword();
				Account.Logout();
				OzChatAccountManager.Instance.Remove(Account);
				// We continue with the configuration below
			}

			if (string.IsNullOrEmpty(NameAtDomain) == true || string.IsNullOrEmpty(Password) == true)
				return false;

			Account = OzChatAccountManager.Instance.FindOrCreateChatAccount(NameAtDomain, Password);
			// Reset so StartMessaging logs the new account in instead of treating it as already
			// started.
			_started = false;
			return true;
		}

		private bool isLiveAccountMatches()
		{
			if (Account == null)
				return false;
			if (Account.NameAtDomain != NameAtDomain)
				return false;
			if (Account.Password != Password)
				return false;
			return true;
		}

		private bool isLiveAccount()
		{
			if (Account != null)
				return true;
			return false;
		}

		public override string CreateName(Type t)
		{
			// The automatic name creator will work
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

		[DataMember]
		[OzA_Details_ControlTable("NameAtDomain", Label = "Login", Section = "Connection")]
		[OzA_Form("AccountName", GroupBox = "Account", TabPage = "General", Order = 35,
			Type = typeof(OzGPC_TextBox), Description = "Please provide the username and password to connect to the chat network. Username should be in user@domain format.",
			Popup = "To use the chat network, create your chat domain. More information is available at www.chatnetwork.example.",
			Label = "Username", LabelPosition = OzA.LabelPosition.Before)]
		public string NameAtDomain { get; set; }

		[DataMember]
		[OzA_Form("AccountPassword", GroupBox = "Account", TabPage = "General", Order = 35,
			Type = typeof(OzGPC_PasswordBox),
			Label = "Password", LabelPosition = OzA.LabelPosition.Before)]
		public string Password { get; set; }

		[DataMember]
		[OzA_Form("ToNameAtDomain", Label = "To connection",Below="(name@domain)", Type = typeof(OzGPC_TextBox), GroupBox = "To connection", TabPage = "Recipient", Order = -8, Description = "Please provide the default recipient address")]
		public string ToNameAtDomain { get; set; }

		[DataMember]
		[OzA_Form("ToUsernameAtDomainOverride", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'to connection' in message", 
			Popup = "If this checkbox is checked, the 'to connection' found in the message will be used instead of the value provided above. If there is no 'to connection' in the message the values provided above will be used.")]
		public virtual bool ToNameAtDomainOverride { get; set; }

		[DataMember]
		[OzA_Form("ToNameAtDomainOverrideByToAddress", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'to address' in message", 
			Popup = "If this checkbox is checked, the 'to address' found in the message will be used instead of the value provided above. If there is no 'to address' in the message the values provided above will be used.")]
		public virtual bool  ToNameAtDomainOverrideByToAddress { get; set; }

		[DataMember]
		[OzA_Form("ToNameAtDomainOverrideByToConnectionTag", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To connection", TabPage = "Recipient", After = "Use 'ToConnection' tag in the message",
			Popup = "If this checkbox is checked, and the message has a 'ToConnection' tag, it will be used instead of the value provided above.")]
		public virtual bool ToNameAtDomainOverrideByToConnectionTag { get; set; }

		[DataMember]
		[OzA_Form("ToAddress", Label = "To address", Type = typeof(OzGPC_TextBox), Order=-7, GroupBox = "To address", GroupBoxHidden = true, TabPage = "Recipient", Description = "Optionally provide a to address. In most cases this field should be left empty.", 
			Popup = "An address can be a phone number, a hardware ID, an e-mail address, or a web session. This value is often used in chat gateway setups.")]
		public string ToAddress { get; set; }

		[DataMember]
		[OzA_Form("ToAddressOverride", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To address", TabPage = "Recipient", After = "Use 'to address' in message", 
			Popup = "If this checkbox is checked, the to address in the message will be used instead of the value provided here.")]
		public virtual bool ToAddressOverride { get; set; }

		[DataMember]
		[OzA_Form("ToAddressOverrideByToAddressTag", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "To address", TabPage = "Recipient", After = "Use 'ToAddress' tag in the message", 
			Popup = "If this checkbox is checked, and the message has a 'ToAddress' tag, it will be used instead of the value provided here.")]
		public virtual bool ToAddressOverrideByToAddressTag { get; set; }

		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();
			Config.CanLogMessagingEvents = true;
		}
		protected override bool IsLogToFile()
		{
			return true;
		}
		public override OzConnectionMode ConnectionMode
		{
			get { return OzConnectionMode.Session; }
		}
		protected override void PerformConnect()
		{
			if (configureAccount() == false)
				return;
			StartMessaging();
		}
		protected override void PerformDisconnect()
		{
			StopMessaging();
		}
		protected override void StartImplementation()
		{
			OzFriendshipManagerOfClient.Instance.OnItemUpdated += Friendlist_Updated;
		}

		protected override void StopImplementation()
		{
			OzFriendshipManagerOfClient.Instance.OnItemUpdated -= Friendlist_Updated;
		}

		/// <summary>
		/// _started stops a second connect from subscribing the event handlers twice and logging in
		/// again.
		/// </summary>
		void StartMessaging()
		{
			// We only start chat if our account is set
			if (Account == null)
				return;
			// do nothing if already started
			if (_started)
				return;
			// Set before Login, so a repeated connect during login is ignored.
			_started = true;

			OzLogger.Log(LogSource, LogLevel.Info, "Logging into chat account " + Account.NameAtDomain);
			subscribeAccountEvents();

			Account.Login();
		}

		void StopMessaging()
		{
			if (Account == null)
				return;
			unsubscribeAccountEvents();
			Account.ClearPassword();
			Account.Logout();
			_started = false;
		}

		void subscribeAccountEvents()
		{
			if (Account == null)
				return;
			Account.LogSource = LogSource;
			Account.IsConversationHost = true;
			Account.OnLoginSuccessful += Account_OnLoginSuccessful;
			Account.OnLoginFailed += Account_OnLoginFailed;
			Account.OnMessageReceived += Account_OnChatMessageReceived;
		}

		void unsubscribeAccountEvents()
		{
			if (Account == null)
				return;
			Account.OnLoginSuccessful -= Account_OnLoginSuccessful;
			Account.OnLoginFailed -= Account_OnLoginFailed;
			Account.OnMessageReceived -= Account_OnChatMessageReceived;
		}

		/// <summary>
		/// The account is put into available state before the connection reports itself connected.
		/// </summary>
		void Account_OnLoginSuccessful(object sender, EventArgs e)
		{
			OzLogger.Log(LogSource, LogLevel.Info, "Login to chat network successful.");
			Account.GoAvailable();
			CallOnConnected();
		}

		void Account_OnLoginFailed(object sender, OzEventArgs<string> e)
		{
			OzLogger.Log(LogSource, LogLevel.Error, "Login to chat network failed. " + e.Item);
			CallOnDisconnected();
		}

		/// <summary>
		/// The message is forked with a new ID, so the task's own message is never changed. On
		/// failure only its delivery history gets the reason.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			// We should clone the original message and never update theoriginal message.
			OzMessage msg = task.Message.Fork();
			msg.CreateNewID();

			// Add tag to keep value that may be overridden by the report system.
			msg.Tags.AddTag("FromConnectionOriginal", task.Message.FromConnection);
			msg.Tags.AddTag("FromAddressOriginal", task.Message.FromAddress);
			msg.Tags.AddTag("ToConnectionOriginal", task.Message.ToConnection);
			msg.Tags.AddTag("ToAddressOriginal", task.Message.ToAddress);

			if (setTo(msg) == false)
			{
				string reason = "Invalid recipient address for chat message. You must provide the connection address in name@domain format";
				task.Message.AddToDeliveryHistory(reason);
				OzLogger.Log(LogSource, LogLevel.Warning, "Connection send message to the chat network " + task.ToString() + ". Reason: " + reason);
				return OzProcResult.FAIL;
			}
			// Done after setTo: the recipient checks compare against the account name, not the
			// message's From fields.
			setFromAddressesForChatNetwork(msg);

			// Success means only that the message was handed to the account, not that it was
			// delivered.
			Account.SendChatMessage(msg);
			return OzProcResult.Success;
		}

		void setFromAddressesForChatNetwork(OzMessage msg)
		{
			msg.FromConnection = Account.NameAtDomain;
			msg.FromAddress = "";
		}

		/// <summary>
		/// Connection first, because the address step can fall back to the resolved ToConnection.
		/// </summary>
		private bool setTo(OzMessage msg)
		{
			if (setToNameAtDpomainAddressForChatNetwork(msg) == false)
				return false;
			if (setToAddressForChatNetwork(msg) == false)
				return false;

			return true;
		}

		/// <summary>
		/// With no override flag, the configured ToNameAtDomain is required and must not be the
		/// account itself. Otherwise the first set flag wins, in this order:
		/// ToNameAtDomainOverride, ByToAddress, ByToConnectionTag. For example, with the first two
		/// set, the message's own ToConnection is used.
		/// </summary>
		private bool setToNameAtDpomainAddressForChatNetwork(OzMessage msg)
		{
			if (!ToNameAtDomainOverride && !ToNameAtDomainOverrideByToAddress && !ToNameAtDomainOverrideByToConnectionTag)
			{
				if (string.IsNullOrEmpty(ToNameAtDomain))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection Configuration. No To Connection specified in the Recipient tab of the config form..");
					return false;
				}
				if (ToNameAtDomain == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection Configuration. Cannot send a message to myself. Change the 'To connection' value in the in the 'Recipient' tab of the config form.");
					return false;
				}
				msg.ToConnection = ToNameAtDomain;
				return true;
			}
			// Keeps the message's ToConnection as it is and only rejects one equal to the account.
			if (ToNameAtDomainOverride)
			{
				if (msg.ToConnection == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "Invalid To Connection found in message. Cannot send a message to myself. Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				return true;
			}
			if (ToNameAtDomainOverrideByToAddress)
			{
				if (msg.ToAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use 'to address' in message, but an invalid 'to address' is found in the message. Cannot send a message to myself. Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				if (string.IsNullOrEmpty(msg.ToAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use 'to address' in message, but an empty 'to address' is found in the message.Specify a valid 'To Connection' value in the 'Recipient' tab of the config form.");
					return false;
				}
				// The message's to address becomes the chat recipient connection.
				msg.ToConnection = msg.ToAddress;
				return true;
			}
			if (ToNameAtDomainOverrideByToConnectionTag)
			{
				string toConnection = msg.Tags.GetTag("ToConnection");
				if (toConnection == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToConnection' tag in the message, but an invalid tag value is found in the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(toConnection))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToConnection' tag in the message, but no tag value is found in the message.");
					return false;
				}
				msg.ToConnection = toConnection;
				return true;
			}
			return false;
		}
		/// <summary>
		/// With no flags, the configured ToAddress is used. If it is empty, the address equals the
		/// resolved connection, e.g. ToConnection "user@domain" gives ToAddress "user@domain".
		/// ToAddressOverride takes priority over the tag flag.
		/// </summary>
		private bool setToAddressForChatNetwork(OzMessage msg)
		{
			if (!ToAddressOverride && !ToAddressOverrideByToAddressTag)
			{
				if (string.IsNullOrEmpty(ToAddress))
				{
					// Falls back to the ToConnection that setToNameAtDpomainAddressForChatNetwork
					// has just set.
					msg.ToAddress = msg.ToConnection;
					return true;
				}
				msg.ToAddress = ToAddress;
				return true;
			}
			if (ToAddressOverride)
			{
				if (msg.ToAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to override the 'To Address', but an invalid value is found in the to address field of the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(msg.ToAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to override the 'To Address', but an empty value is found in the message.");
					return false;
				}
				return true;
			}
			else
			{
				// Reached only when ToAddressOverrideByToAddressTag is the sole address flag set.
				string toAddress = msg.Tags.GetTag("ToAddress");
				if (toAddress == Account.NameAtDomain)
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToAddress' tag in the message, but an invalid value is found in the to address field of the message. Cannot send a message to myself.");
					return false;
				}
				if (string.IsNullOrEmpty(toAddress))
				{
					OzLogger.Log(LogSource, LogLevel.Warning, "You have configured to use the 'ToAddress' tag in the message, but an empty value is found in the message.");
					return false;
				}
				msg.ToAddress = toAddress;
				return true;
			}
		}

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			List<OzProvidedTabPage> result = base.GetTabs(r);

			result.Add(createTabsFriends());

			return result;
		}

		private OzGPC_Container _friendsContainer;
		private OzGPC _friendList;
		/// <summary>
		/// The container is kept, so later friend or account changes can replace its content.
		/// </summary>
		private OzProvidedTabPage createTabsFriends()
		{
			var title = "Friends";
			var c = _friendsContainer = new OzGPC_Container();
			updateFriendList();

			return new OzProvidedTabPage(title, c, null, OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
		}

		/// <summary>
		/// No-op until both the account and the Friends tab exist.
		/// </summary>
		private void updateFriendList()
		{
			if (Account == null)
				return;
			if (_friendsContainer == null)
				return;

			_friendList = createFriendList();
			_friendsContainer.Content = _friendList;
			_friendsContainer.Refresh();
		}

		private OzGPC createFriendList()
		{
			var list = new OzGPC_List();
			list.ItemDistance = "5px";
			list.CSS.Box.Padding = "10px";
			list.CSSUpdate();

			foreach (var friend in OzFriendshipManagerOfClient.Instance.GetFriendsOf(Account.ToFriend()))
			{
				list.Add(new OzGPC_FriendLabelWithLed(friend));
			}

			return list;
		}
		/// <summary>
		/// Subscribed in StartImplementation and removed in StopImplementation. Any friendship
		/// update rebuilds the whole list.
		/// </summary>
		private void Friendlist_Updated(object sender, OzEventArgs<OzFriendship> e)
		{
			updateFriendList();
		}

		protected override void CreatePowers()
		{
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerUninstall));
		}

		/// <summary>
		/// Messages sent by this account itself and system messages are dropped, so the account's
		/// own traffic is not fed back in.
		/// </summary>
		void Account_OnChatMessageReceived(object sender, OzEventArgs<OzMessage> e)
		{
			if (e.Item.FromConnection == Account.NameAtDomain)
				return;
			if (e.Item.IsSystemMessage())
				return;
			
			// transform message into a p2p message
			var msg = e.Item.Fork();
			msg.CreateNewID();
			// The chat sender becomes FromAddress and this connection becomes FromConnection. The
			// To fields are cleared, and the originals survive only in the tags below.
			msg.FromAddress = msg.FromConnection;
			msg.FromConnection = ID;
			msg.ToConnection = null;
			msg.ToAddress = null;

			// Add tag with original values: 
            msg.Tags.AddTag ("FromConnectionOriginal", e.Item.FromConnection);
			msg.Tags.AddTag ("FromAddressOriginal", e.Item.FromAddress);
			msg.Tags.AddTag ("FromStationOriginal", e.Item.FromStation);
			msg.Tags.AddTag ("ToConnectionOriginal", e.Item.ToConnection);
			msg.Tags.AddTag ("ToAddressOriginal", e.Item.ToAddress);
			msg.Tags.AddTag ("ToStationOriginal", e.Item.ToStation);

			// This is a new message to the system, so it should forwared down the stream
			Msg.Out(msg);
		}

		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			base.PerformInitLoadedOrCreated(createAction);
	
		}
	}
}
