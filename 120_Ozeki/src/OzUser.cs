/*
 * Defines a user connection that can log in, keeping its password hash and RSA keys in a password
 * power taken from its PowerHost and created on first use. The form password setter stores the
 * plain text, passes it to the power and raises a password-updated notice through the user manager
 * when the md5 of the new text differs from the hash last shown on the form. Setting a plain-text
 * password also loads the RSA private key, and the public-key getter retries through that path.
 * Construction fixes the domain to localhost, splits a user@domain string and builds the ID from
 * the parts, and creating the powers enrols the user in the System users group. A validator class
 * checks that a typed user id belongs to the item being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{


	[OzA_NiceTypeName("User")]
	[OzA_Description("A user who can login to your system locally or remotely with a username and password.")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("User_TypeIcon.svg")]
	[OzA_SQLTable("Users")]
	[OzA_FormHeader(DescriptionLabel = "Please specify the user details. The user name and password fields are mandatory. Providing a full name will help you identify this user.", DisplayStyle = OzFormStyle.FullForm, ButtonType = OzButtonSet.OkCancel)]
	[DataContract(Namespace = "Ozeki", Name = "OzUser")]
	[KnownType(typeof(OzUserGroup))]
	[Serializable]
	public class OzUser : OzC, IOzChat, IOzConfigProvider, IOzSMSApplication, IOzMonitored, IOzLogSource
	{
		/// <summary>
		/// Cached password power, filled lazily by PowerPassword so later reads skip the PowerHost
		/// lookup.
		/// </summary>
		private OzPowerPassword _powerPassword;


		/// <summary>
		/// Hash recorded each time the form reads PasswordOnForm; the setter compares the md5 of
		/// the new value against it to decide whether to raise the password-updated notice.
		/// </summary>
		public string PasswordHashDisplayedOnGUI = null;
		[OzA_Details_ControlTable("ID", Section = "Connection", Order = -4)]
		public string MyID
		{
			get { return ID; }
		}

		[OzA_ComboOption]
		[OzA_Form("Username",
			Type = typeof(OzGPC_TextBox),
			Label = "E-mail (user id)",
			TabPage = "General",
			GroupBox = "Login and security",
			Order = 2,
			Description = "Please enter the e-mail address of the user and pick a strong password.",
			Popup = "Please provide an e-mail address. For example: myuser@localhost.")]
		[OzA_Merge (Type = OzA_Merge.MergeType.Include)]
		public override string NameAtDomain { get => base.NameAtDomain; set => base.NameAtDomain=value; }

		protected override void SetNameValue(string value)
		{
			base.SetNameValue(value);
		}

		[DataMember]
		public override string Domain
		{
			get => base.Domain;
			set
			{
				base.Domain = value;
				// Recomputes the initial connection state on every domain change, including the
				// assignment made in the parameterless constructor.
				UpdateInitialConnectionState();
			}
		}

		public OzPowerPassword PowerPassword
		{
			get
			{
				if (_powerPassword != null)
					return _powerPassword;
				// Creates the power when it is missing so that GetPower has one to return.
				if (!PowerHost.HasPower<OzPowerPassword>())
					PowerHost.CreatePower<OzPowerPassword>();
				_powerPassword = PowerHost.GetPower<OzPowerPassword>();
				return _powerPassword;
			}
		}

		[OzA_Form("Password",
			Type = typeof(OzGPC_PasswordEditor),
			GroupBox = "Login and security",
			LabelPosition = OzA.LabelPosition.Before_middle_left,
			TabPage = "General",
			Label = "Password",
			Order = 3
		)]
		public virtual string PasswordOnForm
		{
			get
			{
				PasswordHashDisplayedOnGUI = PowerPassword.PasswordHash;
				return PowerPassword.PasswordHash;
			}
			set
			{
				// PasswordPlain is assigned before SetPassword, so its setter first tries to load
				// the RSA private key with the new text.
				PasswordPlain = value;
				PowerPassword.SetPassword(value);
				// Example: if the form showed hash H and the md5 of the new text equals H, no
				// notice is raised; any other text calls CallOnPasswordUpdated.
				if (CyneTraStrings.md5(value) != PasswordHashDisplayedOnGUI)
					OzUserManager.Instance.CallOnPasswordUpdated(this);
			}
		}

		[DataMember]
		public string Password
		{
			get
			{
				return PowerPassword.PasswordHash;
			}
			set
			{
				// A stored hash is accepted only while no password is set, so this setter never
				// overwrites an existing password, and the power data is saved straight after.
				if (PowerPassword.IsPasswordSet())
					return;
				PowerPassword.PasswordHash = value;
				PowerHost.SavePowerData();
			}
		}

		private string _passwordPlain;

		public virtual string PasswordPlain
		{
			get
			{
				return _passwordPlain;
			}
			set
			{
				// Assigning the same value returns early, so the key is not reloaded; null or
				// empty text is stored, but no key load is attempted.
				if (_passwordPlain == value)
					return;
				_passwordPlain = value;
				if (string.IsNullOrEmpty(value))
					return;
				OzRSAKeys rsaPrivateKey;
				string decryptedData;
				// The out values are unused here; the call is made so that the power loads the
				// keys, which RSAPublicKey relies on.
				PowerPassword.LoadRSAPrivateKey(value, out rsaPrivateKey, out decryptedData);
			}
		}

		public OzRSAKeys RSAPublicKey
		{
			get
			{ 
				OzRSAKeys returnKey;
				if (PowerPassword.LoadRSAPublicKey(out returnKey))
					return returnKey;
				
				if (string.IsNullOrEmpty(PasswordPlain))
				{
					// This is not an error. Users that do not login will not have RSA keys.
					return null;
				}

				// We may just not have had them loaded yet. Try again.
				OzRSAKeys rk;
				string data;

				// Loading the private key with the plain password is expected to make the public
				// key available, so the second LoadRSAPublicKey can succeed; its result is
				// returned whether or not it did.
				PowerPassword.LoadRSAPrivateKey(PasswordPlain, out rk, out data);
				PowerPassword.LoadRSAPublicKey(out OzRSAKeys key);
				return key;
			}
		}

		public OzRSAKeys RSAPrivateKey
		{
			get 
			{
				// Depends on PasswordPlain and returns null when the key cannot be loaded, for
				// example for a user whose plain password was never set.
				if (PowerPassword.LoadRSAPrivateKey(PasswordPlain, out OzRSAKeys key, out string data))
					return key;
				return null;
			}
		}

		[DataMember]
		[OzA_Merge(Type = OzA_Merge.MergeType.Both)]
		[OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
		[OzA_Form("Tel",
			Type=typeof(OzGPC_PhoneNumberEditor),
			Label = "Mobile",
			GroupBox = "Contact",
			TabPage = "General",
			Order = 26,
			Description = "Please enter the mobile phone number. Start with a plus sign and country code.",
			Popup = "Please don't include any spaces or separator characters. Use international format if possible (start with a plus sign). e.g.: +447700900123")]
		public virtual string PhoneNumber { get; set; }

		[OzA_Validator]
		[OzA_Merge(Type = OzA_Merge.MergeType.Include)]
		public virtual string EmailAddress
		{
			get
			{
				// Alias for NameAtDomain, so the e-mail address and the user id are always the
				// same value.
				return NameAtDomain;
			}
			set
			{
				NameAtDomain = value;
			}
		}

		[DataMember]
		[OzA_NiceTypeName("Name")]
		[OzA_Form("FullName",
			Label = "Full name",
			Order = 20,
			Type = typeof(OzGPC_TextBox),
			InitParameters = new object[] {
				"",
				"John Smith"
			},
			TabPage = "General",
			GroupBox="Personal",
			Description = "Please enter the full name")]
		[OzA_Merge(Type = OzA_Merge.MergeType.Exclude)]
		public string FullName { get; set; }

		public override OzThreadingModel ThreadModel()
		{
			return OzThreadingModel.Independent;
		}

		public override OzPersistanceType IsPersistent()
		{
			return OzPersistanceType.Files;
		}

		protected override bool IsLogToFile()
		{
			return true;
		}

		protected override bool IsResetLogWhenCreated()
		{
			return false;
		}

		public override OzDeliveryReportMethod IsDeliveryReportRequested()
		{
			return OzDeliveryReportMethod.ReportWithReferencedMessage;
		}

		public virtual bool IsLoginRequired()
		{
			return true;
		}

		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();

			Config.CanLogMessageDetails = true;
			Config.CanLogMessagingEvents = true;
			Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupAfter;
			// The TimeSpan arguments are days, hours, minutes and seconds, so cleanup keeps data
			// for one day.
			Config.Cleanup.ValidityTime = new TimeSpan(1, 0, 0, 0);
		}

		protected override OzConnectionState InitConnectionState()
		{
			return base.InitConnectionState();
		}

		public override OzConnectionMode ConnectionMode
		{
			get
			{
				return OzConnectionMode.Active;
			}
		}

		public event EventHandler<EventArgs> OnLoggedIn;
		protected void CallOnLoggedIn()
		{
			// The third argument is the error callback, logLoggedInError, which logs a
			// subscriber's exception message as a warning.
			OnLoggedIn.Raise(this, EventArgs.Empty, logLoggedInError);
		}
		private void logLoggedInError(Exception exception)
		{
			OzLogger.Log(M.LogSource, LogLevel.Warning, "Error while processing logged in event for user. " + exception.Message);
		}

		public event EventHandler<EventArgs> OnLoggedOut;
		protected void CallOnLoggedOut()
		{
			OnLoggedOut.Raise(this, EventArgs.Empty, logLoggedOutError);
		}
		private void logLoggedOutError(Exception exception)
		{
			OzLogger.Log(M.LogSource, LogLevel.Warning, "Error while processing logged out event for user. " + exception.Message);
		}

		public event EventHandler<OzEventArgs<OzConnectionState>> OnAvailabilityChanged;
		public void CallOnAvailabilityChanged(OzConnectionState value)
		{
			OnAvailabilityChanged.Raise(this, new OzEventArgs<OzConnectionState>(value), exception => OzLogger.Log(M.LogSource, LogLevel.Warning, "Error while processing availability changed event for user. " + exception.Message));
		}

		protected override void CreatePowers()
		{
			base.CreatePowers();
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerGUIAccess));
			CreatePower(typeof(OzPowerGroupMember));
			CreatePower(typeof(OzPowerGroupMemberEditor));
			CreatePower(typeof(OzPowerPassword));
			CreatePower(typeof(OzPowerPowerSelector));
			CreatePower(typeof(OzPowerDesktopAccess));
			// Must run after the group-member power is created above, because
			// addToSystemUsersGroup does nothing without that power.
			addToSystemUsersGroup();
			Msg.DisableTaskDeliverableChecking = true;
		}

		private void addToSystemUsersGroup()
		{
			if (!PowerHost.HasPower<OzPowerGroupMember>())
				return;
			// Passes the group name where a group ID is expected; this works because
			// OzUserGroup.GroupName sets both Name and ID.
			PowerHost.GetPower<OzPowerGroupMember>().Add("System users");
		}

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {

            List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();
			// The configure tab is added only when the requesting session's user is an
			// administrator; the power tabs are added for everyone.
			if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
				tabs.Add(OzGPC_EntityDetails.createTab_Configure(this));
            List<OzProvidedTabPage> powers = PowerHost.GetPowerTabs(r);
            tabs.AddRange(powers);

            return tabs;
        }

		public OzUser()
		{
			// Assigned through the Domain setter, so the connection state is also updated.
			Domain = "localhost";
		}

		public OzUser(string username_at_domain) : this(username_at_domain, "")
		{
		}

		public OzUser(string username_at_domain, string password)
			: this()
		{
			// Example: "bob" becomes "bob@localhost" before splitting, while "bob@site" is split
			// as given.
			if (!username_at_domain.Contains("@"))
				username_at_domain += "@localhost";

			CyneTraStrings.GetUsernameAndDomain(username_at_domain, out string userName, out string domainName);
			Name = userName;
			Domain = domainName;
			// A null or empty password goes to the Password setter, which stores it as the hash
			// only if no password is set; a non-empty one goes to SetPassword.
			if (string.IsNullOrEmpty(password))
				Password = password;
			else
				PowerPassword.SetPassword(password);
			// ID is rebuilt from the parsed parts; for example, Name "bob" and Domain "localhost"
			// give "bob@localhost".
			ID = Name + "@" + Domain;
		}

		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			// Every loaded or created user is set to connect on startup before the subclass hook
			// PerformInitLoadedOrCreated3 runs.
			Config.ConnectOnStartup = true;
			PerformInitLoadedOrCreated3(createAction);
		}

		protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
		{

		}

		protected override void SafeDispose()
		{
			base.SafeDispose();
		}
	}
	/// <summary>
	/// Validates a user id field: empty input fails, and otherwise it looks up the connection with
	/// that ID and passes when that connection is the item being edited.
	/// </summary>
	public class OzValidator_ConnectionDuplication : OzValidator
	{
		public override string LongDescription
		{
			get
			{
				return "This username/e-mail address is already in use.";
			}
		}

		protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
		{
			string value = param.ToString();
			if (string.IsNullOrEmpty(value))
			{
				errorMessage = "The value cannot be empty";
				return false;
			}
			// Object is the item being edited; anything that is not a named managed item is
			// rejected.
			OzManagedItemWithName item = Object as OzManagedItemWithName;
			if (item != null)
			{
				OzC connection = OzConnectionManager.Instance.Select().Where(x => x.ID == value).First();
				if (connection == null)
				{
					errorMessage = "The connection was not found";
					return true;
				}
				errorMessage = "";
				// Example: editing "a@localhost" and entering "a@localhost" passes, while entering
				// "b@localhost", which another connection owns, fails.
				return connection.ID == item.ID;
			}
			else
			{
				errorMessage = "This is not a recognized item";
				return false;
			}

		}
	}

}
