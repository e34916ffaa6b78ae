/*
 * Holds the saved settings of one database connection and turns them into a connection string. The
 * string comes from the ConnectionDetails generator unless UseConnectionStringAdvanced is set. In
 * that case the stored ConnectionStringAdvanced text is returned as it is. Description and
 * GetConnectionStringHiddenPassword build on ConnectionString to show the target with the password
 * masked. The static constructor fills _knownTypes before any serialization. GetKnownTypes, named
 * in the KnownType attribute, then tells the data contract serializer which generator subclasses
 * may appear in ConnectionDetails. Timeout, fail safe, reconnect and logging options are plain
 * values whose defaults the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Contains the configuration parameters of a database connection.
    /// </summary>
    [DataContract(Name = "OzConf_Database", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Database connection config", ShortName="Database config")]
    [KnownType("GetKnownTypes")]
    public class OzConf_Database : OzConf
    {
        /// <summary>
        /// Controls what type of connectivity is attempted by the connection.
        /// </summary>
        [DataMember]
        public OzDatabaseConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Contains the configuration used to create a connection string from the provided connection parameters.
        /// </summary>
        [DataMember, OzA_Form("ConnectionDetails", TabPage="General", GroupBox="Connection settings", CSSStyle="width: 100%", Order=1)]
        public OzDatabaseConnectionStringGenerator ConnectionDetails { get; set; }

        /// <summary>
        /// Controls whether to store failed SQL queries for later execution.
        /// </summary>
        [DataMember, OzA_Form("FailSafe", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "Enable fail safe query execution", Description = "Ozeki offers fail safe SQL command execution.If you enable this feature, changes to your database won't be lost even if the database server is temporarily offline.", Popup = "If you enable fail safe execution, and your database server is offline, SQL commands, that would make changes will be saved for later execution. When the database server becomes available, they will be executed automatically", TabPage = "Advanced", GroupBoxHidden=true, GroupBox = "SQL execution", Order=352)]
        public bool EnableFailSafeExecution { get; set; }

        /// <summary>
        /// Controls whether to drop and recreate the database connection after a failed SQL command.
        /// </summary>
        [DataMember, OzA_Form("ReconnectOnError", Label = "", LabelPosition = OzA.LabelPosition.Above, After="Reset database connection after error", Popup="If you enable this option Ozeki will try to disconnect/reconnect the database link in case it experiences an error", TabPage="Advanced", GroupBoxHidden=true, GroupBox="SQL execution", Order=353)]
        public bool ReconnectOnError { get; set; }

        /// <summary>
        /// Gets or sets the SQL command timeout in seconds
        /// </summary>
        [DataMember, OzA_Form("CommandTimeout", Label = "SQL timeout", TabPage = "Advanced", GroupBox = "SQL execution", Order=350, Description = "Specify the maximum time to wait for an SQL command to execute. Specify the value in seconds.", After = "seconds", CSSStyle = "width: 40px", InitParameters = new object[] { 0, 2147483647 })]
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Controls whether to preserve the provided static connection string, or generate one instead from the individual params.
        /// </summary>
        [DataMember, OzA_Form("UseConnectionStringAdvanced", Label = "", LabelPosition=OzA.LabelPosition.Above, After = "Use custom connection string", Type = typeof(OzGPC_CheckBox), GroupBox = "Custom connection string", TabPage = "Advanced", Order=351, GroupBoxHidden=true, Description = "If you enable this option the connection string provided here will be used to connect to your database.")]
        public bool UseConnectionStringAdvanced { get; set; }

        /// <summary>
        /// Contains a connection string to be used instead of generating one from the individual user provided params.
        /// </summary>
        [OzA_Form("ConnectionStringAdvanced", Label = "Connection string", CSSStyle = "width: 100%", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "", "", "", 10, 50, 340, false }, GroupBox = "Custom connection string", TabPage = "Advanced", Order=351, GroupBoxHidden=true)]
        public string ConnectionStringAdvanced { get; set; }

        /// <summary>
        /// Gets a connection string generated from the provided individual user parameters, or by returning the static provided advanced string
        /// </summary>
        [DataMember]
        public string ConnectionString
        {
            // Serialization reads this getter, so the stored value is whichever string is in
            // effect: the generated one, or the custom text when UseConnectionStringAdvanced is
            // true.
            get 
            {
                return GetConnectionString();
            }

            // ConnectionStringAdvanced has no DataMember of its own, so a deserialized
            // ConnectionString reaches it only through this setter. The setter never touches
            // UseConnectionStringAdvanced. On load the stored string takes effect only if that
            // flag is also true; otherwise ConnectionDetails keeps generating the string.
            set
            {
                ConnectionStringAdvanced = value;
            }
        }

        /// <summary>
        /// Gets a description of the configured database
        /// </summary>
        [OzA_List("Description")]
        public override string Description
        {
            get
            {
                // Produces text of the form "Type: <nice name of
                // ConnectionType>@Server=db;Pwd=***". It uses the masked string so the password
                // does not appear in lists.
                return "Type: " + OzA_NiceTypeName.Get(ConnectionType) + "@" + GetConnectionStringHiddenPassword();
            }
        }

        /// <summary>
        /// Controls whether to use the internal stopwatch
        /// </summary>
        [DataMember, OzA_Form("TimeLog", TabPage = "Advanced", Order=360, Type=typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Above, GroupBox = "Log level", GroupBoxHidden=true, After="Log SQL command execution times", Popup="You can operate a stopwatch to measure how long each database query takes")]
        public bool UseTimeLog { get; set; }

        /// <summary>
        /// True if the user wants to use manipulation statements in the log. False if not.
        /// </summary>
        [DataMember, OzA_Form("ManipulationCommandLog", TabPage = "Advanced", Order=361, Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.Above, GroupBox = "Log level", After = "Log SQL commands", Popup="Log INSERT, UPDATE and DELETE statements.")]
        public bool UseManipulationCommandLog { get; set; }

        /// <summary>
        /// True, if the user wants to use query statements in the log. False if not.
        /// </summary>
        [DataMember, OzA_Form("QueryCommandLog", TabPage = "Advanced", Order=362, Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.Above, GroupBox = "Log level", After = "Log SQL queries", Popup="Log SELECT statements.")]
        public bool UseQueryCommandLog { get; set; }

        /// <summary>
        /// Initializes a new instance of the OzConf_Database
        /// </summary>
        public OzConf_Database() {
            
            // Defaults: a 30 second command timeout and both SQL log flags on. UseTimeLog stays
            // false.
            this.CommandTimeout = 30;

            this.UseManipulationCommandLog = true;
            this.UseQueryCommandLog = true;

            // A base generator is created so ConnectionDetails is not null after construction.
            // Reporter constructors replace it with a generator for their own connection type.
            this.ConnectionDetails = new OzDatabaseConnectionStringGenerator();
        }

        /// <summary>
        /// Picks the source of the connection string. The generator is used unless the custom flag
        /// is set. When the flag is set, the custom text is returned even if it is null or empty.
        /// </summary>
        string GetConnectionString()
        {
            if (!this.UseConnectionStringAdvanced)
            {
                return this.ConnectionDetails.MakeConnectionString();
            }

            return this.ConnectionStringAdvanced;
        }

        static void loadKnownTypes()
        {
            // Collects every type derived from OzDatabaseConnectionStringGenerator across the
            // loaded assemblies. The array is shared by all instances for the life of the process.
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(
                 typeof(OzDatabaseConnectionStringGenerator), false);

        }

        /// <summary>
        /// Cached result returned by GetKnownTypes, written once by the static constructor.
        /// </summary>
        static Type[] _knownTypes;

        /// <summary>
        /// The static constructor runs before any member of the class is used, so _knownTypes is
        /// filled before the serializer asks for it.
        /// </summary>
        static OzConf_Database()
        {
            loadKnownTypes();
        }

        /// <summary>
        /// Returns a Type array containing the Types which are supported by this Connection class.
        /// </summary>
        [OzA_DoNotObfuscate]
        static Type[] GetKnownTypes()
        {
            // The serializer finds this static method through the name given in the KnownType
            // attribute and uses the returned types to resolve the runtime type of
            // ConnectionDetails.
            return _knownTypes;
        }

        /// <summary>
        /// Returns the connection string, but with the password obfuscated
        /// </summary>
        public string GetConnectionStringHiddenPassword()
        {
            try
            {
                // Splits on ';' into name=value items. Example: "Server=db;Uid=sa;Pwd=abc" gives
                // three items, and the third matches the password test.
                string[] items = Regex.Split(this.ConnectionString, ";");
                for (int i = 0; i < items.Length; i++)
                {
                    string item = items[i].Trim().ToLower();
                    // The key test ignores leading blanks and case, so " PWD=x" matches. Because
                    // of the break, only the first password item is masked.
                    if (item.StartsWith("password") || item.StartsWith("pwd"))
                    {
                        int iEq = items[i].IndexOf('=');
                        string property = items[i].Substring(0, iEq);
                        string val = items[i].Remove(0, iEq + 1);
                        // Every character of the value becomes '*', so the mask keeps the original
                        // length. Example: item "Pwd=abc" has iEq 3, property "Pwd" and value
                        // "abc", giving "Pwd=***". The joined result is then
                        // "Server=db;Uid=sa;Pwd=***".
                        items[i] = property + "=" + Regex.Replace(val, ".", "*");
                        break;
                    }
                }
                return string.Join(";", items);
            }
            catch (Exception)
            {
            }

            // Reached only when masking threw an exception. The connection string is then returned
            // as it is, unmasked.
            return this.ConnectionString;
        }

        /// <summary>        
        /// Boilerplate override to show the name of the item in super debugging
        /// </summary>
        public override string ToString()
        {
            // Returns Name, so debug output shows the configured name rather than the type.
            return Name;
        }

        /// <summary>
        /// Overriden so that we can compare two configurations, and determine when reconnection is necessary.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality rests only on Name. Null, or an object that is not an OzConf_C_Database,
            // gives false.
            if (obj == null)
            {
                return false;
            }
            OzConf_C_Database config = obj as OzConf_C_Database;
            if (config == null)
            {
                return false;
            }

            return (this.Name == config.Name);
        }

        /// <summary>
        /// Overriden to support calling Equals
        /// </summary>
        /// <returns>The hashcode</returns>
        public override int GetHashCode()
        {
            // Mixes the base hash, the generator's hash and CommandTimeout into one value.
            return CyneTraStrings.CombineHashCodes(new int[]{base.GetHashCode(), ConnectionDetails.GetHashCode(),
			    CommandTimeout.GetHashCode()});
        }

        /// <summary>
        /// Initializes the logs with sane default values.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // The base initialization runs first. After it, only a newly created config has
            // UseTimeLog forced to false; a loaded one keeps its stored value.
            base.InitLoadedOrCreated(createAction);
            if (createAction == OzCreateAction.Created)
            {
                this.UseTimeLog = false;
            }
        }

    }
}
