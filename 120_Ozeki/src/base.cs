/*
 * Adds connection-level powers: an admin view of a connection's message sources, a password power
 * that keeps a hash and an RSA key pair in the host's power data, and a subscribers power. When a
 * connection gets its owner, OzPowerSubscribers builds an OzSubscriptionManager and hooks an
 * outgoing-message interceptor. Outgoing messages with no recipient then go to Out_ToSubscribers,
 * which sends one addressed copy to each stored subscription that its regex filters let through.
 * The manager also queues one-time requesters per command, so that a later response reaches the
 * oldest waiting requester. Keys in PowerHost.PowerData only reach storage when SavePowerData is
 * called.
 */
using Ozeki;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{

	#region OzPowerMessaging_SourcesDestinations

	/// <summary>
	/// Power that adds a "Links" section to a connection's control table, listing the connections
	/// that have registered as message sources.
	/// </summary>
	[OzA_NiceTypeName("Sources", ShortName = "Sources")]
	[OzA_Icon("OzIcon_postal_service/028-worldwide.svg")]
	[OzA_Description("Display the messages sources and destinations.")]
	[DataContract(Name = "OzPowerMessaging_SourcesDestinations", Namespace = "Ozeki")]
	public class OzPowerMessaging_SourcesDestinations : OzPowerOfC
	{
		/// <summary>
		/// Non-administrators get an empty list, so the section only appears for users whose
		/// session belongs to an administrator.
		/// </summary>
		public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
		{
			var items = new List<OzControlTableItem>();
			if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
			{
				items.Add(GetSourcesLabel());
				items.Add(GetDestinationsLabel());
			}
			return items;
		}

		private OzControlTableItem GetBusyLabel()
		{
			var item = new OzControlTableItem();
			item.Section = ("Links");
			item.Name = "Service";
			item.Label = new OzGPC_Label("Service:");
			item.Label.Class = "ControlTableItemLabel";
			var g = new OzGPC_BusyLabel(C);
			g.CSS.Text.FontSize = "12px";
			g.CSSUpdate();
			var tip = "If the connection is busy this label is set to true.";
			item.Content = new OzGPC_PopUpList(g, tip);
			return item;
		}

		private OzControlTableItem GetSourcesLabel()
		{
			var item = new OzControlTableItem();
			item.Section = ("Links");
			item.Name = "Source connections";
			item.Label = new OzGPC_Label("Sources:");
			item.Label.Class = "ControlTableItemLabel";
			var g = new OzGPC_SourcesLabel(C);
			g.CSS.Text.FontSize = "12px";
			g.CSSUpdate();
			var tip = "The following sources have messages for this connection.";
			item.Content = new OzGPC_PopUpList(g, tip);
			return item;
		}



		private OzControlTableItem GetDestinationsLabel()
		{
			var item = new OzControlTableItem();
			item.Section = ("Links");
			item.Name = "Destination connections";
			item.Label = new OzGPC_Label("Destinations:");
			item.Label.Class = "ControlTableItemLabel";
			var g = new OzGPC_DestinationsLabel(C);
			g.CSS.Text.FontSize = "12px";
			g.CSSUpdate();
			var tip = "The following sources have messages for this connection.";
			item.Content = new OzGPC_PopUpList(g, tip);
			return item;
		}

		/// <summary>
		/// The power is declared to depend on OzPowerMessaging.
		/// </summary>
		public override Type[] GetDependencies()
		{
			return new Type[] { typeof(Ozeki.OzPowerMessaging) };
		}
	}


	/// <summary>
	/// Vertical list holding one label with the registered source IDs. It is refreshed on both full
	/// page renders and ajax update passes.
	/// </summary>
	public class OzGPC_SourcesLabel : OzGPC_List
	{
		private OzC C;

		public OzGPC_SourcesLabel(OzC c)
		{
			this.Orientation = OzListItemType.Vertical;
			this.ItemDistance = "3px";
			this.CSS.Box.Margin = "0px";
			this.CSS.Box.Display = BoxDisplay.Block;
			this.CSSUpdate();
			C = c;
			valueLabel = new OzGPC_Label(0);
			valueLabel.AddClass("BlueConnectionStatusPreviewValueLabel");
			this.Add(valueLabel);
		}

		OzGPC_Label valueLabel;

		private void refreshLabel(OzHttpRequestParams request)
		{
			string value;
			lock (C.Msg.RegisteredSources)
			{
				var sources = C.Msg.RegisteredSources.ToArray();
				StringBuilder sb = new StringBuilder();
				foreach (var s in sources)
				{
					string ss = s.ID.Replace("@localhost", "");
					sb.AppendLine(ss + "<BR>");
				}
				value = sb.ToString();
				if (sources.Count() == 0)
					value = "Nobody is waiting";
			}

			// Returning early when the text is unchanged avoids a Refresh on every ajax poll.
			if (this.valueLabel.Text == value)
				return;

			valueLabel.Text = value;
			this.valueLabel.Refresh();
		}

		/// <summary>
		/// Updates the label before the base class renders, so the first page already shows current
		/// sources.
		/// </summary>
		public override void IndexB(OzHttpRequestParams request)
		{
			this.refreshLabel(request);
			base.IndexB(request);
		}

		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
		{
			this.refreshLabel(request);
			base.IndexAjax_UpdateIfNeeded(request);
		}
	}

	[OzA_NiceTypeName("Power of C")]
	[OzA_Icon("OzIcon_tech_support/022-laptop.svg")]
	[OzA_Description("This power is designed to be used with Connections")]
	[DataContract(Name = "OzPowerOfC", Namespace = "Ozeki")]
	public class OzPowerOfC : OzPower
	{
		/// <summary>
		/// Null when the owner is not an OzC. Derived powers such as OzPowerPassword and
		/// OzPowerSubscribers read C in OwnerSet and assume it is set.
		/// </summary>
		public OzC C
		{
			get
			{
				return this.Owner as OzC;
			}
		}

	}


	#endregion
}

