/*
 * Fetches OzML from a URL and runs it. OnStarted stores the context as InnerCommandContext, sends
 * a GoToNotification to Url and waits for the reply OzML. It parses the reply into a command queue
 * and hands that queue to a new OzCommandSetExecutor. It does not wait on the executor: it returns
 * Success right after Start and signals its own completion later, from the executor's OnCompleted
 * event. Errors and notifications from the fetched commands are routed through this command's own
 * handlers.
 */
using System.Collections.Generic;
using Ozeki.OzML.Notifications;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// The GoTo command requests the specified url (or the SQL query in case of sql ozml) and executes the OzML commands received from the url.
    /// </summary>
    [OzA_NiceTypeName("GoTo")]
    [OzA_Description("The GoTo command requests a specified URL <!--(or an SQL query in case of using SQL OzML)--> and executes the OzML commands received from the URL (or database).")]
    [OzA_Example(Title = "Simple example", Description = "Continues OzML commands from http://yourapp.com/.",
                 ExampleCode = 
                    "<?xml version=\"1.0\"?>\r\n" +
                    "<Response>\r\n" +
                    "    <GoTo>http://yourapp.com/</GoTo>\r\n" +
                    "</Response>")]
    [OzA_Example(Title = "Detailed example", Description = "You can put GoTo commands in an IVR to step to different menupoints.",
                 ExampleCode = 
                    "<?xml version=\"1.0\"?>\r\n" +
                    "<Response>\r\n" +
                    "    <UserInput timeout=\"10\" repeat=\"true\">\r\n" +
                    "        <InitialCommands>\r\n" +
                    "            <Speak>Welcome to the Ozeki 10 Phone System IVR.</Speak>\r\n" +
                    "            <Speak>To send an SMS, press 1.</Speak>\r\n" +
                    "            <Speak>To transfer the call to 101, press 2.</Speak>\r\n" +
                    "        </InitialCommands>\r\n" +
                    "        <Inputs>\r\n" +
                    "            <Input key=\"1\">\r\n" +
                    "                <GoTo>http://yourapp.com/press1.php</GoTo>\r\n" +
                    "            </Input>\r\n" +
                    "             <Input key=\"2\">\r\n" +
                    "                <GoTo>http://yourapp.com/press2.php</GoTo>\r\n" +
                    "            </Input>\r\n" +
                    "        </Inputs>\r\n" +
                    "    </UserInput>\r\n" +
                    "</Response>")]
    public class OzApi_Command_GoTo : OzApi_Command_Abstract
    {
        /// <summary>
        /// URL to request for an ozml.
        /// </summary>
        [OzA_Api_Param("Url", "URL to request for OzML content.", "http://yourapp.com/", true, true)]
        public string Url { get; set; }

        // Keeps the executor for the fetched commands referenced after OnStarted returns, while
        // those commands run.
        OzCommandSetExecutor _commandSetExecutor;

        private const string simpleExampleURI =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <GoTo>http://yourapp.com/</GoTo>\r\n" +
            "</Response>";
        // A variant of the simple example in which the GoTo text is an SQL query instead of a URL,
        // matching the SQL OzML case named in the class summary.
        private const string simpleExampleSQL =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <GoTo>SELECT text FROM table WHERE id='1'</GoTo>\r\n" +
            "</Response>";
        private const string detailedExample =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <UserInput timeout=\"10\" repeat=\"true\">\r\n" +
            "        <InitialCommands>\r\n" +
            "            <Speak>Welcome to the Ozeki 10 Phone System IVR.</Speak>\r\n" +
            "            <Speak>To send an SMS, press 1.</Speak>\r\n" +
            "            <Speak>To transfer the call to 101, press 2.</Speak>\r\n" +
            "        </InitialCommands>\r\n" +
            "        <Inputs>\r\n" +
            "            <Input key=\"1\">\r\n" +
            "                <GoTo>http://yourapp.com/press1.php</GoTo>\r\n" +
            "            </Input>\r\n" +
            "             <Input key=\"2\">\r\n" +
            "                <GoTo>http://yourapp.com/press2.php</GoTo>\r\n" +
            "            </Input>\r\n" +
            "        </Inputs>\r\n" +
            "    </UserInput>\r\n" +
            "</Response>";

        // Plain text listing the notification names whose OzML responses may contain GoTo.
        private const string usedInNotify =
            "GoTo command is used in OzML responses to these Api Extension Control notifications: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";


        /// <summary>
        /// Command name.
        /// </summary>
        public override string Name
        {
            get { return "GoTo"; }
        }

        /// <summary>
        /// Description of command.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Requests the specified URLs and executes the OzML commands received from the URL.";
            }
        }

        /// <summary>
        /// Request is not supported in this command.
        /// </summary>
        public override bool RequestSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Response command is supported.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return true; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// There is no specified responses for this command.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>()
                       {
                       };
            }
        }

        /// <summary>
        /// A category of command used in document generation.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        /// <summary>
        /// Called when the command started to process.
        /// </summary>
        /// <param name="context">Context of commands.</param>
        /// <returns>Result of command processing.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // A null context is refused before any notification is sent or any executor is built.
            if(context == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CommandContextError, "This command cannot be used here: " + Name);
            }
            InnerCommandContext = context;

            // No data is set on the notification. The destination URL is passed separately to
            // SendNotification.
            var goTo = new GoToNotification();

            // WARNING: When sending Notification, blocking function is called and this commant is de-synchronized with app.
            var responseOzml = SendNotification(goTo, Url);

            // Parse the resulting OzML and put the commands into a queue.
            var commandQueue = ParseOzML(responseOzml);
            // A null queue from ParseOzML ends the command with MissingOrInvalidParameter before
            // any executor is created. The text "URL did not contain OZML" takes the place of the
            // parameter name in the message.
            if (commandQueue == null)
                return new OzApi_CommandResultStandard
                    (
                        OzApi_ResponseCodes.MissingOrInvalidParameter,
                        string.Format("Missing or invalid parameter '{0}' for command '{1}'", "URL did not contain OZML",
                                      "GoTo")
                    );

            // The fetched commands receive the same context object as this command.
            _commandSetExecutor = new OzCommandSetExecutor(commandQueue, context);
            // GoTo reports completion only when the executor reports that the fetched commands are
            // done.
            _commandSetExecutor.OnCompleted += (s, e) => { OnCompleted(false); };
            _commandSetExecutor.OnError += (s1, e1) => { OnErrorOccured(e1.CommandResult, null); };
            // Nested notifications go out through this command's SendNotification, and the OzML
            // reply is put back into the event args for the inner command.
            _commandSetExecutor.OnNotification +=
                (s1, e1) => { e1.ResponseOzML = SendNotification(e1.Notification, e1.To); };

            // Unlike Foreach, OnStarted does not wait on the executor. Completion reaches this
            // command only through the OnCompleted handler above.
            _commandSetExecutor.Start();

            // retVal is always "Success" in this case.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }
    }
}
