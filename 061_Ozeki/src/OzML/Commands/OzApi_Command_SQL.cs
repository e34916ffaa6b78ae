/*
 * Implements the SQL OzML command. When started inside a database calls extension, it runs the Sql
 * query over that extension's connection and takes the first column of the first row as OzML. It
 * parses that text and runs the resulting commands through a command set executor. The executor's
 * completion, errors and notifications are relayed to this command, so its real outcome arrives
 * after the OK that OnStarted returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.OzML;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("SQL")]
    [OzA_Description("The SQL command executes an SQL Query and executes the OzML commands received from the database.")]
    [OzA_Example(
            Title = "Simple example",
            Description = "Continues OzML commands from http://yourapp.com/.",
            ExampleCode = simpleExampleSQL)]

    public class OzApi_Command_SQL : OzApi_Command_Abstract
    {
        /// <summary>
        /// Set in OnStarted and kept as a field so the executor outlives the call that starts it.
        /// </summary>
        OzCommandSetExecutor _commandSetExecutor;

        [OzA_Api_Param("Sql", "SQL to request for OzML content.", "SELECT ozml FROM mytable", true, true)]
        public string Sql { get; set; }


        public override string Name
        {
            get { return "SQL"; }
        }

        public override string Description
        {
            get { return "Runs the SQL script and executes the OzML commands received from the Query."; }
        }

        public override bool RequestSupported
        {
            get { return false; }
        }

        public override bool ResponseSupported
        {
            get { return true; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>(); }
        }

        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        private const string simpleExampleSQL =
@"<?xml version=""1.0""?>
<Response>
    <SQL>SELECT text FROM table WHERE id='1'</SQL>
</Response>";

        /// <summary>
        /// A null context is rejected as an invalid situation, and a user that is not
        /// OzC_DatabaseCalls as an invalid parameter. An empty query result only logs a warning and
        /// still returns OK, with nothing executed.
        /// </summary>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            if (context == null)
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidSituation, "This command cannot be used here: " + this.Name);

            InnerCommandContext = context;

            OzC_DatabaseCalls c = context.User as OzC_DatabaseCalls;
            if (c == null)
            {
                string sVar = "The SQL command can only be called by an Database Calls extension";
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, String.Format("Missing or invalid parameter '{0}' for command '{1}'", sVar, "SQL"));
            }

            string OzML = executeSQLScript(c, Sql);
            if (String.IsNullOrEmpty(OzML))
            {
                string sError = "The SQL query did not return an OzML.";
                OzLogger.Log(c.LogSource, LogLevel.Warn, sError);
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
            }

            // A null parse result yields InvalidParameter instead of an empty run.
            List<OzApi_Command> commands = ParseOzML(OzML);
            if (commands == null)
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, String.Format("Missing or invalid parameter '{0}' for command '{1}'", "SQL query did not return an OZML", "SQL"));

            // The handlers are attached before Start, so events raised once it runs reach this
            // command; replies to notifications are written back into e1.ResponseOzML.
            _commandSetExecutor = new OzCommandSetExecutor(commands, context);

            _commandSetExecutor.OnCompleted += (s1, e1) =>
            {
                OnCompleted(false);
            };

            _commandSetExecutor.OnError += (s1, e1) =>
            {
                OnErrorOccured(e1.CommandResult, null);
            };

            _commandSetExecutor.OnNotification += (s1, e1) =>
            {
                e1.ResponseOzML = SendNotification(e1.Notification, e1.To);
            };

            _commandSetExecutor.Start();

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
        }

        /// <summary>
        /// Returns the first column of the first row as OzML text. It returns null when the command
        /// is empty, the query fails, no rows come back, or anything throws; the empty-command and
        /// exception paths log here, and the caller logs the rest.
        /// </summary>
        string executeSQLScript(OzC_DatabaseCalls c, string SQLCommand)
        {
            try
            {
                if (string.IsNullOrEmpty(SQLCommand))
                {
                    OzLogger.Log(c.LogSource, LogLevel.Notice, "Cannot execute SQL command. The command seems to be empty.");
                    return null;
                }

                OzSQLCommand command = OzC_Database.CreateSQLCommand(SQLCommand);
                command.LogSource = c.LogSource;

                OzSQLCommand result = c.DbConn.ExecuteAndWait(command);
                // With two rows returned, only the first row's first value is used and the rest
                // are ignored.
                if (result.IsSuccess == true && result.Results.Length > 0)
                    return result.Results[0][0];
                return null;
            }
            catch (Exception e)
            {
                OzLogger.Log(c.LogSource, LogLevel.Warn, "Error during execution sql command: " + SQLCommand + ". " + e.Message);
                return null;
            }

        }
    }
}