namespace Ozeki
{

	#region OzPowerPassword

	[OzA_NiceTypeName("Password")]
	[OzA_Icon("OzIcon_manufacturing/018-laser.svg")]
	[DataContract(Name = "OzPowerPassword", Namespace = "Ozeki")]
	public class OzPowerPassword : OzPowerOfC
	{
		/// <summary>
		/// Last hash seen by logoutUserIfPasswordChanged. It stays empty until the first load or
		/// set, which only records a baseline.
		/// </summary>
		private string _previousPasswordHash;
		private string _passwordHash;
		/// <summary>
		/// The getter falls back to LoadPassword when the cached hash is empty. The setter writes
		/// the value into PowerData but does not call SavePowerData.
		/// </summary>
		public string PasswordHash
		{
			get
			{
				if (!string.IsNullOrEmpty(_passwordHash))
					return _passwordHash;

				return LoadPassword();
			}

			set
			{
				_passwordHash = value;
				PowerHost.PowerData.AddOrUpdate(StringPasswordHash, _passwordHash,
				(key, oldvalue) => { return _passwordHash; });
			}
		}

		public const string StringPasswordHash = "PasswordHash";
		/// <summary>
		/// A null password is replaced with a random string. A 32-character input is taken as a
		/// ready hash and stored unchanged; any other length is hashed. The RSA key is re-exported
		/// under the given text rather than the hash. SaveRSAPrivateKey is called with savenow
		/// false so that SavePasswordHash writes everything in one save.
		/// </summary>
		public void SetPassword(string password)
		{
			if (password == null)
				password = CyneTraStrings.RandomString();

			if (password.Length == 32)
			{
				this._passwordHash = password;
			}
			else
			{
				this._passwordHash = BuildPasswordHash(password);
			}
			SaveRSAPrivateKey(password, false);
			SavePasswordHash();
			// Log out the GUI user when the password has changed
			this.logoutUserIfPasswordChanged();
		}
		/// <summary>
		/// The first call only stores the baseline hash. Later calls log out the GUI user only when
		/// the hash has actually changed, and only if the host has an OzPowerGUIAccess power.
		/// </summary>
		private void logoutUserIfPasswordChanged()
		{
			if (string.IsNullOrEmpty(this._previousPasswordHash))
			{
				this._previousPasswordHash = this._passwordHash;
				return;
			}
			if (this._previousPasswordHash != this._passwordHash)
			{
				this._previousPasswordHash = this._passwordHash;
				// Logout
				if (PowerHost.HasPower<OzPowerGUIAccess>())
					PowerHost.GetPower<OzPowerGUIAccess>().LogOut();
			}
		}

		/// <summary>
		/// A connection with no name gets a random hash held in memory only, and PowerData is left
		/// untouched. A named connection loads its stored hash.
		/// </summary>
		protected override void OwnerSet()
		{
			if (string.IsNullOrEmpty(C.Name))
			{
				SetRandomPassword();
				return;
			}

			LoadPassword();
		}

		public string BuildPasswordHash(string password)
		{
			return CyneTraStrings.md5(password);
		}

		/// <summary>
		/// Compares against an already-hashed value, so callers must hash the same way as
		/// BuildPasswordHash.
		/// </summary>
		public bool IsPasswordHashMatch(string receivedPasswordHash)
		{
			return PasswordHash == receivedPasswordHash;
		}

		public bool IsPasswordMatch(string receivedPassword)
		{
			return this.PasswordHash == this.BuildPasswordHash(receivedPassword);
		}

