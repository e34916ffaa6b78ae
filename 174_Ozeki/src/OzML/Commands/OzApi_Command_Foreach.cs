/*
 * Runs a block of OzML once for each element of a named array in the context, one element at a
 * time. For each element it writes the element into context variables (item, or item.PropertyName
 * for each public property), parses CommandXML into fresh command objects and runs them through a
 * new OzCommandSetExecutor. The calling thread then blocks on an AutoResetEvent until
 * CommandsCompleted, subscribed to that executor's OnCompleted, sets the event. After the last
 * element the command signals its own completion, so OnStarted returns only when the whole loop
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Reflection;


namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// A command to go through on the elements and items of an array which you can specify with the Array ID of it (empty arrays will be skipped).
    /// </summary>
    [OzA_NiceTypeName("Foreach")]
    [OzA_Description("The ForEach loop command is for going through on the elements and items of an array which you can specify with the Array ID of it.", Description1000 = "It is widely used as a Voicemail functionality when you would like to listen to all of your new or old messages and for example you would like to reach who was the sender of the message and when did it arrived.")]
    [OzA_Example(Title = "Simple example", Description = "It deletes all of your messages from the 'oldvoicemails' array.",
                 ExampleCode =
        "<Response>\r\n" +
        "    <ForEach source='sampleArray'>\r\n" +
        "        <speak>$item</speak>\r\n" +
        "    </ForEach>\r\n" +
        "</Response>")]
    [OzA_Example(Title = "Detailed Voicemail example", Description = "This speaks the 2 sentences between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes repeatedly with 5 second delay and scans the pressed numbers at the same time.<br>" +
                                                    " By pressing 1 the system will go through your voicemails array with the ForEach loop. You will be informed when your voicemail has been created and who was the caller. Then you will hear the record and the system will move this file into the old messages directory. That will be repeating until you have not listened to your last voicemail. If there is no more new messages the speak engine says: 'You have no more new messages'.",
        ExampleCode =
        "<Response>\r\n" +
        "    <UserInput repeat='true' digits='1'>\r\n" +
        "        <InitialCommands>\r\n" +
        "            <Speak>This is the voicemail of user $username</Speak>\r\n" +
        "            <Speak>To listen to your new messages, press 1.</Speak>\r\n" +
        "            <Delay>5</Delay>\r\n" +
        "        </InitialCommands>\r\n" +
        "        <Inputs>\r\n" +
        "            <Input key='1'>\r\n" +
        "                <ForEach source='voicemails'>\r\n" +
        "                    <Speak>This voicemail has been recorded at $item.date from $item.from</Speak>\r\n" +
        "                    <Play>$item.message</Play>\r\n" +
        "                    <MoveFile SourceFile='$item.message' TargetDirectory='$oldmessagepath'></MoveFile>\r\n" +
        "                </ForEach>\r\n" +
        "                <Speak>You have no new messages.</Speak>\r\n" +
        "            </Input>\r\n" +
        "        </Inputs>\r\n" +
        "    </UserInput>\r\n" +
        "</Response>")]
    internal class OzApi_Command_Foreach : OzApi_Command_Abstract
    {
        /// <summary>
        /// ID of array to iterate through (cannot be empty).
        /// </summary>
        [OzA_Api_Param("Source", "This is the ID of an array which we want to iterate in it.", "sampleArray", true, false)]
        public string Source { get; private set; }

        /// <summary>
        /// OzML to execute in order.
        /// </summary>
        public string CommandXML { get; set; }
        // Shared by OnStarted, which waits on it once per element, and CommandsCompleted, which
        // releases that wait. Because it resets automatically, each Set releases exactly one
        // WaitOne.
        private AutoResetEvent _autoResetEvent;      
        // Replaced on every iteration, so it holds only the executor for the current element.
        OzCommandSetExecutor _commandSetExecutor;
        private int _currentIndex;

        /// <summary>
        /// Name of command.
        /// </summary>
        public override string Name
        {
            get { return "Foreach"; }
        }

        /// <summary>
        /// A short description about the command. 
        /// </summary>
        public override string Description
        {
            get { return "It is for going through on the elements and items of an array which you can specify with the Array ID of it."; }
        }

        /// <summary>
        /// True if the command can be used in OzML requests (eg. GetOzML). False, otherwise.
        /// </summary>
        public override bool RequestSupported
        {
            get { return false; }
        }

        /// <summary>
        /// True if the command can be used in OzML responses (eg. PlayTTS). False, otherwise.
        /// </summary>
        public override bool ResponseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// True if the command requires a call related to it.
        /// </summary>
        public override bool NeedCall
        {
            get { return false; }
        }

        /// <summary>
        /// A list of result codes that may occur during execution of the command.
        /// Can be used to provide documentation for the API in run-time.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.MissingOrInvalidParameter }; }
        }

        /// <summary>
        /// Category of the command.
        /// </summary>
        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }

        // Created unsignalled, so the first WaitOne blocks until the first executor completes.
        public OzApi_Command_Foreach()
        {
            _autoResetEvent = new AutoResetEvent(false);
        }

        // Builds new command objects from the OzML text on every call, so each iteration gets its
        // own instances. The commandContext argument is not read.
        protected List<OzApi_Command> CreateCommands(string ozML, OzApi_Context commandContext)
        {

            OzApi_CommandResultStandard cr;
            // Malformed OzML makes XElement.Parse throw. Nothing here catches it, so the exception
            // leaves OnStarted.
            XElement root = XElement.Parse(ozML);

            // A root element without child elements gives an empty command list.
            if (!root.HasElements)
            {
                return new List<OzApi_Command>();
            }

            List<OzApi_Command> commandsInXML = new List<OzApi_Command>();

            // Each direct child element becomes one command, in document order.
            foreach (XElement element in root.Elements())
            {
                OzApi_Command command = OzApi_Commands.Instance.CreateCommand(element, out cr);
                commandsInXML.Add(command);
            }

            return new List<OzApi_Command>(commandsInXML);
        }

        /// <summary>
        /// Called when the command is started.
        /// </summary>
        /// <param name="context">Context of command.</param>
        /// <returns>Result of the execution of this command.</returns>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Get the array.
            List<object> arrayToIterate = context.GetArray(Source);

            // An unknown array ID fails the command. An existing but empty array skips the loop
            // and goes straight to completion.
            if (arrayToIterate == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter);
            }

            // With no body there is nothing to run, so Success is returned at once without
            // iterating.
            if (CommandXML == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
            }

            foreach (var item in arrayToIterate)
            {
                // The variables are written into the shared context before this element's commands
                // run, overwriting the values from the previous element.
                SetContextVariables(item, context);
                var commandList = CreateCommands(CommandXML, context);
                _commandSetExecutor = new OzCommandSetExecutor(commandList, context);
                _commandSetExecutor.OnCompleted += CommandsCompleted;
                // Errors from inner commands are passed on to this command's own error handler,
                // together with the failing result.
                _commandSetExecutor.OnError += (s1, e1) => { OnErrorOccured(e1.CommandResult, null); };
                // Notifications from inner commands go out through this command's
                // SendNotification, and the OzML reply is written back into the event args for the
                // inner command.
                _commandSetExecutor.OnNotification += (s1, e1) => { e1.ResponseOzML = SendNotification(e1.Notification, e1.To); };

                _commandSetExecutor.Start();
                // Blocks this thread until CommandsCompleted sets the event, which keeps the
                // iterations strictly one after another.
                _autoResetEvent.WaitOne();
            }
            // Reached only after the commands for every element have completed.
            OnCompleted(false);

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }

        private void CommandsCompleted(object sender, CommandResultEventArgs e)
        {
            // Releases the WaitOne in OnStarted so the loop can move on to the next element.
            _autoResetEvent.Set();
        }

        private void SetContextVariables(object item, OzApi_Context context)
        {
            // A string element is stored whole under the name item. Any other type is split into
            // one variable per public property.
            if (item is string)
            {
                context.SetVar("item", item.ToString());
                return;
            }
            // Reflection reads every public instance property. Convert.ToString turns a null
            // property value into an empty string. For example, an element with Date and From
            // properties sets item.Date and item.From.
            PropertyInfo[] properties = item.GetType().GetProperties();
            foreach (var prop in properties)
            {
                context.SetVar("item." + prop.Name, Convert.ToString(prop.GetValue(item, null)));
            }
        }
    }
}
