/*
 * Authenticates a username and password by putting them into a configurable SQL query and running
 * it on a chosen database connection; the login succeeds when the query returns at least one row.
 * Only the connection's ID is serialized, and the connection object is looked up from the
 * connection manager the first time it is needed. Both construction and deserialization call Init,
 * which makes the provider a member of the "Database users" group. Every outcome of DoAuthenticate
 * is passed to CallOnAuthenticationResult and also returned.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzAddressBook_SQL.svg", Mini16x16 = "OzDatabaseConnection_Mini.svg")]
    [OzA_FormHeader(DescriptionLabel = @"You can use a Database Server to authenticate users. Usernames and passwords can be verified using SQL queries.")]
    [OzA_NiceTypeName("Database Authentication", ShortName = "Database")]
    [DataContract(Namespace = "Ozeki", Name = "OzAuthentication_Database")]
    public class OzAuthenticationProviderDatabase : OzAuthenticationProvider
    {
        /// <summary>
        /// Cached connection object, resolved from DatabaseConenction_ID by the getter. It stays
        /// null until the property is first read or set.
        /// </summary>
        private OzC_Database _databaseConnection = null;
        public OzAuthenticationProviderDatabase() : base()
        {
            // Default query. DoAuthenticate replaces the ${password} and ${username} placeholders
            // with the escaped request values.
            Query = "SELECT * FROM user WHERE Password = PASSWORD(\"${password}\") and User=\"${username}\";";
            Init();
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            // The deserialization path runs Init as well, so a restored provider also ends up in
            // the group.
            Init();
        }

        private void Init()
        {
            OzUserGroup group = OzUserGroupManager.Instance.FindOrCreateGroup("Database users", true);
            // Init runs from both the constructor and OnDeserialized, and this check keeps the
            // group from being added twice.
            if (!Groups.ContainsKey(group.ID))
                Groups.Add(group);
        }

        /// <summary>
        /// Only this ID is persisted. The DatabaseConnection getter turns it back into a connection
        /// object.
        /// </summary>
        [DataMember]
        public string DatabaseConenction_ID
        {
            get;
            private set;
        }

        [OzA_Form("Database",Type = typeof(OzGPC_ComboBoxDatabase), 
            TabPage = "General", GroupBox = "Query",
            Description = "Please select the database you wish to use, and provide the SQL query to execute. \r\n        If the following query returns at least one row, the username/password will be accepted.", Order = 2)]
        public OzC_Database DatabaseConnection
        {
            get
            {
                if (_databaseConnection == null)
                {
                    // First throws if no managed connection has this ID. The as cast yields null
                    // if the match is not an OzC_Database, and the getter then tries the lookup
                    // again on its next call.
                    _databaseConnection = OzConnectionManager.Instance.Select().Where(item => item.ID == DatabaseConenction_ID).First() as OzC_Database;
                }
                return _databaseConnection;
            }
            set
            {
                _databaseConnection = value;
                // Setting null clears the cache but keeps the old ID, so the next read looks up
                // the connection by that ID again.
                if (_databaseConnection != null)
                {
                    DatabaseConenction_ID = _databaseConnection.ID;
                }
                CallOnPropertyChanged("Database");
            }
        }

        [DataMember]
        [OzA_Form("Query", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, Label =
            "Query", Order = 3, GroupBox = "Query", TabPage = "General", CSSStyle = "width: 300px; height: 100px;")]
        public string Query { get; set; }

        protected override string GetDescription()
        {
            // The query text serves as the provider's description.
            return Query;
        }

        /// <summary>
        /// Convert the content to a human readable string
        /// </summary>
        /// <returns>A string representing this instance</returns>
        public override string ToString()
        {
            return "Database authentication provider with " + Query;
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {

            // A ConnectionState of zero is treated as not connected, as the log text says. The
            // request fails with an empty message and no query is run.
            if (DatabaseConnection == null || DatabaseConnection.ConnectionState == 0)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "The database is not connected. Please enable startup connection before using database authentication!");
                OzAuthenticationResult result_connection_not_OK=new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "");
                CallOnAuthenticationResult(result_connection_not_OK);
              
                return result_connection_not_OK;
            }

            // Both values pass through CyneTraStrings.SQLEscape, and every occurrence of each
            // placeholder is replaced. For example, user "bob" with the default query produces
            // ...and User="bob";.
            string query = Query.Replace("${username}", CyneTraStrings.SQLEscape(request.Username)).Replace("${password}", CyneTraStrings.SQLEscape(request.Password));
            try
            {
                // check the authentication
                OzSQLCommand cmd = DatabaseConnection.ExecuteAndWait(query);
                // Only the row count matters here; the row contents are never read.
                if (cmd.IsSuccess == true && cmd.Results.Length > 0)
                {
                    // return that we authenticated him
                    OzAuthenticationResult result = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                    CallOnAuthenticationResult(result);
                    return result;
                }
                else
                {
                    // A failed query and a query that matches no rows produce the same status and
                    // message.
                    OzLogger.Log(M.LogSource, LogLevel.Warning, "Invalid query or result count is zero.");
                    OzAuthenticationResult result_invalid= new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid query or result count is zero.");
                    CallOnAuthenticationResult(result_invalid);
                    return result_invalid ;
                }
            }
            catch (Exception e)
            {
                // Any exception from running the query ends here. The full stack trace goes to the
                // log, while only e.Message goes into the result.
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "An exception occured during database authentication. " + e.Message + " " + e.StackTrace);
                OzAuthenticationResult result_error=new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, e.Message);
                CallOnAuthenticationResult(result_error);
                return result_error;
            }
            

        }

    }
}