		/// <summary>
		/// Returns false without changing anything when the old password does not hash to the
		/// stored hash. For OzUser owners, the plain new password is also kept and the user manager
		/// is told about the update.
		/// </summary>
		public bool ChangePassword(string oldPassword, string newPassword)
		{
			if (BuildPasswordHash(oldPassword) != PasswordHash)
				return false;

			SetPassword(newPassword);

			var user = C as OzUser;
			if (user != null)
			{
				// to be able to give the new password to other partners
				user.PasswordPlain = newPassword;
				OzUserManager.Instance.CallOnPasswordUpdated(user);
			}
			return true;
		}

		/// <summary>
		/// Writes the cached hash under "PasswordHash" and saves all power data, including any RSA
		/// PEMs added earlier.
		/// </summary>
		public void SavePasswordHash()
		{
			PowerHost.PowerData.AddOrUpdate(StringPasswordHash, _passwordHash,
			(key, oldvalue) => { return _passwordHash; });
			PowerHost.SavePowerData();
		}

		/// <summary>
		/// TryGetValue writes into _passwordHash, so this also reloads the cached hash and leaves
		/// it null when none is stored. The next PasswordHash read then goes through LoadPassword.
		/// </summary>
		public bool IsPasswordSet()
		{
			return PowerHost.PowerData.TryGetValue(StringPasswordHash, out _passwordHash);
		}

		/// <summary>
		/// With no stored hash, a random one is cached but not persisted, so no known password
		/// matches until one is set. A stored hash also sets the logout baseline if none exists
		/// yet.
		/// </summary>
		private string LoadPassword()
		{
			if (!PowerHost.PowerData.TryGetValue(StringPasswordHash, out _passwordHash))
			{
				_passwordHash = CyneTraStrings.md5(CyneTraStrings.RandomString());
				return _passwordHash;
			}
			if (string.IsNullOrEmpty(this._previousPasswordHash))
			{
				this._previousPasswordHash = this._passwordHash;
			}
			return _passwordHash;
		}

		private void SetRandomPassword()
		{
			_passwordHash = CyneTraStrings.md5(CyneTraStrings.RandomString());
		}

		/// <summary>
		/// Private RSA key. ( password is needed to open it. )
		/// </summary>
		public OzRSAKeys PrivateKey { get; set; }

		/// <summary>
		/// Public rsa key.
		/// </summary>
		public OzRSAKeys PublicKey;

		/// <summary>
		/// Save private rsa key on disk in PEM format.
		/// </summary>
		/// <param name="password"></param>
		public void SaveRSAPrivateKey(string password, bool savenow = true)
		{
			if (this.PrivateKey == null)
			{
				this.PrivateKey = new OzRSAKeys(true, 2048);
			}

			this._RSAPrivatePem = this.PrivateKey.ExportPrivateKeyAsPEM(password, OzRSAKeys.OzPrivateKeyProtectionAlgorithm.AES_128_CFB);
			this._RSAPublicPem = this.PrivateKey.ExportPublicKeyAsPEM();
			this.PublicKey = OzRSAKeys.CreateFromPEM(_RSAPublicPem, null);
			PowerHost.PowerData.AddOrUpdate(StringRSAPrivateKey, _RSAPrivatePem,
				(key, oldvalue) => { return _RSAPrivatePem; });
			PowerHost.PowerData.AddOrUpdate(StringRSAPublicKey, _RSAPublicPem,
			 (key, oldvalue) => { return _RSAPublicPem; });
			if (savenow)
				PowerHost.SavePowerData();
		}
		public const string StringRSAPrivateKey = "RSAPrivateKey";

		public const string StringRSAPublicKey = "RSAPublicKey";
		private string _RSAPrivatePem;
		private string _RSAPublicPem;
		/// <summary>
		/// Loads rsa private key from file in Pem format.
		/// </summary>
		/// <param name="password"></param>
		/// <param name="privateKey"></param>
		/// <param name="errorMesage"></param>
		/// <returns></returns>
		public bool LoadRSAPrivateKey(string password, out OzRSAKeys privateKey, out string errorMesage)
		{
			errorMesage = null;
			privateKey = this.PrivateKey;
			if (this.PrivateKey != null) return true;
			if (!PowerHost.PowerData.TryGetValue(StringRSAPrivateKey, out this._RSAPrivatePem))
			{
				this.PrivateKey = new OzRSAKeys(true, 2048);
				this._RSAPrivatePem = this.PrivateKey.ExportPrivateKeyAsPEM(password, OzRSAKeys.OzPrivateKeyProtectionAlgorithm.AES_128_CFB);
				this._RSAPublicPem = this.PrivateKey.ExportPublicKeyAsPEM();
				this.PublicKey = OzRSAKeys.CreateFromPEM(this._RSAPublicPem, null);
				PowerHost.PowerData.AddOrUpdate(StringRSAPrivateKey, _RSAPrivatePem,
				   (key, oldvalue) => { return _RSAPrivatePem; });
				PowerHost.PowerData.AddOrUpdate(StringRSAPublicKey, _RSAPublicPem,
				 (key, oldvalue) => { return _RSAPublicPem; });
				PowerHost.SavePowerData();
				privateKey = this.PrivateKey;
				return true;
			}
			privateKey = OzRSAKeys.CreateFromPEM(this._RSAPrivatePem, password);
			if (string.IsNullOrEmpty(privateKey.PublicKey))
			{
				errorMesage = "Could not load private key. Invalid password.";
				this.PrivateKey = null;
				return false;
			}
			this.PrivateKey = privateKey;
			return true;
		}

