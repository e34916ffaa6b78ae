/*
 * Runs, during an IVR call, an OzML command that waits for an incoming message. The message must
 * match a connection filter and an optional address filter, and the command then runs one of up to
 * three nested command blocks. The XElement constructor parses the Execute, OnMessage and
 * OnTimeout child nodes into _commandsByMsgState, keyed by lower-case name. OnStarted subscribes
 * to the IVR extension's message event and runs the Execute block first; the timeout timer starts
 * only when that block finishes, or at once when there is no such block. A matching message stops
 * the timer, stores five context variables and runs OnMessage, while an elapsed timer runs
 * OnTimeout instead. Both paths end in Unsubscribe, which detaches the message handler and reports
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Xml.Linq;
using Ozeki.PBX;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Command for waiting and processing messages.
    /// </summary>
    [OzA_NiceTypeName("WaitForMsg")]
    [OzA_Description("Waits for a message from a specified address and saves its content into a variable.",
        Description100 = "This command supports 3 states: Execute, OnMessage and OnTimeout. The commands placed "
        + "between 'Execute' nodes are executed when the execution of the WaitForMsg command begins. If there is "
        + "an incoming message from the specified connection and address, the commands between 'OnMessage' nodes "
        + "will be executed. At the same time 4 new variables will be set. These are the following: "
        + "FromConnection, FromAddress, ToConnection, ToAddress and the Text containing the message text. So you "
        + "can refer to these variables. If there is no incoming message that meets the conditions within "
        + "the time specified in 'Timeout' attribute, the commands between 'OnTimeout' nodes will be executed. "
        + "In this case the 'OnMessage' will not be executed.",
        Description1000 = "If you not specify the 'FromAddress' attribute, the system will accept any message "
        + "from the specified connection.")]
    [OzA_Example(Title = "Simple example",
        Description = "This is a simple example about how to wait for a message from 'admin@localhost' "
        + "and read its content to the caller.",
        ExampleCode = simpleExample)]
    [OzA_Example(Title = "Detailed example",
        Description = "This example shows the full capability of the WaitForMsg command. When the WaitForMsg "
        +"command is executed, the Speak commands runs first. If the message is received, the system will read "
        +"it to the caller. If there is no incoming message from 'admin@localhost' within 60 seconds, "
        +"the system executes the Speak command between the 'OnTimeout' nodes and then the call ends.",
        ExampleCode = adminExample)]
    [OzA_Example(Title = "Email example",
        Description = "It waits for a message from 'gmail_client_1@localhost'. If the email coming from "
        +"'your_email@mail.com', the email content will be saved in the 'Text' variable. After that the "
        +"message will be read to the caller. If there is no incoming message from 'gmail_client_1', or "
        +"if yes but not from 'your_email@mail.com' within 2 minutes, the call will end.",
        ExampleCode = emailExample)]
    public class OzApi_Command_WaitForMsg: OzApi_Command_Abstract
    {
        // Compared with message.FromConnection by exact, case-sensitive string equality; a null or
        // whitespace value turns this filter off in OnMessageDeliveryTaskReceived.
        [OzA_Api_Param("FromConnection", "The connection name where we expected the message from.", "gmail_client_1@localhost", true, false)]
        public string FromConnection { get; set; }
        // Optional filter on message.FromAddress; when it is null or whitespace, any sender
        // address on a matching connection is accepted.
        [OzA_Api_Param("FromAddress", "The address where we expected the message from.", "your_email@mail.com", false, false)]
        public string FromAddress { get; set; }
        // Read in seconds by StartTimer, which overwrites any value below 1 with 90, so after the
        // first start the property itself holds 90 rather than the value that was parsed.
        [OzA_Api_Param("Timeout", "Specifies how many seconds the system waits for the message. If there is no incoming message from the specified connection within the specified time, the call ends. The default value is 90 seconds.", "90", false, false)]
        public int Timeout { get; set; }

        // Single-shot timer that is null while no countdown is running; StopTimer disposes it and
        // sets it back to null, so StopTimer can safely be called more than once.
        private Timer _timeOutTimer;
        // Set before OnMessage runs, so Execute_OnCompleted skips starting the timer when a
        // matching message arrived while the Execute block was still running.
        private bool _messageReceived;
        // Captured in OnStarted; every nested block's executor shares it, so variables written
        // here are visible to those commands.
        private OzApi_ContextPbx _context;
        // The IVR extension whose OnMessageDeliveryTaskReceived event supplies messages;
        // Unsubscribe detaches from it again.
        private OzC_PbxExtension_Ivr _user;
        // Sample OzML referenced by the OzA_Example attributes; these strings must stay const
        // because attribute arguments have to be compile-time constants.
        private const string simpleExample = "<Response>\r\n  "
            + "<WaitForMsg FromConnection='admin@localhost'/>\r\n  "
            + "<Speak>Text</Speak>\r\n"
            + "</Response>";
        private const string adminExample = 
            "<Response>\r\n  "
            + "<WaitForMsg FromConnection='admin@localhost' Timeout='60'>\r\n    "
            + "<Execute>\r\n      <Speak>Waiting for a message from 'admin@localhost'.</Speak>\r\n    </Execute>\r\n    "
            + "<OnMessage>\r\n      <Speak>Message received from $FromConnection</Speak>\r\n      "
            + "<Speak>The message is as follows: $Text</Speak>\r\n    </OnMessage>\r\n    "
            + "<OnTimeout>\r\n      <Speak>Time out.</Speak>\r\n    </OnTimeout>\r\n  "
            + "</WaitForMsg>\r\n"
            + "</Response>";
        private const string emailExample = "<Response>\r\n  "
            + "<WaitForMsg FromConnection='gmail_client_1@localhost' FromAddress='your_email@mail.com' Timeout='120'>\r\n    "
            + "<Execute>\r\n      <Speak>Waiting for an email message from 'your_email@mail.com'.</Speak>\r\n    </Execute>\r\n    "
            + "<OnMessage>\r\n      <Speak>Message received from $FromAddress</Speak>\r\n      "
            + "<Speak>The message is as follows: $Text</Speak>\r\n    </OnMessage>\r\n  "
            + "</WaitForMsg>\r\n"
            + "</Response>";

        // Maps a lower-case block name ("execute", "onmessage", "ontimeout") to its parsed
        // commands; an absent key means that block was not added, and the handlers then take their
        // no-block branch. Only the XElement constructor creates this dictionary.
        private Dictionary<string, List<OzApi_Command>> _commandsByMsgState;

        public OzApi_Command_WaitForMsg()
        {
            
        }

        // Creates the block map from the command's own XML element; parsing errors are raised
        // through OnErrorOccured and leave the map empty.
        public OzApi_Command_WaitForMsg(XElement commandsByCallStateXML)
        {
            _commandsByMsgState = new Dictionary<string, List<OzApi_Command>>();
            init(commandsByCallStateXML);
        }

        public override string Name
        {
            get { return "WaitForMsg"; }
        }

        public override string Description
        {
            get { return "Waits for a message from a specified connection and saves its content into a variable."; }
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
            get
            {
                return new List<OzApi_ResponseCodes>();
            }
        }

        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.ThirdPartyCallControl; }
        }

        // Builds each child element of one block into a command through the shared OzApi_Commands
        // registry, keeping document order. A null or childless block gives an empty list. If any
        // child fails to build, its error is raised and an empty list is returned, so the commands
        // already built are discarded and one bad child voids the whole block.
        protected List<OzApi_Command> CreateCommands(XElement cmdGroup)
        {
            if (cmdGroup == null || !cmdGroup.HasElements)
            {
                return new List<OzApi_Command>();
            }
            var children = cmdGroup.Elements();
            var commands = new List<OzApi_Command>(children.Count());
            foreach (var element in children)
            {
                OzApi_Command unit;
                OzApi_CommandResultStandard error = null;
                unit = OzApi_Commands.Instance.CreateCommand(element, out error);
                if (unit == null)
                {
                    OnErrorOccured(error);
                    return new List<OzApi_Command>();
                }
                commands.Add(unit);
            }
            return commands;
        }

        // Needs a PBX context with a call and an IVR extension as user; otherwise it returns
        // Command_DoesNot_Exist without subscribing to anything. On success it returns Ok at once,
        // and the rest of the command runs later through event handlers until Unsubscribe calls
        // OnCompleted.
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            _context = contextInput as OzApi_ContextPbx;
            _user = contextInput.User as OzC_PbxExtension_Ivr;
            if (_context == null || _context.Call == null || _user == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Command_DoesNot_Exist, "This command cannot be used here: " + Name);
            }
            OzLogger.Log(_context.User.LogSource, LogLevel.DEBUG, string.Format("{0} - Waiting for message from {1}", _context, FromConnection));
            // Reset before subscribing, so a flag left over from an earlier run cannot stop the
            // timer from starting.
            _messageReceived = false;
            // Subscribing before Execute starts means a message that arrives while the Execute
            // block is still running is caught as well.
            _user.OnMessageDeliveryTaskReceived += OnMessageDeliveryTaskReceived;
            List<OzApi_Command> commands;
            // With an Execute block, the timer starts only from Execute_OnCompleted, so Timeout is
            // counted from the end of that block and not from OnStarted.
            if (_commandsByMsgState.TryGetValue("execute", out commands))
            {
                var executor = SetExecutor(commands);
                executor.OnCompleted += Execute_OnCompleted;
                executor.Start();
            }
            else
            {
                StartTimer();
            }
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok, Name);
        }

        // A message that does not match the connection or address filter is ignored and the
        // wait continues.
        private void OnMessageDeliveryTaskReceived(object sender, OzEventArgs<OzMessageDeliveryTask> e)
        {
            var message = e.Item.Message;
            if (!string.IsNullOrWhiteSpace(FromConnection) && !message.FromConnection.Equals(FromConnection))
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(FromAddress) && !message.FromAddress.Equals(FromAddress))
            {
                return;
            }
            _messageReceived = true;
            // The five variables are written before OnMessage runs, so its commands can refer to
            // them, as $FromConnection and $Text do in the examples.
            _context.SetVar("FromConnection", message.FromConnection);
            _context.SetVar("FromAddress", message.FromAddress);
            _context.SetVar("ToConnection", message.ToConnection);
            _context.SetVar("ToAddress", message.ToAddress);
            _context.SetVar("Text", message.Text);
            List<OzApi_Command> commands;
            // The timer is stopped whether or not an OnMessage block exists.
            StopTimer();
            // With no OnMessage block, the command completes straight after storing the variables.
            if (_commandsByMsgState.TryGetValue("onmessage", out commands))
            {
                var executor = SetExecutor(commands);
                executor.OnCompleted += Message_OnCompleted;
                executor.Start();
            }
            else
            {
                Unsubscribe();               
            }
        }

        // Detaches itself from the finished OnMessage executor and then ends the whole command.
        private void Message_OnCompleted(object sender, CommandResultEventArgs e)
        {
            var executorSender = sender as OzCommandSetExecutor;
            if (executorSender != null)
            {
                executorSender.OnCompleted -= Message_OnCompleted;
            }
            Unsubscribe();
        }

        // Does for the OnTimeout executor what Message_OnCompleted does for OnMessage.
        private void Timeout_OnCompleted(object sender, CommandResultEventArgs e)
        {
            var executorSender = sender as OzCommandSetExecutor;
            if (executorSender != null)
            {
                executorSender.OnCompleted -= Timeout_OnCompleted;
            }
            Unsubscribe();
        }

        // Runs when the Execute block finishes and starts the countdown only if no matching
        // message has been accepted yet; otherwise the OnMessage path already owns completion.
        private void Execute_OnCompleted(object sender, CommandResultEventArgs e)
        {
            var executorSender = sender as OzCommandSetExecutor;
            if (executorSender != null)
            {
                executorSender.OnCompleted -= Execute_OnCompleted;
            }
            if (!_messageReceived)
            {
                StartTimer();
            }
        }

        private void StartTimer()
        {
            // The timer is created even without an OnTimeout block, so the wait ends after the
            // timeout.
            // A timeout of zero or less falls back to 90 seconds, giving an interval of 90 * 1000
            // = 90000 ms.
            if (Timeout < 1)
            {
                Timeout = 90;
            }
            // A new timer is built on each call; AutoReset false makes Elapsed fire only once. For
            // example, Timeout 60 gives an interval of 60000 ms.
            _timeOutTimer = new Timer();
            _timeOutTimer.Interval = Timeout*1000;
            _timeOutTimer.AutoReset = false;
            _timeOutTimer.Elapsed += TimeOutTimerElapsed;
            _timeOutTimer.Start();
        }

        // Raised on a thread-pool thread, because the System.Timers.Timer has no
        // SynchronizingObject. It disposes the timer first and then either runs OnTimeout or
        // completes at once.
        private void TimeOutTimerElapsed(object sender, EventArgs e)
        {
            StopTimer();
            List<OzApi_Command> commands;
            if (_commandsByMsgState.TryGetValue("ontimeout", out commands))
            {
                var executor = SetExecutor(commands);
                executor.OnCompleted += Timeout_OnCompleted;
                executor.Start();                
            }
            else
            {
                Unsubscribe();
            }
        }

        // Returns at once when no timer exists; otherwise it detaches the handler before stopping
        // and disposing the timer, then clears the field.
        private void StopTimer()
        {
            if (_timeOutTimer == null)
            {
                return;
            }
            _timeOutTimer.Elapsed -= TimeOutTimerElapsed;
            _timeOutTimer.Stop();
            _timeOutTimer.Dispose();
            _timeOutTimer = null;
        }

        // The exit point for the OnMessage, OnTimeout and no-block paths: it stops later messages
        // from reaching this command, then signals completion with OnCompleted(false).
        private void Unsubscribe()
        {
            _user.OnMessageDeliveryTaskReceived -= OnMessageDeliveryTaskReceived;
            OnCompleted(false);
        }

        /// <summary>
        /// Gets the commands executor.
        /// </summary>
        /// <param name="commands">The commands to execute.</param>
        private OzCommandSetExecutor SetExecutor(List<OzApi_Command> commands)
        {
            // Each call creates a fresh executor bound to the shared _context; its notifications
            // and errors are passed up through this command's own events.
            var executor = new OzCommandSetExecutor(commands, _context);
            executor.OnNotification += Executor_OnNotification;
            executor.OnError += Executor_OnError;
            return executor;
        }

        // Re-wraps the nested notification for this command's listeners, then copies any
        // ResponseOzML they set back into the original arguments so the nested executor sees the
        // reply.
        private void Executor_OnNotification(object sender, NotificationEventArgs e)
        {
            var eout = new NotificationEventArgs(e.Notification, null);
            base.CallOnNotification(eout);
            e.ResponseOzML = eout.ResponseOzML;
        }

        // Passes a nested command's error on to this command's error listeners.
        private void Executor_OnError(object sender, CommandResultEventArgs e)
        {
            var eout = new CommandResultEventArgs(e.CommandResult, null);
            base.CallOnError(eout);
        }

        // Accepts only Execute, OnMessage and OnTimeout children, matched case-insensitively
        // through ToLowerInvariant. Any other node clears the map, raises an error and stops
        // parsing. A child's commands are built before its name is checked.
        private void init(XElement commandsByCallStateXML)
        {
            foreach (var element in commandsByCallStateXML.Elements())
            {
                var commands = CreateCommands(element);
                var nodeName = element.Name.LocalName.ToLowerInvariant();
                if (nodeName == "execute" || nodeName == "onmessage" || nodeName == "ontimeout")
                {
                    if (!tryAddCommands(nodeName, commands))
                    {
                        return;
                    }
                }
                else
                {
                    var error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error, "Error occured while parsing message: '" + element.Value + "' node is not allowed here.");
                    _commandsByMsgState.Clear();
                    OnErrorOccured(error);
                    return;
                }
            }
        }

        // A repeated block name, for example two <OnTimeout> nodes that both lower to "ontimeout",
        // clears the map, reports the duplicate and returns false, which stops init. A block that
        // produced no commands is not stored and also returns false.
        private bool tryAddCommands(string nodeName, List<OzApi_Command> commands)
        {
            if (_commandsByMsgState.ContainsKey(nodeName))
            {
                var error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error, "Error occured while parsing message: '" + nodeName + "' node cannot be duplicated.");
                _commandsByMsgState.Clear();
                OnErrorOccured(error);
                return false;
            }
            if (commands == null || commands.Count == 0)
            {
                return false;
            }
            _commandsByMsgState.Add(nodeName, commands);
            return true;
        }
    }
}
