/*
 * Holds the settings of the database autoreply application: the database connection to use, the
 * reply script as a file path and as inline text, the date format for timestamp placeholders, and
 * three character replacement rules for message values. The constructor fills in a sample script
 * and defaults, and the form attributes place each setting on a tab and group box. Only members
 * marked DataMember are stored, so the database connection is kept as its ID and looked up again
 * on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Configuration for the Database autoreply application
    /// </summary>
    [OzA_NiceTypeName("User Autoreply", ShortName = "Autoreply SQL")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [System.Runtime.Serialization.DataContract(Name = "OzConf_UserAutoreplyDatabase", Namespace = "Ozeki")]
    public class OzConf_UserAutoreplyDatabase : OzConf_ServicePeriod
    {

        /// <summary>
        /// Tab page and group box captions for the form attributes below.
        /// </summary>
        private const string TABPAGE_CONNECTION_INFORMATION = "Connection information";
        private const string GROUPBOX_CONNECTION = "Connection";
        private const string TABPAGE_AUTOREPLY_SCRIPT = "Autoreply script";
        private const string GROUPBOX_PREPARE_INCOMING_MESSAGES = "Prepare incoming messages";
        private const string TABPAGE_SERVICE_PERIOD = "Service period";
        private const string GROUPBOX_SERVICE_PERIOD = "Service period settings";
        /// <summary>
        /// Cache for DatabaseConnection. It is not serialized, so it starts empty after the
        /// settings are loaded and is filled from ConnectionID.
        /// </summary>
        private OzC_Database _databaseConnection;

        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("EmailConnection", Label = "Database connection", Type = typeof(OzGPC_ComboBoxDatabase), TabPage = "General", GroupBox = GROUPBOX_CONNECTION)]
        public OzC_Database DatabaseConnection
        {
            get
            {
                // On first read, finds the connection whose ID equals ConnectionID and keeps it. A
                // missing ID, or a connection that is not a database, gives null, and the lookup
                // is tried again on the next read. Once a connection is cached, changing
                // ConnectionID alone does not change the returned object.
                if (_databaseConnection == null)
                {
                    _databaseConnection = OzConnectionManager.Instance.Select().Where(item => item.ID == this.ConnectionID).FirstOrDefault() as OzC_Database;
                }
                return _databaseConnection;
            }
            set
            {
                // A non-null value also updates ConnectionID so the choice is stored. Null clears
                // the cache but leaves the stored ID, so the next read looks the old connection up
                // again.
                _databaseConnection = value;

                if (_databaseConnection == null) { return; }
                ConnectionID = _databaseConnection.ID;
            }
        }

        /// <summary>
        /// The stored key for the database connection; PerformConnect refuses to connect while it
        /// is null or empty.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ConnectionID { get; set; }

        /// <summary>
        /// Sample script in the format the parser reads: a condition line with a one-letter option
        /// followed by a regular expression, then SQL lines up to a blank line. Entries are tried
        /// top to bottom and only the first match runs, so the catch-all n.* entry has to stay last
        /// to leave the earlier entries reachable. The parser also accepts s, which it matches
        /// against the sender number like n.
        /// </summary>
        const string _defaultScript = @"###########################################################################
# Default script file for Autoreply configuraiton. This script
# is executed every time a new message is sent to the system 
# from a mobile phone
# 
# Entry:
#     One entry contains a single condition line that starts
#     with a condition option. The condition line is followed
#     by one or more action lines. Action lines contain SQL
#     commands. The entry is closed by an empty line  
#
# Condition options:
#     n - if the sender telephone number matches the pattern
#     m - it the message text matches the pattern
#     k - if the keyword matches the pattern. (The keyword is first word 
#         of the messages. The keyword is converted to uppercase)
#
# Action:
#     Each line contains an SQL command. Before the SQL commands: 
#     are executed on the database, the following words are replaced:
#     $originator - is replaced to the sender telephone number of the messages 
#     $sender - is replaced to the sender telephone number of the messages (an alias for originator)
#     $recipient - is replaced to the telephone number that received the message 
#     $receiver - is replaced to the telephone number that received the messages (an alias for recipient)
#     $messagedata - is replaced to the message text
#     $keyword - is replaced to the keyword in the message
#     $after - is replaced to the message the message text after the keyword in the message
#     $senttime - is replaced to the timestamp, that represents when the message was sent
#     $receivedtime - is replaced to the timestamp, that represents when the message was received
#     $messagetype - is replaced to the message type (in most cases this will be SMS:TEXT)
#     $id - is replaced to the unique string identifier of the message
#     $operator - is replaced to the name of the service provider connection that received the message
#     
# Response:
#     The SQL commands in the Action section can return one or more response messages. 
#     A response message is a row in the result set of the SQL select. A row in the result
#     set should contain the following columns:
#     recipient - The 1st column in the result set (Mandatory)
#     messageData - The 2nd column in the result set (Mandatory)
#     messageType - The 3rd column in the result set (Optional)
#     sender - The 4th column in the result set (Optional)
#     operatorNames - The 5th column in the result set (Optional)
#
# Comments:
#     The hashmark sign (#) marks a single line comment
###########################################################################

###########################################################################
#Condition: 
#    The sender number starts with +44
#Action: 
#    One SQL statement is specified. Before the statement
#    is executed the word '$sender' is resplaced to the
#    phone number of the person who sent the message to the
#    system.  
#

n^+44.*
SELECT '$sender',messagetext FROM defaultresponse 

###########################################################################
#Condition: 
#    The message startes with the keyword: RED
#Action: 
#    Two SQL statements are executed, the first one
#    updates a database table, the second one returns a
#    response message

k^RED
UPDATE stats SET incoming = incoming+1 WHERE keyword='RED'; 
SELECT '$sender',messagetext from defaultresponse where keyword='RED'

###########################################################################
#Condition: 
#    Message text contains the word ALERT
#Action: 
#    Many messages will be sent to the recipients stored in 
#    the alertrecipients database table

m.*ALERT.*
SELECT recipients,'Alert, somebody broke in!' FROM alertrecipients

###########################################################################
#Condition: 
#    All incoming messages (coming from any phone number)
#Action: 
#    Select a response based on keyword

n.*
SELECT '$sender',messagetext from keywordresponse where keyword='$keyword'
";

        /// <summary>
        /// Init runs on construction, so a new configuration already holds the sample script, the
        /// date format and the replacement rules.
        /// </summary>
        public OzConf_UserAutoreplyDatabase()
        {
            Init();
        }

        private void Init()
        {
            SQLReplyScript = _defaultScript;
            DefaultResponse = "Thank you for the message!";

            // Four-digit year, two-digit month and day, and a 24-hour clock, used for $senttime
            // and $receivedtime.
            DateFormatString = "yyyy-MM-dd HH:mm:ss";
            DefaultResponse = "Thank you for the message!";
            // The defaults double single quotes, double quotes and backslashes in message values
            // before they go into the SQL text, so a message saying it's is inserted as it''s.
            ReplaceCharacter1 = new KeyValuePair<string, string>("'", "''");
            ReplaceCharacter2 = new KeyValuePair<string, string>("\"", "\"\"");
            ReplaceCharacter3 = new KeyValuePair<string, string>("\\", "\\\\");
        }

        /// <summary>
        /// An invalid format string does not stop processing; the timestamp then falls back to its
        /// default text.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Date format string", TabPage = "General", GroupBox = "SQL advanced", LabelPosition = OzA.LabelPosition.Before_top_left, CSSLabel = "width: 140px", Description = "Specify the date format used to create the date value for the SQL statements. Formating information: <a href='http://www.smsdocs.example/index.php?owpn=227' target='_blank'>http://www.smsdocs.example/index.php?owpn=227</a>")]
        public string DateFormatString { get; set; }


        /// <summary>
        /// Checked by OzValidator_Path with the parameter true, and passed with SQLReplyScript to
        /// LoadScript when the application connects.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_Path), Parameters = new object[] { true })]
        [OzA_Form("SQL script file", TabPage = TABPAGE_AUTOREPLY_SCRIPT, GroupBox = "Autoreply SQL script", LabelPosition = OzA.LabelPosition.Before_top_left, Description = "The following file contains the SQL script to be executed when a message is received.")]
        public string SQLScriptFile { get; set; }


        /// <summary>
        /// Inline script, starting out as the sample script, handed to LoadScript together with
        /// SQLScriptFile.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("AutoReplyScript", Label = "Auto reply script", TabPage = TABPAGE_AUTOREPLY_SCRIPT, GroupBox = "Autoreply SQL script", Type = typeof(OzGPC_TextArea), LabelPosition = OzA.LabelPosition.Before_top_left, CSSStyle = "min-width: 330px; max-width: 400px; min-height: 100px; height: 220px; width: 330px;")]
        public string SQLReplyScript { get; set; }


        /// <summary>
        /// The three rules are applied in the order 1, 2, 3 to each message value inserted for a
        /// placeholder, and a rule with an empty replacement is skipped. Later rules see the output
        /// of earlier ones, so a later rule whose key appears in an earlier rule's replacement acts
        /// on it again.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ReplaceCharacter1", TabPage = TABPAGE_AUTOREPLY_SCRIPT, GroupBox = GROUPBOX_PREPARE_INCOMING_MESSAGES, Label = "Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" }, Description = "Sepcify the replacement rules used to prepare the SQL data.")]
        public KeyValuePair<string, string> ReplaceCharacter1 { get; set; }


        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ReplaceCharacter2", TabPage = TABPAGE_AUTOREPLY_SCRIPT, GroupBox = GROUPBOX_PREPARE_INCOMING_MESSAGES, Label = "Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter2 { get; set; }


        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ReplaceCharacter3", TabPage = TABPAGE_AUTOREPLY_SCRIPT, GroupBox = GROUPBOX_PREPARE_INCOMING_MESSAGES, Label = "Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter3 { get; set; }
    }
}
