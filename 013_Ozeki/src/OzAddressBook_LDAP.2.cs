/*
 * Defines a configurable LDAP address book whose contacts are filled in by the importer installed
 * in the abstract provider's static Instance. The book holds connection settings, a search base, a
 * filter and a mapping object, and its form and serialization attributes expose these to the UI
 * and to persistence. Import runs on refresh and on every Updated event. It checks only that a
 * server is set, reports the refresh outcome, and then hands the whole book to the provider. The
 * mapping class turns its non-empty, NiceTypeName-tagged properties into a dictionary keyed by
 * that attribute's Name, and the importer uses it to pick the directory attribute for each contact
 * field.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Win32;

namespace Ozeki
{
    /// <summary>
    /// LDAP protocol provider for addressbooks
    /// </summary>
    public abstract class OzAddressBook_LDAP_Provider
    {
        /// <summary>
        /// Null until a subclass calls SetInstance. Import calls it null-conditionally, so with no
        /// provider installed an import does nothing.
        /// </summary>
        public static OzAddressBook_LDAP_Provider? Instance { get; private set; }

        /// <summary>
        /// Only derived classes can install the shared provider. Each call replaces the previous
        /// one, so the last caller wins.
        /// </summary>
        protected static void SetInstance(OzAddressBook_LDAP_Provider instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// Receives the whole book, so the implementation reads the current server, credentials,
        /// filter and mapping at call time.
        /// </summary>
        public abstract void ImportAddressbook(OzAddressBook_LDAP addressbook);
    }

    /// <summary>
    /// LDAP address book
    /// </summary>
    [OzA_NiceTypeName("LDAP address book", ShortName = "LDAP")]
    [OzA_Description("Import your address book by connecting to an LDAP server. This server can contain contact details.")]
    [OzA_FormHeader(DescriptionLabel = "You can use LDAP protocol for collecting contacts from an LDAP server. Here you can add server connection settings and search options.")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "OzAddressBook_LDAPMini.svg")]

    [DataContract(Name = "OzAddressBook_LDAP", Namespace = "Ozeki")]
    public class OzAddressBook_LDAP : OzAddressBook, IOzUpdateNotification
    {
        /// <summary>
        /// Backing field that lets the LDAPserver setter raise a property-changed notification
        /// named "LDAP server".
        /// </summary>
        private string _ldapserver;

        /// <summary>
        /// Overridden only to attach the form, list, ordering and not-empty validation attributes;
        /// the value itself is stored by the base class.
        /// </summary>
        [OzA_NiceTypeName("Name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [DataMember] [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox),
                  Label = "Address book name",
                  GroupBox = "Identification", TabPage = "General",
                  Order = 548,
                  Description = "Please provide a unique name for this address book")]
        [OzA_List("Address book name")]
        [OzA_ComboOption]
        public override string? Name { get => base.Name; set => base.Name = value; }

        /// LDAP server
        [DataMember] [OzA_Validator(typeof(OzValidator_IpPlusPort))]
        [OzA_Form("LDAP server", Label = "LDAP server",
            GroupBox = "Connection settings", TabPage = "General",
            Order = 550, InitParameters = new object[] { "LDAP Server", "localhost:389", "localhost:389" })]
        public string LDAPserver { get => _ldapserver; set { _ldapserver = value; CallOnPropertyChanged("LDAP server"); } }

        /// <summary>
        /// Help content
        /// </summary>
        [OzA_Form("Help", Type = typeof(OzGPC_Container),
            Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;",
            TabPage = "Help")]
        public OzGPC Help
        {
            // A new help panel is built on every read; nothing is cached.
            get { return GetHelpGPC(); }
        }

        /// User
        [DataMember]
        [OzA_Form("User DN or username", Label = "Username or DN",
            GroupBox = "Connection settings", TabPage = "General",
            Order = 550, InitParameters = new object[] { "Username or DN", "", "User" },
            Popup = "The search query will be initiated using this user. If not specified, the search will be anonymous.")]
        public string User { get; set; }

        /// Password
        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password",
            GroupBox = "Connection settings", TabPage = "General", Order = 550, CSSStyle = "width: 100%")]
        public string Password { get; set; }


        /// Win secure
        [DataMember]
        [OzA_Form("Windows Secure Authentication", Label = "Security", Type = typeof(OzGPC_CheckBox),
            GroupBox = "Connection settings", TabPage = "General", Order = 550,
            Popup = "When using Active Directory services, this type of authentication is required.",
            After = "Windows Secure Authentication")]
        public bool WindowsSecureAuthentication { get; set; }

        /// Search DN
        [DataMember]
        [OzA_Form("Search DN", Label = "Search DN", Type = typeof(OzGPC_TextArea), CSSStyle = "width: 100%",
            GroupBox = "Search options", TabPage = "General",
            Order = 550, InitParameters = new object[] { "Search DN", "", "OU=MyOrg,DC=domain,DC=com", 2, 1, 340, false },
            Description = "These settings specify the search behaviour of this provider",
            Popup = "The LDAP addressbook provider will issue the search requests in this DN.")]
        public string SearchDN { get; set; }

        /// Filter
        [DataMember]
        [OzA_Form("Filter", Label = "Filter", Type = typeof(OzGPC_TextArea), CSSStyle = "width: 100%; height: 60px;",
            GroupBox = "Search options", TabPage = "General", Order = 550)]
        public string Filter { get; set; }

        /// Mapping
        [DataMember]
        [OzA_Form("Mapping")]
        public OzAddressBook_LDAP_Mapping Mapping { get; set; }

        /// <summary>
        /// Defaults: server localhost on the standard LDAP port 389, empty credentials, empty
        /// search DN and filter, and Windows secure authentication switched on.
        /// </summary>
        public OzAddressBook_LDAP()
        {
            LDAPserver = "localhost:389";
            User = string.Empty;
            Password = string.Empty;
            SearchDN = string.Empty;
            // The .NET provider turns true into AuthenticationTypes.Secure and false into None.
            WindowsSecureAuthentication = true;
            Filter = string.Empty;

            // The mapping's string properties start null, so ParseMapping returns an empty
            // dictionary until they are filled in.
            Mapping = new OzAddressBook_LDAP_Mapping();
        }

        /// <summary>
        /// Lock object created lazily by the sync property on its first read, using ??=.
        /// </summary>
        private object _sync;
        private object sync
        {
            get { return _sync ??= new object(); }
        }

        /// <summary>
        /// Reports the book as refreshable; Refreshing below re-runs the import.
        /// </summary>
        public override bool IsRefreshable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the Updated event type triggers a re-import, and every event type is still passed
        /// on to the base handler afterwards.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if (type == OzUpdateEventType.Updated)
            {
                Import();
            }
            return base.HandleOnUpdated(type);
        }

        /// <summary>
        /// A refresh runs the same import that an update does.
        /// </summary>
        protected override void Refreshing()
        {
            Import();
        }

        /// <summary>
        /// An empty or null server reports failure and stops. Otherwise success is reported and the
        /// book goes to the provider, whose .NET implementation runs the search on a background
        /// task, so success here means the import was started rather than finished.
        /// </summary>
        public void Import()
        {
            if (string.IsNullOrEmpty(LDAPserver))
            {
                CallOnRefreshFailed("Refresh failed.");
                return;
            }
            CallOnRefreshSuccess("Refresh succeed");
            // Does nothing when no provider has been installed.
            OzAddressBook_LDAP_Provider.Instance?.ImportAddressbook(this);
        }

        /// <summary>
        /// Read-only mirror of LDAPserver, shown in the details table under the Source section.
        /// </summary>
        [OzA_Details_ControlTable("Connection", Name="LDAP server", Section="Source")]
        public string Connection { get { return LDAPserver; } }

        /// <summary>
        /// Builds the Help tab as a list: a bold title, a label linking to online help, then two
        /// steps, each made of a bold 16px heading and a bordered screenshot capped at the panel
        /// width.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            //Header

            OzGPC_Label label1 = new OzGPC_Label("Import an address book using LDAP protocol"); label1.CSS.Text.FontWeight = OzFontWeight.Bold; label1.CSSUpdate();
            OzGPC_Label label2 = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit " +
                "the following link: <a href='http://help.example/index.php?owpn=1512' target=_blank >Online help</a>"
 );

            OzGPC_Label label3 = new OzGPC_Label("STEP 1: Set LDAP server connection"); label3.CSS.Text.FontSize = "16px";  label3.CSS.Text.FontWeight = OzFontWeight.Bold; label3.CSSUpdate();
            OzGPC_Image image1 = new OzGPC_Image(OzLDAP_Tutorial_Pictures.LDAP_general_tab); image1.CSS.Box.MaxWidth = "100%"; image1.CSS.Border.Border = "1px solid #cecece"; image1.CSSUpdate();

            OzGPC_Label label4 = new OzGPC_Label("STEP 2: Set property mappings"); label4.CSS.Text.FontSize = "16px"; label4.CSS.Text.FontWeight = OzFontWeight.Bold; label4.CSSUpdate();

            OzGPC_Image image2 = new OzGPC_Image(OzLDAP_Tutorial_Pictures.LDAP_mapping_tab); image2.CSS.Box.MaxWidth = "100%"; image2.CSS.Border.Border = "1px solid #cecece"; image2.CSS.Box.MarginBottom = "12px"; image2.CSSUpdate();

            // The order of the Add calls below is the display order.
            OzGPC_List list = new OzGPC_List();

            list.Add(label1);
            list.Add(label2);

            list.Add(label3);
            list.Add(image1);

            list.Add(label4);
            list.Add(image2);
            return list;
        }
    }

    /// <summary>
    /// Mapping options, warrants that we can change, and store mappings
    /// </summary>
    [DataContract]
    public class OzAddressBook_LDAP_Mapping
    {
        /// <summary>
        /// Entity name
        /// </summary>
        [OzA_NiceTypeName("Name")]
        [DataMember]
        [OzA_Form("MappingName", Label = "Name",
            GroupBox = "Property mappings", TabPage = "Mapping",
            Order = 550, InitParameters = new object[] { "Name", "CN", "Connection Name" },
            Description = "These settings specify general connection parameters.")]
        public string MappingName { get; set; }

        /// Phone number
        [OzA_NiceTypeName("PhoneNumber")]
        [DataMember]
        [OzA_Form("Phone", Label = "Phone",
            GroupBox = "Property mappings", TabPage = "Mapping",
            Order = 550, InitParameters = new object[] { "Phone Number", "mobile", "mobile" })]
        public string PhoneNumber { get; set; }

        /// email
        [OzA_NiceTypeName("Email")]
        [DataMember]
        [OzA_Form("Email", Label = "E-mail",
            GroupBox = "Property mappings", TabPage = "Mapping",
            Order = 550, InitParameters = new object[] { "E-mail", "mail", "mail" })]
        public string Email { get; set; }
        
        /// <summary>
        /// Reflects over the described properties and keeps only non-empty string values on
        /// properties that carry OzA_NiceTypeName, keyed by that attribute's Name. For example,
        /// MappingName "CN", Email "mail" and an empty PhoneNumber give
        /// {"Name":"CN","Email":"mail"}.
        /// </summary>
        public Dictionary<string, string> ParseMapping()
        {
            var map = new Dictionary<string, string>();
            // Any exception is swallowed and the entries gathered so far are returned. This
            // includes the ArgumentException that Dictionary.Add throws when two properties share
            // one NiceTypeName.
            try
            {
                foreach (var pd in OzEntityDescription<OzAddressBook_LDAP_Mapping>.Get.Properties)
                {
                    var str = pd.Info.GetValue(this) as string;
                    if (!string.IsNullOrEmpty(str) && pd.HasAttribute(typeof(OzA_NiceTypeName)))
                    {
                        OzA_NiceTypeName attr = (OzA_NiceTypeName)pd.GetAttribute(typeof(OzA_NiceTypeName));
                        map.Add(attr.Name, str);
                    }
                }
            }
            catch { }

            return map;
        }
    }
}