		/// <summary>
		/// Load rsa public key from information available in power data.
		/// Actually: RSAPrivatekey, RSAPublicKey
		/// </summary>
		/// <param name="rsaPublicKey"></param>
		public bool LoadRSAPublicKey(out OzRSAKeys rsaPublicKey)
		{
			if (this.PublicKey != null)
			{
				rsaPublicKey = this.PublicKey;
				return true;
			}
			string publicPem;
			if (!PowerHost.PowerData.TryGetValue(StringRSAPublicKey, out publicPem))
			{
				this.PublicKey = null;
				rsaPublicKey = null;
				return false;
			}
			this.PublicKey = OzRSAKeys.CreateFromPEM(publicPem, null);
			rsaPublicKey = this.PublicKey;
			return true;
		}

		/// <summary>
		/// Try to get private rsa key including error message if needed.
		/// </summary>
		/// <param name="password"></param>
		/// <param name="privateKey"></param>
		/// <param name="errorMesage"></param>
		/// <returns></returns>
		public bool TryGetRsaPrivateKey(string password, out OzRSAKeys privateKey, out string errorMesage)
		{
			string privatePem;
			if (!PowerHost.PowerData.TryGetValue(StringRSAPrivateKey, out privatePem))
			{
				privateKey = null;
				errorMesage = "User private key is unavailable.";
				return false;
			}

			privateKey = OzRSAKeys.CreateFromPEM(privatePem, password);
			if (string.IsNullOrEmpty(privateKey.PublicKey))
			{
				errorMesage = "Invalid password.";
				return false;
			}
			errorMesage = null;
			return true;
		}
	}

	#endregion
}

namespace Ozeki
{

	#region OzPowerSubscribers

	[OzA_Icon("OzIcon_tech_support/008-chat-3.svg")]
	[OzA_NiceTypeName("Subscribers")]
	[OzA_Description("This power allows the connection to accept subscription requests. Once installed incoming messages will be forwarded to subscribers.")]
	[DataContract(Name = "OzPowerSubscribers", Namespace = "Ozeki")]
	public class OzPowerSubscribers : OzPowerOfC
	{
		/// <summary>
		/// Created in OwnerSet and set to null on dispose. Code that reaches it after disposal sees
		/// null.
		/// </summary>
		public OzSubscriptionManager SubscriptionManager;

		/// <summary>
		/// The manager must exist before the interceptor is registered, because messageInterceptor
		/// calls it on every outgoing message.
		/// </summary>
		protected override void OwnerSet()
		{
			SubscriptionManager = new OzSubscriptionManager(C);
			registerInterceptor();
		}

		/// <summary>
		/// Disposes the manager before the base disposal.
		/// </summary>
		protected override void SafeDispose()
		{
			disposeSubscriptionManager();
			base.SafeDispose();
		}

		private void disposeSubscriptionManager()
		{
			if (SubscriptionManager == null)
				return;
			SubscriptionManager.Dispose();
			SubscriptionManager = null;
		}

		private void registerInterceptor()
		{
			C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("PowerSubscribers/Out", messageInterceptor));
		}

