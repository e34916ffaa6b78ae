/*
 * Defines the database error and information codes and a message template for each, on top of
 * OzErrorLog. Codes 6000 to 6019 count as errors and codes from 6020 upward as information; no
 * code counts as a warning. Callers pass a code with key/value pairs to Report, and the bracketed
 * names in the templates, such as [MSG] and [CONNSTRING], are those keys.
 */
using CyneTra;

namespace ozDatabase
{
    public class ozError : OzErrorLog
    {
        /// <summary>
        /// Lower bound of the error range; IsError pairs it with INFO_BASE as the exclusive upper
        /// bound.
        /// </summary>
        private const int ERROR_BASE = 6000;
        public const int ERROR_CONNECTION_ERROR = 6001;
        public const int ERROR_CANNOT_DISCONNECT = 6002;
        public const int ERROR_CANNOT_EXECUTE_SQL = 6003;
        public const int ERROR_SQLLOGGER_CANNOTDELETE_QUEUEFILE = 6004;
        public const int ERROR_SQLLOGGER_CANNOTWRITE_QUEUEFILE = 6005;
        public const int ERROR_SQLLOGGER_CANNOTREAD_QUEUEFILE = 6006;
        public const int SQL_IDDUPLICATE = 6007;
        public const int SQL_IDNOTFOUND = 6008;
        public const int SQL_EXECERROR = 6009;
        /// <summary>
        /// Start of the information range; any code from here upward satisfies IsInfo.
        /// </summary>
        private const int INFO_BASE = 6020;
        public const int INFO_CONNECTING = 6021;
        public const int INFO_CONNECTION_SUCCESSFUL = 6022;
        public const int INFO_DISCONNECTED = 6023;
        public const int INFO_USER_TCP_REGISTERED = 6024;
        public const int INFO_USER_TCP_UNREGISTERED = 6025;
        public const int INFO_SQLLOGGER_DB_RECONNECTINPROGRESS = 6026;
        public const int INFO_SQL_QUERY = 6027;
        public const int INFO_SQL_DISCONNECTED = 6028;


        public ozError(OzLogger defaultLogger) : base (defaultLogger) {}



        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case INFO_CONNECTING:
                    return "Connecting to database [CONNTYPE], [CONNSTRING].";
                case INFO_CONNECTION_SUCCESSFUL:
                    return "Database connection successful.";
                case ERROR_CONNECTION_ERROR:
                    return "Database connection error: [MSG]. [CONNSTRING]";
                case INFO_DISCONNECTED:
                    return "Disconnected from database";
                case ERROR_CANNOT_DISCONNECT:
                    return "Cannot disconnect from database: [MSG]. [CONNSTRING]";
                case ERROR_CANNOT_EXECUTE_SQL:
                    return "Cannot execute SQL command. [MSG]. SQL command: [SQL] ";
                case INFO_SQLLOGGER_DB_RECONNECTINPROGRESS:
                    return "Will try to reconnect to database in [INTERVAL] seconds.";
                case ERROR_SQLLOGGER_CANNOTDELETE_QUEUEFILE:
                    return "Cannot delete SQL queue file [FILENAME]. [MSG]";
                case ERROR_SQLLOGGER_CANNOTWRITE_QUEUEFILE:
                    return "Cannot write SQL queue file [FILENAME]. [MSG]";
                case ERROR_SQLLOGGER_CANNOTREAD_QUEUEFILE:
                    return "Cannot read SQL queue file [FILENAME]. [MSG]";
                case INFO_SQL_QUERY:
                    return "[SQL]";
                case SQL_IDDUPLICATE: 
                    return "Error in database: duplicate ids ([ID]). SQL Command: [COMMAND]";
                case SQL_IDNOTFOUND:
                    return "Error in database: id ([ID]) not found. SQL Command: [COMMAND]";
                case SQL_EXECERROR:
                    return "Cannot execute SQL query. [REASON]. Query: [SQL] ";
                case INFO_SQL_DISCONNECTED:
                    return "Database connection closed.";
                // Codes without a template, such as INFO_USER_TCP_REGISTERED, get an empty string.
                default:
                    return "";
            }
        }

        public override bool IsError(int errorCode)
        {
            // Example: 6003 lies in [6000, 6020) and is an error, while 6027 is not.
            if ((errorCode >= ERROR_BASE) && (errorCode < INFO_BASE))
                return true;
            else 
                return false;
        }

        public override bool IsWarning(int errorCode)
        {
            return false;
        }
        
        public override bool IsInfo(int errorCode)
        {
            // There is no upper bound: any code of 6020 or more, including codes this class does
            // not list, counts as information.
            if (errorCode >= INFO_BASE)
                return true;
            else
                return false;
        }
    }

}
