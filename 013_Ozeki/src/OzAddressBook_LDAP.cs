/*
 * Defines an address book whose contacts are pulled from an LDAP server, along with the attribute
 * mapping that says which LDAP attributes fill each contact field. The form attributes on the
 * properties describe the settings UI. Import is the single entry point: it runs when the item is
 * updated or refreshed, checks that a server is set and then hands the whole object to the current
 * OzAddressBook_LDAP_Provider. The provider reads the connection settings and calls
 * Mapping.ParseMapping to learn which directory attributes to read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	///  LDAP support for address book
	/// </summary>
	[OzA_NiceTypeName("LDAP address book", ShortName = "LDAP")]
	[OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "OzAddressBook_LDAPMini.svg")]
	[DataContract(Name = "OzAddressBook_LDAP", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel = "You can use LDAP protocol for collecting contacts from an LDAP server. Here you can add server connection settings and search options.")]
	[OzA_Description("Import your address book by connecting to an LDAP server. This server can contain contact details.")]
	public class OzAddressBook_LDAP : OzAddressBook, IOzUpdateNotification
	{
		[OzA_NiceTypeName("Name")]
		[OzA_Order(Direction = OzOrderDirection.Descending)]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Address book name", GroupBox = "Identification", TabPage = "General", Order = 548, Description = "Please provide a unique name for this address book")]
		[OzA_List("Address book name")]
		[OzA_ComboOption]
		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		public override string Name
		{ get { return base.Name; } set { base.Name = value; } }

		private string _ldapserver;

		/// <summary>
		/// The setter raises the change notification with the form field name "LDAP server", not
		/// with the property name.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_IpPlusPort))]
		[OzA_Form("LDAP server", Label = "LDAP server", GroupBox = "Connection settings", TabPage = "General", Order = 550, InitParameters = new object[] { "LDAP Server", "localhost:389", "localhost:389" })]
		public string LDAPserver
		{ get { return _ldapserver; } set { _ldapserver = value; CallOnPropertyChanged("LDAP server"); } }

		/// <summary>
		/// A helping GPC to display useful information
		/// </summary>
		[OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help")]
		public OzGPC Help { get { return GetHelpGPC(); } }

		/// <summary>
		/// An empty value is passed as the user name when the directory entry is built, which the
		/// popup text describes as an anonymous search.
		/// </summary>
		[DataMember]
		[OzA_Form("User DN or username", Label = "Username or DN", GroupBox = "Connection settings", TabPage = "General", Order = 550, InitParameters = new object[] { "Username or DN", "", "User" }, Popup = "The search query will be initiated using this user. If not specified, the search will be anonymous.")]
		public string User { get; set; }

		[DataMember]
		[OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", GroupBox = "Connection settings", TabPage = "General", Order = 550, CSSStyle = "width: 100%")]
		public string Password { get; set; }

		/// <summary>
		/// When true, the import binds with AuthenticationTypes.Secure; when false, it binds with
		/// AuthenticationTypes.None.
		/// </summary>
		[DataMember]
		[OzA_Form("Windows Secure Authentication", Label = "Security", Type = typeof(OzGPC_CheckBox), GroupBox = "Connection settings", TabPage = "General", Order = 550, Popup = "When using Active Directory services, this type of authentication is required.", After = "Windows Secure Authentication")]
		public bool WindowsSecureAuthentication { get; set; }

		[DataMember]
		[OzA_Form("Search DN", Label = "Search DN", Type = typeof(OzGPC_TextArea), CSSStyle = "width: 100%", GroupBox = "Search options", TabPage = "General", Order = 550, InitParameters = new object[] { "Search DN", "", "OU=MyOrg,DC=domain,DC=com", 2, 1, 340, false }, Description = "These settings specify the search behaviour of this provider", Popup = "The LDAP addressbook provider will issue the search requests in this DN.")]
		public string SearchDN { get; set; }

		/// <summary>
		/// This is passed unchanged as the DirectorySearcher filter during import.
		/// </summary>
		[DataMember]
		[OzA_Form("Filter", Label = "Filter", Type = typeof(OzGPC_TextArea), CSSStyle = "width: 100%; height: 60px;", GroupBox = "Search options", TabPage = "General", Order = 550)]
		public string Filter { get; set; }

		[DataMember]
		[OzA_Form("Mapping")]
		public OzAddressBook_LDAP_Mapping Mapping { get; set; }

		/// <summary>
		/// The lock object is created on first access instead of in the constructor. DataContract
		/// deserialization does not run constructors, so a field set only there would be null after
		/// loading.
		/// </summary>
		private object _sync;
		private object sync
		{
			get
			{
				if (_sync == null)
					_sync = new object();
				return _sync;
			}
		}

		public OzAddressBook_LDAP()
		{
			// These defaults apply only to newly constructed objects. A new book points at
			// "localhost:389" and uses secure binding.
			LDAPserver = "localhost:389";
			User = String.Empty;
			Password = String.Empty;
			SearchDN = String.Empty;
			WindowsSecureAuthentication = true;
			Filter = String.Empty;
			Mapping = new OzAddressBook_LDAP_Mapping();
		}

		/// <summary>
		/// Always true, so this address book can be refreshed; Refreshing is the override that does
		/// the work.
		/// </summary>
		public override bool IsRefreshable
        {
            get
            {
				return true;
            }
        }

		/// <summary>
		/// Only the Updated event triggers a new import. Every event type is still passed on to the
		/// base handler, and its result is returned.
		/// </summary>
		protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
			if(type == OzUpdateEventType.Updated)
				Import();
			return base.HandleOnUpdated(type);
        }

		protected override void Refreshing()
		{
			Import();
		}

		/// <summary>
		/// Success is reported as soon as a server name is present. The provider's import runs
		/// afterwards, and in the .NET provider it runs on a background task, so search failures
		/// only reach the log and do not reach this refresh status.
		/// </summary>
		public void Import()
		{
			if (string.IsNullOrEmpty(LDAPserver))
			{
				CallOnRefreshFailed($"Refresh failed.");
            }else
			{
				CallOnRefreshSuccess("Refresh succeed");
				// If no provider has called TakeOver, Instance is null and nothing is imported.
				if (OzAddressBook_LDAP_Provider.Instance != null)
				{
					OzAddressBook_LDAP_Provider.Instance.ImportAddressbook(this);
				}
			}


		}


		/// <summary>
		/// Shows the server setting in the details table under the "Connection" label.
		/// </summary>
		[OzA_Details_ControlTable("Connection", Name = "LDAP server", Section = "Source")]
		public string Connection
		{
			get
			{
				return LDAPserver;
			}
		}

		/// <summary>
		/// Builds the Help tab content: a bold title, an online help label, and two numbered steps,
		/// each followed by its screenshot. The Add calls at the end set the display order.
		/// </summary>
		public override OzGPC GetHelpGPC()
		{
			OzGPC_List ret = new OzGPC_List();

			OzGPC_Label label1 = new OzGPC_Label("Import an address book using LDAP protocol");
			label1.CSS.Text.FontWeight = OzFontWeight.Bold;
			// CSSUpdate is called after each batch of CSS property changes so the control picks
			// them up.
			label1.CSSUpdate();
			OzGPC_Label label2 = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://help.example/index.php?owpn=1512' target=_blank >Online help</a>");
			OzGPC_Label label3 = new OzGPC_Label("STEP 1: Set LDAP server connection");
			OzGPC_Image image1 = new OzGPC_Image(OzLDAP_Tutorial_Pictures.LDAP_general_tab);
			OzGPC_Label label4 = new OzGPC_Label("STEP 2: Set property mappings");
			OzGPC_Image image2 = new OzGPC_Image(OzLDAP_Tutorial_Pictures.LDAP_mapping_tab);

			label3.CSS.Text.FontSize = "16px";
			label3.CSS.Text.FontWeight = OzFontWeight.Bold;
			label3.CSSUpdate();
			label4.CSS.Text.FontSize = "16px";
			label4.CSS.Text.FontWeight = OzFontWeight.Bold;
			label4.CSSUpdate();
			image1.CSS.Box.MaxWidth = "100%";
			image2.CSS.Box.MaxWidth = "100%";
			image1.CSS.Border.Border = "1px solid #cecece";
			image1.CSSUpdate();
			image2.CSS.Border.Border = "1px solid #cecece";
			image2.CSS.Box.MarginBottom = "12px";
			image2.CSSUpdate();
			
			ret.Add(label1);
			ret.Add(label2);
			ret.Add(label3);
			ret.Add(image1);
			ret.Add(label4);
			ret.Add(image2);

			return ret;
		}
	}

	/// <summary>
	/// Holds the names of the directory attributes that fill a contact's name, phone and e-mail.
	/// Each property's OzA_NiceTypeName is the key that the import provider looks up.
	/// </summary>
	[DataContract]
	public class OzAddressBook_LDAP_Mapping
	{
		[OzA_NiceTypeName("Name")]
		[DataMember]
		[OzA_Form("MappingName", Label = "Name", GroupBox = "Property mappings", TabPage = "Mapping", Order = 550, InitParameters = new object[] { "Name", "CN", "Connection Name" }, Description = "These settings specify general connection parameters.")]
		public string MappingName { get; set; }

		[OzA_NiceTypeName("PhoneNumber")]
		[DataMember]
		[OzA_Form("Phone", Label = "Phone", GroupBox = "Property mappings", TabPage = "Mapping", Order = 550, InitParameters = new object[] { "Phone Number", "mobile", "mobile" })]
		public string PhoneNumber { get; set; }

		[OzA_NiceTypeName("Email")]
		[DataMember]
		[OzA_Form("Email", Label = "E-mail", GroupBox = "Property mappings", TabPage = "Mapping", Order = 550, InitParameters = new object[] { "E-mail", "mail", "mail" })]
		public string Email { get; set; }

		/// <summary>
		/// Reflects over the mapping's properties and returns a dictionary from each non-empty
		/// property's OzA_NiceTypeName name to its attribute name. For example, MappingName "cn",
		/// Email "mail" and an empty PhoneNumber give {"Name":"cn","Email":"mail"}. Any exception,
		/// such as a duplicate key from Add, is swallowed, and the entries gathered up to that
		/// point are returned.
		/// </summary>
		public Dictionary<string, string> ParseMapping()
		{
			var ret = new Dictionary<string, string>();

			try
			{
				foreach (var property in OzEntityDescription<OzAddressBook_LDAP_Mapping>.Get.Properties)
				{
					string name = property.Info.GetValue(this, null) as string;
					if (!string.IsNullOrEmpty(name) && property.HasAttribute(typeof(OzA_NiceTypeName)))
					{
						OzA_NiceTypeName niceTypeName = (OzA_NiceTypeName)property.GetAttribute(typeof(OzA_NiceTypeName));
						ret.Add(niceTypeName.Name, name);
					}
				}
			}
			catch
			{

			}
			return ret;
		}
	}
}