		/// <summary>
		/// Only messages with neither ToConnection nor ToAddress are treated as broadcasts and
		/// copied to subscribers. It returns false in every case.
		/// </summary>
		private bool messageInterceptor(OzMessageDeliveryTask msg)
		{
			if (!string.IsNullOrEmpty(msg.Message.ToConnection))
				return false;
			if (!string.IsNullOrEmpty(msg.Message.ToAddress))
				return false;

			SubscriptionManager.Out_ToSubscribers(msg.Message);
			return false;
		}

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			var tabs = new List<OzProvidedTabPage>();
			createTab(r, tabs);
			return tabs;
		}

		/// <summary>
		/// Builds the "Subscriptions" tab from the manager's admin control, so the GUI edits the
		/// same persisted subscription list that the messaging code uses.
		/// </summary>
		public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs)
		{
			var control = SubscriptionManager.Admin();
			var tabPage = new OzProvidedTabPage("Subscriptions", control, "TwoUsers_top_menu.svg",
				OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
			tabs.Add(tabPage);
		}

	}
	#endregion


	#region OzSubscriptionManager


	/// <summary>
	/// Keeps persistent subscriptions keyed by OzSubscription.ID, and in-memory per-command queues
	/// of one-time requesters.
	/// </summary>
	public class OzSubscriptionManager : OzItemManager<OzSubscription>
	{
		OzC C;

		public OzSubscriptionManager(OzC owner)
		{
			this.C = owner;
			initSubscribers();
			initOneTimeSubscribers();
		}

		object _subscriberAccess;
		private void initSubscribers()
		{
			// Subscriptions are persisted under a path that includes the connection ID, so each
			// connection has its own subscriber list.
			this.MakePersistent("Communication", "ConnectionDetails", C.ID, "Subscribers", "Sub_");
			_subscriberAccess = new object();
		}

		// One timer subscribers

		const int requestTimeoutInMillisec = 60000;

		/// <summary>
		/// Maps a command text to a queue of OzAddressPair requesters, wrapped in OzExpireObject
		/// with a 60000 ms timeout.
		/// </summary>
		ConcurrentDictionary<string, OzExpireObject<Queue>> OneTimeSubScribers;

		private void initOneTimeSubscribers()
		{
			OneTimeSubScribers = new ConcurrentDictionary<string, OzExpireObject<Queue>>();
		}

		/// <summary>
		/// Queues the sender's connection and address for command. The pair gets the local station
		/// from the two-argument OzAddressPair constructor.
		/// </summary>
		public void ProcessOneTimeSubscribeInput(OzMessageDeliveryTask messageDeliveryTask, string command)
		{
			string address = messageDeliveryTask.Message.FromAddress;
			string connectionID = messageDeliveryTask.RoutingResult.FromConnectionID;

			var sq = this.getSubscriberQueue(command);
			sq.Enqueue(new OzAddressPair(connectionID, address));
		}

		/// <summary>
		/// When the expire wrapper reports the queue as outdated, a warning is logged if that old
		/// queue still held requesters that never got a response.
		/// </summary>
		private Queue getSubscriberQueue(string command)
		{
			bool outdated; Queue outdatedItem;
			Queue subscriberQueue = getSubscriberExpiredQueue(command).getObjectOrDefaultIfExpired(out outdated, out outdatedItem);
			if (outdated)
				if (outdatedItem != null && outdatedItem.Count > 0)
					OzLogger.Log(this.M.LogSource, LogLevel.Warning,
					"No response received for previous request of command '" + command + "'. Removed request from queue."
					);
			return subscriberQueue;
		}

		/// <summary>
		/// TryGetValue, then TryAdd, then TryGetValue again. If another thread adds a queue for the
		/// same command between the first two calls, both callers end up using the stored one
		/// instead of a private copy.
		/// </summary>
		private OzExpireObject<Queue> getSubscriberExpiredQueue(string command)
		{

			OzExpireObject<Queue> oneTimeSubscribersQueue;
			if (OneTimeSubScribers.TryGetValue(command, out oneTimeSubscribersQueue)) return oneTimeSubscribersQueue;

			oneTimeSubscribersQueue = new OzExpireObject<Queue>(requestTimeoutInMillisec, new Queue());
			if (OneTimeSubScribers.TryAdd(command, oneTimeSubscribersQueue)) return oneTimeSubscribersQueue;

			// get up to date item
			OneTimeSubScribers.TryGetValue(command, out oneTimeSubscribersQueue);
			return oneTimeSubscribersQueue;
		}

		/// <summary>
		/// Queues are first-in first-out, so the oldest waiting requester for a command gets the
		/// next response. Null means nobody is waiting.
		/// </summary>
		OzAddressPair popRecipientFromQ(string command)
		{
			var sq = getSubscriberQueue(command);
			if (sq.Count > 0)
				return sq.Dequeue() as OzAddressPair;

			return null;
		}

		/// <summary>
		/// Returns false when no requester is queued. Otherwise the response is sent from this
		/// connection to the dequeued connection and address.
		/// </summary>
		public bool ReturnResponseToOneTimeRequest(string command, string message)
		{
			var messageAddress = popRecipientFromQ(command);
			if (messageAddress == null) return false;
			C.Msg.Out(C.ID, messageAddress.Connection, messageAddress.Address, message);
			return true;
		}

		/// <summary>
		/// Addresses a forked message rather than the one passed in, then sends it to the dequeued
		/// requester.
		/// </summary>
		public bool ReturnResponseToOneTimeRequest(string command, OzMessage message)
		{
			var messageAddress = popRecipientFromQ(command);
			if (messageAddress == null) return false;
			var m = message.M.Fork() as OzMessage;
			m.ToConnection = messageAddress.Connection;
			m.ToAddress = messageAddress.Address;
			C.Msg.Out(m);

			return true;
		}


		/// <summary>
		/// Matches the whole message text exactly and case-sensitively. Subscriptions made this way
		/// are always permanent. It returns false for any other text so the caller can go on
		/// handling the message.
		/// </summary>
		public bool ProcessSubscribeInput(OzMessageDeliveryTask task)
		{
			switch (task.Message.Text)
			{
				case "subscribe":
					Subscribe(task.Message, true); return true;

				case "unsubscribe":
					Unsubscribe(task.Message, true); return true;

				case "subscribers":
					SubscriberList(task.Message); return true;

			}
			return false;
		}

		/// <summary>
		/// A duplicate ID keeps the existing item, so its filters and date stay. The item is only
		/// changed by upgrading it from temporary to permanent. For example, a temporary "c1@s (a)"
		/// subscribed again permanently becomes permanent and is saved, while a permanent one
		/// subscribed temporarily stays as it is.
		/// </summary>
		public void Subscribe(string station, string connection, string address, bool permanent)
		{
			var newSubscriber = new OzSubscription(station, connection, address, permanent);
			lock (_subscriberAccess)
			{
				if (!this.ContainsKey(newSubscriber.ID))
					Add(newSubscriber);
				var subscriber = this[newSubscriber.ID];
				if (permanent && subscriber != null && subscriber.Permanent != permanent)
				{
					subscriber.Permanent = true;
					UpdateItem(subscriber);
				}
			}
		}

		/// <summary>
		/// A missing FromStation means the local station. A confirmation goes back to the sender
		/// only for permanent subscriptions.
		/// </summary>
		public void Subscribe(OzMessage Message, bool permanent)
		{
			var station = Message.FromStation;
			if (string.IsNullOrEmpty(station))
				station = OzFeatureMyComputer.StationID;

			this.Subscribe(station, Message.FromConnection, Message.FromAddress, permanent);

			if (!permanent) return;
			var message = new OzMessage();
			message.FromConnection = C.ID;
			message.FromAddress = C.ID;
			message.FromStation = OzFeatureMyComputer.StationID;
			message.ToConnection = Message.FromConnection;
			message.ToAddress = Message.FromAddress;
			message.ToStation = Message.FromStation;
			var text = "successfully subscribed for events";
			message.Text = text;
			message.Tags.AddTag("HtmlBody", text);
			C.Msg.Out(message);
		}


		/// <summary>
		/// A temporary unsubscribe removes only temporary subscriptions; a permanent one removes
		/// either kind. For example, unsubscribe(permanent: false) on a permanent subscription
		/// leaves it in place. An unknown ID is ignored.
		/// </summary>
		public void Unsubscribe(string station, string connection, string address, bool permanent)
		{
			var newSubscriber = new OzSubscription(station, connection, address, permanent);
			lock (this._subscriberAccess)
			{

				if (!this.ContainsKey(newSubscriber.ID))
					return;
				var subscriber = this[newSubscriber.ID];
				if (!permanent && !subscriber.Permanent)
					this.Remove(subscriber, false);
				if (permanent)
					this.Remove(subscriber, false);
			}
		}
		/// <summary>
		/// The confirmation, sent only for permanent requests, goes to the original FromStation,
		/// which may be empty, even though lookup used the local station in that case.
		/// </summary>
		public void Unsubscribe(OzMessage Message, bool permanent)
		{
			var station = Message.FromStation;
			if (string.IsNullOrEmpty(station))
				station = OzFeatureMyComputer.StationID;
			var connection = Message.FromConnection;
			var address = Message.FromAddress;

			this.Unsubscribe(station, connection, address, permanent);
			if (!permanent) return;

			var message = new OzMessage();
			message.FromConnection = C.ID;
			message.FromAddress = C.ID;
			message.FromStation = OzFeatureMyComputer.StationID;
			message.ToConnection = Message.FromConnection;
			message.ToAddress = Message.FromAddress;
			message.ToStation = Message.FromStation;
			var text = "successfully unsubscribed from events";
			message.Text = text;
			message.Tags.AddTag("HtmlBody", text);
			C.Msg.Out(message);
		}


		/// <summary>
		/// The HTML listing goes in the "HtmlBody" tag, and the text body is the same listing with
		/// tags stripped. Subscription IDs are tag-stripped as well.
		/// </summary>
		public void SubscriberList(OzMessage Message)
		{
			var station = Message.FromStation;
			if (string.IsNullOrEmpty(station))
				station = OzFeatureMyComputer.StationID;
			var connection = Message.FromConnection;
			var address = Message.FromAddress;
			var response = new StringBuilder();
			// Count is read outside the lock; the listing itself is built while holding
			// _subscriberAccess.
			if (Count == 0)
			{
				response.Append("No subscribers.<BR>\r\n");
			}
			else
				lock (this._subscriberAccess)
				{
					response.Append("Subscribers:<BR>\r\n");
					foreach (OzSubscription sub in this.Select().Query())
						response.Append(CyneTraStrings.HTMLRemoveTags(sub.ID) + "<BR>\r\n");
				}

			var message = new OzMessage();
			message.FromConnection = C.ID;
			message.FromAddress = C.ID;
			message.FromStation = OzFeatureMyComputer.StationID;
			message.ToConnection = connection;
			message.ToAddress = address;
			message.ToStation = station;
			message.Text = CyneTraStrings.HTMLRemoveTags(response.ToString());
			message.Tags.AddTag("HtmlBody", response.ToString());
			C.Msg.Out(message);
		}



		/// <summary>
		/// Wraps plain text in a message sent from this connection on the local station.
		/// </summary>
		public void Out_ToSubscribers(string msg)
		{
			var message = new OzMessage();
			message.FromAddress = C.ID;
			message.FromConnection = C.ID;
			message.FromStation = OzFeatureMyComputer.StationID;
			message.Text = msg;

			Out_ToSubscribers(message);
		}

		/// <summary>
		/// Holds _subscriberAccess for the whole loop, so Subscribe and Unsubscribe wait until
		/// every copy has been handed to C.Msg.Out.
		/// </summary>
		public void Out_ToSubscribers(OzMessage msg)
		{
			lock (this._subscriberAccess)
			{
				foreach (OzSubscription sub in this.Select().Query())
				{
					sendToSubscriber(sub, msg);
				}
			}
		}

		/// <summary>
		/// A true result from filterPassed means skip this subscriber. Each copy is a fork with a
		/// fresh ID, addressed to the subscriber and tagged with the subscription description. A
		/// missing source or target station is set to the local one.
		/// </summary>
		private void sendToSubscriber(OzSubscription s, OzMessage msg)
		{
			if (filterPassed(s, msg))
				return;
			var m = msg.M.Fork() as OzMessage;
			if (string.IsNullOrEmpty(m.FromStation))
				m.FromStation = OzFeatureMyComputer.StationID;
			m.CreateNewID();
			m.ToAddress = s.Address;
			m.ToConnection = s.Connection;
			m.ToStation = s.Station;
			m.Tags.AddTag("Subscription", "Subscription at: " + C.ID + "; " + s.ToString());
			if (string.IsNullOrEmpty(m.ToStation))
				m.ToStation = OzFeatureMyComputer.StationID;
			this.C.Msg.Out(m);
		}

		/// <summary>
		/// Checks the text and then each tag key, not tag values. The message is skipped if any one
		/// of them is blocked. An include match on the text does not stop a tag key that matches
		/// the exclude filter from blocking the message.
		/// </summary>
		private bool filterPassed(OzSubscription s, OzMessage msg)
		{
			if (filterPassed(s, msg.Text))
				return true;

			foreach(var t in msg.Tags.GetTagsCopy().Keys)
			{
				if (filterPassed(s, t))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true only to block. An include match passes at once, even when the exclude
		/// filter also matches. An exclude match blocks. A string that matches neither is not
		/// blocked. For example, a temporary subscription with ExcludeFilter "BULK" blocks the text
		/// "BULK report".
		/// </summary>
		private bool filterPassed( OzSubscription s, string msg)
		{
			if (!string.IsNullOrEmpty(s.IncludeFilter))
				if (Regex.Match(msg, s.IncludeFilter).Success)
					return false;
			if (!string.IsNullOrEmpty(s.ExcludeFilter))
				if (Regex.Match(msg, s.ExcludeFilter).Success)
					return true;
			return false;
		}

	}


	[OzA_NiceTypeName("Address", Plural = "Addresses")]
	[DataContract(Name = "OzAddressPair", Namespace = "Ozeki")]
	public class OzAddressPair : OzManagedItem
	{


		[DataMember]
		[OzA_List("Station")]
		[OzA_Form("Station")]
		public virtual string Station { get; set; }

		[DataMember]
		[OzA_List("Connection")]
		[OzA_Form("Connection")]
		public virtual string Connection { get; set; }

		[DataMember]
		[OzA_List("Address")]
		[OzA_Form("Address")]
		public virtual string Address { get; set; }

		/// <summary>
		/// The ID is used as the key for subscriptions. For Connection "c1", Station "s" and
		/// Address "a" it is "c1@s (a)".
		/// </summary>
		protected override string GetID()
		{
			return Connection + "@" + Station + " (" + Address + ")";
		}

		public OzAddressPair(string toStation, string toConnection, string toAddress)
		{
			this.Station = toStation;
			this.Connection = toConnection;
			this.Address = toAddress;
		}

		/// <summary>
		/// Uses the local station ID. One-time requester queues are built this way.
		/// </summary>
		public OzAddressPair(string toConnection, string toAddress)
		{
			this.Station = OzFeatureMyComputer.StationID;
			this.Connection = toConnection;
			this.Address = toAddress;
		}

		public OzAddressPair()
		{
		}
	}

	[OzA_Icon("Pen_TypeIcon.svg")]
	[OzA_NiceTypeName("Subscription", Plural = "Subscriptions")]
	[DataContract(Name = "OzSubscription", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "Subscribe to a connection to receive messages about important actions, like sensor value changes or detection events.")]
	public class OzSubscription : OzAddressPair
	{

		/// <summary>
		/// The overrides only add form layout attributes; storage stays in the base properties.
		/// </summary>
		[OzA_Form("Connection", TabPage = "General", GroupBox = "Subscriber",
		Description = "Please provide subscriber information.")]
		public override string Connection
		{
			get
			{
				return base.Connection;
			}
			set
			{
				base.Connection = value;
			}
		}


		[OzA_Form("Address", TabPage = "General", GroupBox = "Subscriber")]
		public override string Address
		{
			get
			{
				return base.Address;
			}
			set
			{
				base.Address = value;
			}
		}


		[OzA_Form("Station", TabPage = "General", GroupBox = "Subscriber")]
		public override string Station
		{
			get
			{
				return base.Station;
			}
			set
			{
				base.Station = value;
			}
		}

		[DataMember]
		[OzA_List("Date")]
		public DateTime SubscriptionDate { get; set; }

		[DataMember]
		[OzA_List("Permanent")]
		[OzA_Form("Permanent", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced",
			 GroupBox = "Subscription type",
			 Description = "Permanent subscriptions are preserved even if the chat dialog window is closed")]
		public bool Permanent { get; set; }


		[DataMember]
		[OzA_List("Include")]
		[OzA_Form("MessageFilterInclude", Label = "Include", After = "(RegExp)", Type = typeof(OzGPC_TextBox),
			 TabPage = "Advanced", GroupBox = "Message filters",
			 Description = "Enter a regular expression to filter for a specific message content")]
		public string IncludeFilter { get; set; }

		[DataMember]
		[OzA_List("Exclude")]
		[OzA_Form("MessageFilterExclude", Label = "Exclude", After = "(RegExp)", Type = typeof(OzGPC_TextBox),
			 TabPage = "Advanced", GroupBox = "Message filters")]
		public string ExcludeFilter { get; set; }

		/// <summary>
		/// Same ID format as OzAddressPair, so a subscription and an address pair with equal fields
		/// share a key.
		/// </summary>
		protected override string GetID()
		{
			return Connection + "@" + Station + " (" + Address + ")";
		}

		/// <summary>
		/// The base constructor sets the local station, and this constructor then replaces it with
		/// the given one. Temporary subscriptions get ExcludeFilter "BULK", so their copies skip
		/// messages whose text or tag keys match it.
		/// </summary>
		public OzSubscription(string station, string connection, string address, bool permanent) :
			base(connection, address)
		{
			this.Station = station;
			this.Permanent = permanent;
			this.SubscriptionDate = OzDateTime.Now;
			if (!Permanent)
				this.ExcludeFilter = "BULK";
		}

		public OzSubscription(string connection, string address, bool permanent) :
			base(connection, address)
		{
			this.Station = OzFeatureMyComputer.StationID;
			this.Permanent = permanent;
			this.SubscriptionDate = OzDateTime.Now;
			if (!Permanent)
				this.ExcludeFilter = "BULK";
		}

		/// <summary>
		/// Leaves Permanent false without setting the "BULK" exclude filter that the other
		/// constructors give temporary subscriptions.
		/// </summary>
		public OzSubscription()
		{
			this.SubscriptionDate = OzDateTime.Now;
		}

		/// <summary>
		/// Produces the description that sendToSubscriber puts in each copy's "Subscription" tag.
		/// Empty Address or Station parts are left out.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("Connection: " + Connection);
			if (!string.IsNullOrEmpty(Address))
				sb.Append("; Address: " + Address);
			if (!string.IsNullOrEmpty(Station))
				sb.Append("; Station: " + Station);
			if (Permanent)
				sb.Append("; Type: Permanent subscription");
			else
				sb.Append("; Type: Temporary subscription");
			return sb.ToString();
		}
	}

	#endregion
}
