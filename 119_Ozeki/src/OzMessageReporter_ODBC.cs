/*
 * Reports messages into any database reached through ODBC. The constructor switches the inherited
 * config to the ODBC connection type and an ODBC connection string generator. InitLoadedOrCreated
 * then sets Config.DBType to OzC_Database_ODBC before the base initialization runs. The rest of
 * the reporting behaviour comes from OzMessageReporter_Database. GetSampleTable returns a CREATE
 * TABLE script whose column names match the placeholders in the default SQL templates.
 */
using System;
using System.Data.Odbc;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Reporting connection which uses the ODBC protocol to create reports in an ODBC compatible database.
    /// </summary>
    [OzA_NiceTypeName("ODBC reporting", ShortName = "ODBC", LCFrist="ODBC"), OzA_Icon("OzDatabaseConnection_ODBC.svg", Mini16x16 = "OzDatabaseConnection_ODBCMini.svg")]
    [OzA_Description("The ODBC reporting connection can be used to save a copy of each SMS messages that goes through the system into an ODBC database. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your ODBC connection for reporting")]
    [DataContract(Name = "OzMessageReporter_ODBC", Namespace = "Ozeki")]
    public class OzMessageReporter_ODBC : OzMessageReporter_Database
    {
        #region Configuration

        /// <summary>
        /// Initializes a new instance of the OzMessageReporter_ODBC class.
        /// </summary>
        public OzMessageReporter_ODBC()
        {
            // Replaces the base generator created by OzConf_Database, so the ODBC generator builds
            // the connection string and is what gets serialized.
            Config.DB.ConnectionType = OzDatabaseConnectionType.ODBC;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_ODBC();
        }

        #endregion Configuration

        #region Session management

        /// <summary>
        /// Initializes this object.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // DBType is assigned before calling base, so base initialization already sees the ODBC
            // database type for both loaded and new reporters.
            Config.DBType = typeof(OzC_Database_ODBC);
            base.InitLoadedOrCreated(createAction);
        }

        #endregion Session management

        #region Samples to help the client

        /// <summary>
        /// Returns a string that contains a sample database table to be used by this database connection.
        /// </summary>
        protected override string GetSampleTable()
        {
            string line;

            // The script starts with a line break and puts one column per line.
            line = Environment.NewLine;
            line += "CREATE TABLE messagereport" + Environment.NewLine;
            line += "(" + Environment.NewLine;
            // auto_increment, the inline INDEX clause and "charset = utf8" follow MySQL syntax, so
            // the script is ready to run on MySQL as written.
            line += "    logid int not null auto_increment primary key," + Environment.NewLine;
            // Column names match the default templates, for example messageid, status and
            // pducount. Length limits are 64 characters for ids and addresses, 256 for the
            // reference, and 1024 for the message text and status messages.
            line += "    messageid varchar(64)," + Environment.NewLine;
            line += "    fromconnection varchar(64)," + Environment.NewLine;
            line += "    fromaddress varchar(64)," + Environment.NewLine;
            line += "    requestedconnection varchar(64)," + Environment.NewLine;
            line += "    toconnection varchar(64)," + Environment.NewLine;
            line += "    toaddress varchar(64)," + Environment.NewLine;
            line += "    messagetext varchar(1024)," + Environment.NewLine;
            line += "    route varchar(64)," + Environment.NewLine;
            line += "    datecreated datetime," + Environment.NewLine;
            line += "    datedeliverytoconnectionsuccess datetime," + Environment.NewLine;
            line += "    datedeliverytoconnectionfailed datetime," + Environment.NewLine;
            line += "    deliverytoconnectionreference varchar(256)," + Environment.NewLine;
            line += "    deliverytoconnectionstatusmessage varchar(1024)," + Environment.NewLine;
            line += "    datedeliverytorecipientsuccess datetime," + Environment.NewLine;
            line += "    datedeliverytorecipientfailed datetime," + Environment.NewLine;
            line += "    deliverytorecipientstatusmessage varchar(1024)," + Environment.NewLine;
            line += "    status varchar(64)," + Environment.NewLine;
            line += "    pducount int," + Environment.NewLine;
            // Index on messageid, the column every default UPDATE uses in its WHERE clause.
            line += "    INDEX(messageid)" + Environment.NewLine;
            line += ") charset = utf8;" + Environment.NewLine;

            return line;
        }

        #endregion Samples to help the client
    }
}
