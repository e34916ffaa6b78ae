/*
 * Defines five database back ends, each as a pair: a connection class derived from OzC_Database,
 * and a data-contract settings class whose MakeConnectionString turns its persisted properties
 * into a connection string. Each connection constructor writes a connection type and a new
 * settings object into ConfigOfDBConnection.DB, and its Preferenes property casts that slot back
 * to the concrete settings type. The messaging classes (OzC_DatabaseMessaging) and reporter
 * classes (OzMessageReporter_Database) reuse the same settings classes for their own DB block, and
 * during load-or-create initialization they record the matching connection class in DBType. Two of
 * the reporters also return a dialect-specific CREATE TABLE script for a messagereport table.
 */
using Ozeki.Ext.Database;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;


namespace Ozeki
{
    /// <summary>
    /// The DataContract Name and Namespace fix the serialized identity of this type, so renaming
    /// the CLR class keeps stored configurations readable, but changing Name breaks them.
    /// </summary>
    [OzA_NiceTypeName("Microsoft Access Database", ShortName = "MSAccess")]
    [DataContract(Name = "OzC_Database_MSAccess", Namespace = "Ozeki")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [OzA_Description("Microsoft Access stores data based on it's own engine. It can also import or link directly to data stored in other applications and databases.")]
    public class OzC_Database_MSAccess : OzC_Database
    {
        /// <summary>
        /// Typed view of the settings installed by the constructor. The cast throws
        /// InvalidCastException if ConnectionDetails has since been replaced by a different
        /// generator type, and yields null if the slot was set to null.
        /// </summary>
        public OzDatabaseConnStringGen_MSAccess Preferenes => (OzDatabaseConnStringGen_MSAccess)ConfigOfDBConnection.DB.ConnectionDetails;
        

        /// <summary>
        /// The type tag and the settings object are set together, so ConnectionType always
        /// describes the generator in ConnectionDetails; keep both lines in step when adding a back
        /// end.
        /// </summary>
        public OzC_Database_MSAccess()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            // A fresh instance per connection, so two connections never share or overwrite each
            // other's settings.
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }
    }

    /// <summary>
    /// Only members marked DataMember are persisted, so a new setting needs DataMember or it is
    /// lost on reload.
    /// </summary>
    [DataContract]
    public class OzDatabaseConnStringGen_MSAccess : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Provider", Label = "Provider", Type = typeof(OzGPC_TextBox))]
        public string Provider { get; set; }

        [DataMember]
        [OzA_Form("DataSource", Label = "Data source", Type = typeof(OzGPC_TextBox))]
        public string DataSource { get; set; }

        public OzDatabaseConnStringGen_MSAccess()
        {
            // The constructor supplies these defaults for a new object. DataContractSerializer
            // does not run constructors on deserialization, so loaded objects keep their stored
            // values instead.
            Provider = @"Microsoft.ACE.OLEDB.12.0";
            DataSource = @"C:\myFolder\myAccessFile.accdb";
        }
        
        /// <summary>
        /// Each value is interpolated verbatim with no quoting or escaping, and a null property
        /// becomes an empty string. With the defaults, the result is
        /// "Provider=Microsoft.ACE.OLEDB.12.0; Data Source=C:\myFolder\myAccessFile.accdb; Persist
        /// Security Info=False;".
        /// </summary>
        public override string MakeConnectionString()
        {
            return $"Provider={Provider}; Data Source={DataSource}; Persist Security Info=False;";
        }
    }
    /// <summary>
    /// Same connection/settings pairing as the MSAccess pair above, using
    /// OzDatabaseConnectionType.OLEDB.
    /// </summary>
    [OzA_NiceTypeName("OLEDB Database", ShortName = "OLEDB")]
    [DataContract(Name = "OzC_Database_OLEDB", Namespace = "Ozeki")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    [OzA_Description("It can access data from a variety of sources. It is an API that provides a set of interfaces used by Microsoft® ActiveX® Data Objects Extensions.")]
    public class OzC_Database_OLEDB : OzC_Database
    {
        /// <summary>
        /// Casts to the OLEDB settings type; this throws if ConnectionDetails holds another
        /// generator.
        /// </summary>
        public OzDatabaseConnStringGen_OLEDB Preferenes => (OzDatabaseConnStringGen_OLEDB)ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_OLEDB()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }
    }

    /// <summary>
    /// Unlike the other settings classes, this one stores Password as OzPassword rather than
    /// string.
    /// </summary>
    [DataContract]
    public class OzDatabaseConnStringGen_OLEDB : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Provider", Label = "Provider", Type = typeof(OzGPC_TextBox))]
        public string Provider { get; set; }

        [DataMember]
        [OzA_Form("DataSource", Label = "DataSource", Type = typeof(OzGPC_TextBox))]
        public string DataSource { get; set; }

        [DataMember]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }

        [DataMember]
        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }

        /// <summary>
        /// Assigning a string literal to this property in the constructor compiles, so OzPassword
        /// accepts an implicit conversion from string.
        /// </summary>
        [DataMember]
        [OzA_Form("Password")]
        public OzPassword Password { get; set; }

        public OzDatabaseConnStringGen_OLEDB()
        {
            Provider = @"SQLOLEDB";
            DataSource = @".\SQLEXPRESS";
            UserID = @"myUsername";
            Password = @"myPassword";
            Database = @"myDatabase";
        }

        /// <summary>
        /// Every field is emitted unconditionally, empty or not, in a fixed order: Provider, Data
        /// Source, User ID, password, Database. The password segment is whatever text the
        /// OzPassword value formats to during interpolation.
        /// </summary>
        public override string MakeConnectionString()
        {
            return $"Provider={Provider}; Data Source={DataSource}; User ID={UserID}; password={Password}; Database={Database};";
        }
    }
    /// <summary>
    /// Same pairing as above for OzDatabaseConnectionType.SQLAnywhere.
    /// </summary>
    [OzA_NiceTypeName("SQL Anywhere Database", ShortName = "SQLAnywhere")]
    [DataContract(Name = "OzC_Database_SQLAnywhere", Namespace = "Ozeki")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    [OzA_Description("It was created by SAP. Connect to the SQL Anywhere Database server by using an ODBC connection driver installed on your machine.")]
    public class OzC_Database_SQLAnywhere : OzC_Database
    {
        /// <summary>
        /// Typed view over ConfigOfDBConnection.DB.ConnectionDetails; this throws if another
        /// generator type was stored there.
        /// </summary>
        public OzDatabaseConnStringGen_SQLAnywhere Preferenes => (OzDatabaseConnStringGen_SQLAnywhere)ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_SQLAnywhere()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLAnywhere;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_SQLAnywhere : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Driver", Label = "Driver", Type = typeof(OzGPC_TextBox))]
        public string Driver { get; set; }

        [DataMember]
        [OzA_Form("Host", Label = "Host", Type = typeof(OzGPC_TextBox))]
        public string Host { get; set; }

        /// <summary>
        /// Server carries a not-empty validator, and Port a port validator. The other fields here
        /// have no validator attribute, so they can be blank when the string is built.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        /// <summary>
        /// Port is an int here, while the SQLExpress and SQLServer classes keep their ports as
        /// strings.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        public int Port { get; set; }

        [DataMember]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }

        [DataMember]
        [OzA_Form("UserID", Label = "User ID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }

        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }
        
        /// <summary>
        /// Sets defaults for a new object, including Port 2683. Note that Host and Server each get
        /// their own separate default.
        /// </summary>
        public OzDatabaseConnStringGen_SQLAnywhere()
        {
            Driver = "{SQL Anywhere 17}";
            Host = "1.1.1.1:1000";
            Server = "localhost";
            Port = 2683;
            Database = "myDatabase";
            UserID = "myUserID";
            Password = "myPassword";
        }
        
        /// <summary>
        /// Host and Server are both emitted, along with every other field, whether set or not. The
        /// int Port is printed in decimal, so 2683 becomes "port=2683".
        /// </summary>
        public override string MakeConnectionString()
        {
            return $"Driver={Driver}; Host={Host}; Server={Server}; port={Port}; db={Database}; uid={UserID}; pwd={Password};";
        }
    }
    /// <summary>
    /// Same pairing as above for OzDatabaseConnectionType.SQLExpress.
    /// </summary>
    [OzA_NiceTypeName("SQL Express Database", ShortName = "SQLExpress")]
    [DataContract(Name = "OzC_Database_SQLExpress", Namespace = "Ozeki")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("The product traces its roots to the Microsoft Database Engine product. It provides many features of the full version of the Microsoft SQL Server.")]
    public class OzC_Database_SQLExpress : OzC_Database
    {
        /// <summary>
        /// This cast throws if ConnectionDetails no longer holds the SQLExpress settings type.
        /// </summary>
        public OzDatabaseConnStringGen_SQLExpress Preferenes => (OzDatabaseConnStringGen_SQLExpress)ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_SQLExpress()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_SQLExpress : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        /// <summary>
        /// Kept as a string, so an empty value can mean "no port". MakeConnectionString then leaves
        /// the port out, and the connection falls back to whatever transport the client picks by
        /// default.
        /// </summary>
        [DataMember]
        [OzA_Form("Port", Type = typeof(OzGPC_TextBox), CSSStyle = "width:60", Label = "Port",
            Popup = "Fill in this value if you intend to connect using a TCP/IP socket. The default port number is 1433. Leave empty if you wish to used named pipes (default).")]
        public string Port { get; set; }
        
        [DataMember]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }
        
        [DataMember]
        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }
        
        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("TrustedConnection", Type = typeof(OzGPC_CheckBox), Label = "", After = "Trusted connection")]
        public bool TrustedConnection { get; set; }

        /// <summary>
        /// The defaults give a trusted connection with no credentials or port, so the generated
        /// string has only the Server, Database and Trusted_Connection parts.
        /// </summary>
        public OzDatabaseConnStringGen_SQLExpress()
        {
            Server = @"localhost\SQLEXPRESS";
            Port = "";
            Database = "master";
            UserID = "";
            Password = "";
            TrustedConnection = true;
        }

        /// <summary>
        /// The string is built piecewise so that empty optional fields drop out entirely instead of
        /// producing "User Id=; ". With the defaults, the output is "Server=localhost\SQLEXPRESS;
        /// Database=master; Trusted_Connection=True; ".
        /// </summary>
        public override string MakeConnectionString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Server=" + Server);

            // IsNullOrEmpty treats null and "" the same, but a port of only spaces passes the test
            // and is appended.
            if (!string.IsNullOrEmpty(Port))
            {
                // The port follows the server name after a comma, not as a separate key. Server
                // "db1" with Port "1433" gives "Server=db1,1433".
                sb.Append("," + Port);
            }

            // The separator is added only after the optional port, so the port stays inside the
            // Server value.
            sb.Append("; ");
            // Database is always emitted, even when it is empty or null.
            sb.Append("Database=" + Database + "; ");

            // User Id and Password are checked independently, so either one can appear without the
            // other.
            if (!string.IsNullOrEmpty(UserID))
            {
                sb.Append("User Id=" + UserID + "; ");
            }

            if (!string.IsNullOrEmpty(Password))
            {
                sb.Append("Password=" + Password + "; ");
            }

            // Unlike the SQLServer generator, this always writes Trusted_Connection, with an
            // explicit False when the flag is off.
            sb.Append("Trusted_Connection=" + (TrustedConnection ? "True" : "False") + "; ");
            return sb.ToString();
        }
    }
    /// <summary>
    /// Same pairing as above for OzDatabaseConnectionType.SQLServer; it reuses the SQLExpress icon
    /// files.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Server", ShortName = "MS SQL", LCFrist = "MS SQL", Plural = "MS SQL")]
    [DataContract(Name = "OzC_Database_SQLServer", Namespace = "Ozeki")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("This is a connection to Microsoft SQL Server.")]
    public class OzC_Database_SQLServer : OzC_Database
    {
        /// <summary>
        /// This throws if ConnectionDetails holds a generator other than the SQLServer settings
        /// type.
        /// </summary>
        public OzDatabaseConnStringGen_SQLServer Preferenes => (OzDatabaseConnStringGen_SQLServer)ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_SQLServer()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_SQLServer : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        /// <summary>
        /// Stored as a string but edited with the port editor, so the value reaches
        /// MakeConnectionString as text.
        /// </summary>
        [DataMember]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        public string Port { get; set; }
        
        [DataMember]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }
        
        [DataMember]
        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }
        
        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("TrustedConnection", Type = typeof(OzGPC_CheckBox), Label = "", After = "Trusted connection")]
        public bool TrustedConnection { get; set; }

        /// <summary>
        /// TrustedConnection is not assigned here, so a new object starts with the bool default of
        /// false.
        /// </summary>
        public OzDatabaseConnStringGen_SQLServer()
        {
            Server = @"myServerName\myInstanceName";
            Port = "1433";
            Database = "master";
            UserID = "myUsername";
            Password = "myPassword";
        }

        /// <summary>
        /// The same build order as the SQLExpress generator, except for the trailing
        /// Trusted_Connection clause. With the defaults, the output is
        /// "Server=myServerName\myInstanceName,1433; Database=master; User Id=...; Password=...; ",
        /// with no Trusted_Connection part.
        /// </summary>
        public override string MakeConnectionString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Server=" + Server);

            // Port "1433" yields "Server=name,1433"; an empty or null Port leaves just
            // "Server=name".
            if (!string.IsNullOrEmpty(Port))
            {
                sb.Append("," + Port);
            }

            sb.Append("; ");
            sb.Append("Database=" + Database + "; ");

            if (!string.IsNullOrEmpty(UserID))
            {
                sb.Append("User Id=" + UserID + "; ");
            }

            if (!string.IsNullOrEmpty(Password))
            {
                sb.Append("Password=" + Password + "; ");
            }

            // Written only when the flag is set; when it is false the key is left out rather than
            // written as False.
            if (TrustedConnection)
            {
                sb.Append("Trusted_Connection=True; ");
            }


            // Every segment ends with "; ", so the result carries a trailing space.
            return sb.ToString();
        }
    }
    /// <summary>
    /// Messaging variant: it pairs the MSAccess settings with the OzC_DatabaseMessaging behaviour.
    /// Order in OzA_Description sets its position relative to the other messaging types.
    /// </summary>
    [OzA_NiceTypeName("MS Access", ShortName = "MS Access", LCFrist = "MS Access")]
    [DataContract(Name = "OzC_DBMessaging_MSAccess", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a MSAccess database server to send and receive messages.", Order = 51)]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    public class OzC_DBMessaging_MSAccess : OzC_DatabaseMessaging
    {
        /// <summary>
        /// The constructor fills in the DB block. The DBType link to the matching connection class
        /// is set later, in the init override, so it is also applied to instances restored from
        /// storage.
        /// </summary>
        public OzC_DBMessaging_MSAccess()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();

            // The five status statements below carry $id and $senttime tokens, which are
            // substituted before execution. Between them, they move an ozekimessageout row to
            // 'sending', then to 'sent' or 'notsent', then to 'delivered' or 'undelivered'.
            ConfigOfDBConnection.SQLUpdateOnPollingWasSuccessful = "UPDATE ozekimessageout SET status='sending' WHERE id=$id";
            // Only the accepted-submit step also records a send time; $senttime is quoted as a
            // string literal inside the SQL.
            ConfigOfDBConnection.SQLUpdateOnSubmitAccepted = "UPDATE ozekimessageout SET status='sent', senttime='$senttime' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnSubmitRejected = "UPDATE ozekimessageout SET status='notsent' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnSuccessfulDelivery = "UPDATE ozekimessageout SET status='delivered' WHERE id=$id";
            // Among the messaging classes shown, only this one assigns these update statements;
            // the others keep whatever their base provides.
            ConfigOfDBConnection.SQLUpdateOnDeliveryFailure = "UPDATE ozekimessageout SET status='undelivered' WHERE id=$id";
        }

        /// <summary>
        /// Sealed, so subclasses cannot change which connection class this messaging type points
        /// to.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // This runs on both load and create, so DBType is refreshed even for configurations
            // deserialized without it.
            ConfigOfDBConnection.DBType = typeof(OzC_Database_MSAccess);
        }
    }



    /// <summary>
    /// OLEDB messaging: the same pattern as the MSAccess messaging class, but without its own
    /// status-update SQL.
    /// </summary>
    [OzA_NiceTypeName("OLEDB", ShortName = "OLEDB", LCFrist = "OLEDB")]
    [DataContract(Name = "OzC_DBMessaging_OLEDB", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a OLEDB database server to send and receive messages.", Order = 56)]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    public class OzC_DBMessaging_OLEDB : OzC_DatabaseMessaging
    {
        /// <summary>
        /// This installs fresh OLEDB settings; the init override supplies the matching DBType.
        /// </summary>
        public OzC_DBMessaging_OLEDB()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// Sealed init hook that links this messaging type to OzC_Database_OLEDB.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_OLEDB);
        }
    }

    /// <summary>
    /// SQLAnywhere messaging, built on the same constructor-plus-sealed-init pattern.
    /// </summary>
    [OzA_NiceTypeName("SQLAnywhere", ShortName = "SQLAnywhere", LCFrist = "SQLAnywhere")]
    [DataContract(Name = "OzC_DBMessaging_SQLAnywhere", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a SQLAnywhere database server to send and receive messages.", Order = 57)]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    public class OzC_DBMessaging_SQLAnywhere : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLAnywhere()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLAnywhere;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// Links to OzC_Database_SQLAnywhere; it runs for both newly created and loaded instances.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLAnywhere);
        }
    }

    /// <summary>
    /// SQLExpress messaging. Its Order of 50 is shared with the SQLServer messaging class.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Express", ShortName = "MS SQL Express", LCFrist = "MS SQL Express")]
    [DataContract(Name = "OzC_DBMessaging_SQLExpress", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a SQLExpress database server to send and receive messages.", Order = 50)]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    public class OzC_DBMessaging_SQLExpress : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLExpress()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }

        /// <summary>
        /// Keeps DBType consistent with the SQLExpress settings installed in the constructor.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLExpress);
        }
    }

    /// <summary>
    /// SQL Server messaging. It reuses the SQLExpress icons but uses its own settings type.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Server", ShortName = "MS SQL")]
    [DataContract(Name = "OzC_DBMessaging_SQLServer", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a Microsoft SQL Server database server to send and receive messages.", Order = 50)]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    public class OzC_DBMessaging_SQLServer : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLServer()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }

        /// <summary>
        /// Links to OzC_Database_SQLServer so that DBType matches the SQLServer settings object.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLServer);
        }
    }

    /// <summary>
    /// Reporter variant for MSAccess. Its contract name uses OzSMSReporter_MSAccess, not the class
    /// name, so stored data keys off that string.
    /// </summary>
    [OzA_NiceTypeName("MSAccess Reporting", ShortName = "MSAccess", LCFrist = "MSAccess")]
    [DataContract(Name = "OzSMSReporter_MSAccess", Namespace = "Ozeki")]
    [OzA_Description("The MSAccess reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your MSAccess connection for reporting")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    public class OzMessageReporter_MSAccess : OzMessageReporter_Database
    {
        /// <summary>
        /// Reporters keep their database block in Config rather than ConfigOfDBConnection, but fill
        /// it the same way: the type tag together with a new settings object.
        /// </summary>
        public OzMessageReporter_MSAccess()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }

        /// <summary>
        /// DBType is assigned before the base call, so anything the base initialization reads from
        /// Config.DBType already holds this type.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_MSAccess);
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Returns the CREATE TABLE script for messagereport in Access syntax, using AUTOINCREMENT
        /// for the log id and TEXT(n) columns.
        /// </summary>
        protected override string GetSampleTable()
        {
            // Every date column is a 30-character text field rather than a date type, so dates are
            // stored in whatever string form the writer produces. pducount is the only integer
            // column besides logid.
            return @"
CREATE TABLE messagereport
(
    logid AUTOINCREMENT,
    messageid TEXT(64),
    fromconnection TEXT(64),
    fromaddress TEXT(64),
    requestedconnection TEXT(64),
    toconnection TEXT(64),
    toaddress TEXT(64),
    messagetext TEXT(1024),
    route TEXT(64),
    datecreated TEXT(30),
    datedeliverytoconnectionsuccess TEXT(30),
    datedeliverytoconnectionfailed TEXT(30),
    deliverytoconnectionreference TEXT(256),
    deliverytoconnectionstatusmessage TEXT(1024),
    datedeliverytorecipientsuccess TEXT(30),
    datedeliverytorecipientfailed TEXT(30),
    deliverytorecipientstatusmessage TEXT(1024),
    status TEXT(64),
    pducount int
) 
";
        }
    }
    /// <summary>
    /// OLEDB reporter. It overrides only the constructor and initialization, so it keeps the base
    /// GetSampleTable.
    /// </summary>
    [OzA_NiceTypeName("OLEDB Reporting", ShortName = "OLEDB", LCFrist = "OLEDB")]
    [DataContract(Name = "OzSMSReporter_OLEDB", Namespace = "Ozeki")]
    [OzA_Description("The OLEDB reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your OLEDB connection for reporting")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    public class OzMessageReporter_OLEDB : OzMessageReporter_Database
    {
        /// <summary>
        /// Installs OLEDB settings into Config.DB; the init override then matches DBType to
        /// OzC_Database_OLEDB.
        /// </summary>
        public OzMessageReporter_OLEDB()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// Sets DBType before base initialization, in the same order as the MSAccess reporter.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_OLEDB);
            base.InitLoadedOrCreated(createAction);
        }
    }

    /// <summary>
    /// SQLAnywhere reporter, stored under the contract name OzSMSReporter_SQLAnywhere.
    /// </summary>
    [OzA_NiceTypeName("SQLAnywhere Reporting", ShortName = "SQLAnywhere", LCFrist = "SQLAnywhere")]
    [DataContract(Name = "OzSMSReporter_SQLAnywhere", Namespace = "Ozeki")]
    [OzA_Description("The SQLAnywhere reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your SQLAnywhere connection for reporting")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    public class OzMessageReporter_SQLAnywhere : OzMessageReporter_Database
    {
        /// <summary>
        /// Uses the SQLAnywhere settings, whose Server and Port carry validators.
        /// </summary>
        public OzMessageReporter_SQLAnywhere()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.SQLAnywhere;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// DBType is set first, then base initialization runs.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_SQLAnywhere);
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// The same column list as the MSAccess script, but in SQLAnywhere syntax: INTEGER DEFAULT
        /// AUTOINCREMENT for logid and varchar(n) for the text columns.
        /// </summary>
        protected override string GetSampleTable()
        {
            // Column names and widths match the MSAccess script one for one, so a report row maps
            // the same way in either database.
            return @"
CREATE TABLE messagereport
(
    logid INTEGER DEFAULT AUTOINCREMENT,
    messageid varchar(64),
    fromconnection varchar(64),
    fromaddress varchar(64),
    requestedconnection varchar(64),
    toconnection varchar(64),
    toaddress varchar(64),
    messagetext varchar(1024),
    route varchar(64),
    datecreated varchar(30),
    datedeliverytoconnectionsuccess varchar(30),
    datedeliverytoconnectionfailed varchar(30),
    deliverytoconnectionreference varchar(256),
    deliverytoconnectionstatusmessage varchar(1024),
    datedeliverytorecipientsuccess varchar(30),
    datedeliverytorecipientfailed varchar(30),
    deliverytorecipientstatusmessage varchar(1024),
    status varchar(64),
    pducount int
) 
";
        }
    }
}
