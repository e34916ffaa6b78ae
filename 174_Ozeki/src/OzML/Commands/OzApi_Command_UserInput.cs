/*
 * Runs one IVR menu step on a live call: it plays a set of prompt commands, collects DTMF digits
 * and then runs the command set those digits select. OnStarted subscribes to the call's DTMF
 * event, starts a one-second idle timer and runs the prompts. DtmfReceived and
 * KeypressTimeoutElapsed decide when an entry is finished and then call StartInputExecutor. That
 * method stops the prompts, the timers and DTMF listening, and GetCommands takes commands from a
 * matching Input node, the forwarding URL or the ExecuteSQL target, in that order. When those
 * commands finish, InputExecutorCompleted either completes this command or calls StartContext to
 * clear the digits and replay the prompts. The collected digits live in _DtmfChain and are copied
 * into the context variable lastInput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Timers;
using Timer = System.Timers.Timer;
using Ozeki.VoIP;

namespace Ozeki.OzML.Commands
{
	[OzA_NiceTypeName("Userinput")]
	[OzA_Description(
		"The Userinput command executes commands in the current API extension call specified between <InitialCommands></InitialCommands> nodes by the time it waits for the user to press DTMF keys.",
		Description100 = "The keys are between <Inputs></Inputs> nodes, the actions to execute when the a key pressed is specified between &lt;Input key=DTMF key(s)>&lt;/Input> nodes, where the key value is a DTMF digit or digits for Input nodes.",
		Description1000 = "It is widely used to make IVR-s. You can add menu entries to it and give different commands to be executed by entering different menu entries. The purpose of the entries are defined between the &lt;Input key=DTMF key(s)>&lt;/Input> nodes. You can build multi level IVR menu systems by nesting more Userinput commands into eachother. You can also make client identification systems by sending out a DtmfEntered notification to an URL and the response OzML can contain a BlindTransfer command which sends the client directly to the support staff.")]
	[OzA_Example(
		Title="Basic IVR example",
		Description="This speaks the 4 sentences between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes repeatedly with a 10 second delay and scans the pressed numbers at the same time."
		+ "<br>By pressing 1 an SMS will be sent to 55501234 containing: 'Hello from Ozeki 10!'."
		+ "<br>By pressing 2 this sentence will be read by the speak engine: 'You pressed button 2. You did nothing.'."
		+ "<br>By pressing 3, you will be blind transferred to number 101. If the transfer was unsuccessfull it says: 'Sorry, but blind transfer failed to extension 101.'.",
		ExampleCode = simpleIvrExample)]
	[OzA_Example(Title="Multi level IVR example", Description="This speaks the 4 sentences between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes repeatedly with a 10 second delay and scans the pressed numbers at the same time."
	 + "<br>By pressing 1, this sentence will read by the speak engine: 'Ozeki Informatics Ltd. is a leading mobile messaging software vendor.'."
	 + "<br>By pressing 2, you enter a lower menu: 1 sentence will repeat (repeat=\"true\") with 10 second delay (timeout=\"10\") between the &lt;InitialCommands&gt;&lt;/InitialCommands&gt; nodes. You need to add the number of digits between MinDigits (8) and MaxDigits (9) and you will transfered (with the &lt;BlindTransfer&gt;&lt;BlindTransfer&gt; command) to this phone number. You can reach this number with the '$lastInput' variable.</p>", ExampleCode = multiLvlIvrExample)]
	internal class OzApi_Command_UserInput : OzApi_Command_Abstract
	{
		#region Parameters
		// Read only inside the initial timer's Elapsed handler, so it has no effect when Timeout
		// is 0.
		[OzA_Api_Param("Repeat", "If set to true, repeats the initial commands after the timeout, when the user is not pressing any DTMF keys.", "false", false, false)]
		public bool Repeat { get; set; }

		// InitInitialTimer creates no timer for 0, so the prompts never replay and the command
		// never ends by timeout.
		[OzA_Api_Param("Timeout", "Timeout in seconds to repeat the initial commands or exit from the current user input command when repeat is not set.", "10", false, false)]
		public int Timeout { get; set; }

		// Compared with the whole collected chain, not one key. Example: with BackKey "*",
		// MinDigits 1 and Digits 0, pressing "*" and waiting lets the idle tick pass the chain
		// "*", and StartInputExecutor then completes with OnCompleted(true).
		[OzA_Api_Param("BackKey", "DTMF key to return to the upper menu level if this UserInputCommand is nested in another UserInputCommand. Otherwise the remaining commands will after this will be executed.", "*", false, false)]
		public string BackKey { get; set; }

		[OzA_Api_Param("MinDigits", "Specified minimum number of digits to wait for the user to input. If this parameter is omitted, the default digits will be 1.", "1", false, false)]
		public int MinDigits { get; set; }

		// DtmfReceived ends the entry at this length, and InputExecutorCompleted compares with it
		// again to choose between completing and replaying.
		[OzA_Api_Param("MaxDigits", "Specified maximum number of digits to wait for the user to input. If this parameter is omitted, the default digits will be 1.", "1", false, false)]
		public int MaxDigits { get; set; }

		// When nonzero, DtmfReceived ends the entry at exactly this many digits and the idle-timer
		// path is switched off.
		[OzA_Api_Param("Digits", "Specified number of digits to wait for the user to input. If this parameter is omitted, the default digits will be 1.", "1", false, false)]
		public int Digits { get; set; }

		// Consulted only when no Input node, including a default one, matches the digits.
		[OzA_Api_Param("ForwardToURL", "This URL (if not empty) will be requested when the user entered the specified number of digits, and these digits are not specified as key parameter in the Input sections. The OZML response to this request may contain commands which will be executed.", "", false, false)]
		public string ForwardToURL { get; set; }

		[OzA_Api_Param("ExecuteSQL", "SQL query to be executed when the user entered the specified number of digits.", "", false, false)]
		public string ExecuteSQL { get; set; }

		#endregion

		#region Member variables

		// Set by every DTMF event and cleared by every one-second tick, so a tick that finds it
		// false means a full second passed without a key.
		bool _dtmfPressed;
		OzApi_ContextPbx _commandContext;
		// Backing field for _DtmfChain; StartContext writes it directly, so lastInput is not
		// cleared.
		string _dtmfChain;
		// Kept so that StopContext and OnCleanUp can cancel the running prompts.
		OzCommandSetExecutor _initialExecutor;
		OzCommandSetExecutor _inputExecutor;
		// Both XML sources are turned into new command objects on every run, so a replay never
		// reuses finished commands.
		XElement _initialCommandsXML;
		XElement _inputCommandsXML;
		// One-shot timer that starts when the prompts finish; it replays them or ends the command.
		Timer _initialCommandTimer;
		Timer _keypressTimeoutTimer;
		// Stops a second prompt run from starting while one is already playing.
		bool initialCommandIsRunning;
		#endregion
		#region Cleanup

		// Undoes what OnStarted set up: both executors are cancelled, both timers disposed and the
		// DTMF handler removed, so no later digit reaches this instance.
		protected override void OnCleanUp()
		{
			if (_initialExecutor != null)
				_initialExecutor.Cancel();

			if (_inputExecutor != null)
				_inputExecutor.Cancel();

			if (_initialCommandTimer != null)
				_initialCommandTimer.Dispose();

			_keypressTimeoutTimer.Dispose();

			_commandContext.Call.DtmfReceived -= DtmfReceived;
			
			base.OnCleanUp();
		}
		#endregion

		#region Examples

		const string simpleIvrExample = @"<?xml version=""1.0""?>
<Response>
    <UserInput timeout=""10"" repeat=""true"">
        <InitialCommands>
            <Speak>Welcome to the Ozeki 10 Phone System IVR.</Speak>
            <Speak>To send an SMS, press 1.</Speak>
            <Speak>To do nothing, press 2.</Speak>
            <Speak>To transfer the call to 101, press 3.</Speak>
        </InitialCommands>
        <Inputs>
            <Input key=""1"">
                <Speak>A test SMS will be sent.</Speak>
                <SendSms recipient=""55501234"">Hello from Ozeki 10 Phone System!</SendSms>
            </Input>
            <Input key=""2"">
                <Speak>You pressed button 2. You did nothing.</Speak>
            </Input>
            <Input key=""3"">
                <BlindTransfer>101</BlindTransfer>
                <Speak>Sorry, but blind transfer failed to extension 101.</Speak>
            </Input>
        </Inputs>
    </UserInput>
</Response>";

		// The inner UserInput gathers 8 or 9 digits, and its default Input runs for any entry and
		// reads the digits through $lastInput.
		const string multiLvlIvrExample = @"<?xml version=""1.0""?>
<Response>
    <UserInput timeout=""10"" repeat=""true"">
        <InitialCommands>
            <Speak> Welcome to the Ozeki 10 Phone System IVR.</Speak>
            <Speak> For more information about Ozeki Informatics Ltd, press 1.</Speak>
            <Speak> To call one of our colleagues, press 2.</Speak>
        </InitialCommands>
        <Inputs>
            <Input key=""1"">
                <Speak>Ozeki Informatics Ltd. is a leading mobile messaging software vendor.</Speak>
            </Input>
            <Input key=""2"">
                <UserInput timeout=""10"" mindigits=""8"" maxdigits=""9"" repeat=""true"">
                    <InitialCommands>
                        <Speak>Please insert the phone number!</Speak>
                    </InitialCommands>
                    <Inputs>
                        <Input key=""default"">
                            <BlindTransfer>$lastInput</BlindTransfer>
                        </Input>
                    </Inputs>
                </UserInput>
            </Input>
        </Inputs>
    </UserInput>
</Response>";

		// The inner UserInput here has no Inputs, so a 5-digit entry goes to ForwardToUrl; the
		// next two constants are OzML that such a URL could return.
		const string IvrExampleUsingDtmfEntered = @"<?xml version=""1.0""?>
<Response>
    <UserInput timeout=""10"" repeat=""true"">
        <InitialCommands>
            <Speak>Welcome to the Ozeki 10 Phone System IVR.</Speak>
            <Speak>To send an SMS, press 1.</Speak>
            <Speak>To do nothing, press 2.</Speak>
            <Speak>To talk to support press 3.</Speak>
        </InitialCommands>
        <Inputs>
            <Input key=""1"">
                <Speak>A test SMS will be sent.</Speak>
                <SendSms recipient=""55501234"">Hello from Ozeki 10 Phone System!</SendSms>
            </Input>
            <Input key=""2"">
                <Speak>You pressed button 2. You did nothing.</Speak>
            </Input>
            <Input key=""3"">
                <UserInput timeout=""5"" repeat=""true"" Digits=""5"" ForwardToUrl=""http://www.yourapp.example/clientid.php"">
                    <InitialCommands>
                        <Speak>Please enter your client ID!</Speak>
                    </InitialCommands>
                </UserInput>
            </Input>
        </Inputs>
    </UserInput>
</Response>";

		const string exampleIfClientIdCorrect = @"<?xml version=""1.0""?>
<Response>
    <Speak>Your client id is correct you will be transfered to a support staff.</Speak>
    <BlindTransfer>101</BlindTransfer>
    <Speak>Sorry, but you currently can't reach support.</Speak>
</Response>";

		const string exampleIfClientIdNotCorrect = @"<?xml version=""1.0""?>
<Response>
    <Speak>Your client id is incorrect. Goodbye!</Speak>
</Response>";

		const string usedInNotify = "Userinput command is used in OzML responses to these Api Extension Control notifications: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected";
		#endregion

		#region Necessary items

		public override string Name
		{
			get { return "UserInput"; }
		}

		public override string Description
		{
			get { return "Executes commands in the current API extension call specified between <InitialCommands></InitialCommands> nodes, than wait for the user to press DTMF keys. The keys are between <Inputs></Inputs> nodes, the actions to execute when the a key pressed is specified between   <Input key=\"0\"></Input> nodes, where key is a different DTMF digit or digits for Input nodes."; }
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
			// Matches the check in OnStarted, which refuses contexts without a call.
			get { return true; }
		}

		public override List<OzApi_ResponseCodes> Responses
		{
			get {
				return new List<OzApi_ResponseCodes>
				{
				};
			}
		}

		public override OzApi_CommandCategory Category
		{
			get
			{
				return OzApi_CommandCategory.ThirdPartyCallControl;
			}
		}

		// Builds one command per child element through the shared factory, in document order. Null
		// or childless XML gives an empty list, not null, and GetCommands treats that as a found
		// command set.
		private List<OzApi_Command> CreateCommands(XElement xml)
		{
			if (xml == null || !xml.HasElements)
				return new List<OzApi_Command>();

			var inputCommands = new List<OzApi_Command>();

            foreach (var e in xml.Elements())
			{
                OzApi_CommandResultStandard parseError;
                var command = OzApi_Commands.Instance.CreateCommand(e, out parseError);

                inputCommands.Add(command);
			}
			return new List<OzApi_Command>(inputCommands);
		}

       
		#endregion
        #region Timer related
        private void InitKeypressTimeoutTimer()
        {
            // Checks once a second, so an entry shorter than MaxDigits ends between one and two
            // seconds after the last key.
            _keypressTimeoutTimer = new Timer(1000);
            _keypressTimeoutTimer.AutoReset = true;
            _keypressTimeoutTimer.Elapsed += KeypressTimeoutElapsed;
            _keypressTimeoutTimer.Start();
        }
        private void KeypressTimeoutElapsed(object sender, ElapsedEventArgs e)
        {
            // Example: MinDigits 8, MaxDigits 9, Digits 0; the user types 8 digits and stops, and
            // the first tick without a key starts input processing with those 8 digits.
            if (!_dtmfPressed && _DtmfChain.Length >= MinDigits && Digits == 0)
            {
                StartInputExecutor();
            }
            // Cleared after the check so that the next tick measures a fresh one-second window.
            _dtmfPressed = false;
        }
        private void DtmfReceived(object sender, Ozeki.Media.VoIPEventArgs<DtmfInfo> e)
		{
			OzLogger.Log(_commandContext.User.LogSource, LogLevel.Information, _commandContext.ToString() + " - DTMF: " + e.Item.Signal.Signal.ToString());
			
			_dtmfPressed = true;

			// The setter also updates lastInput, so the variable always holds the digits typed so
			// far.
			_DtmfChain += Ozeki.VoIP.DtmfNamedEventConverter.DtmfNamedEventsToString(e.Item.Signal.Signal);

            // Example: with Digits 5 the fifth key starts processing at once, with no idle wait.
            if (_DtmfChain.Length == MaxDigits || (Digits != 0 && _DtmfChain.Length == Digits))
            {
                StartInputExecutor();
            }
		}

		// Wraps the digit string so that every write through it is copied into the context
		// variable lastInput, which OzML reads as $lastInput.
		string _DtmfChain
		{
			get { return _dtmfChain; }
				
			set
			{
				_dtmfChain = value;

				if (_commandContext != null)
					_commandContext.SetVar("lastInput", _dtmfChain);
			}
		}

		public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
		{
			var callContext = contextInput as OzApi_ContextPbx;

			// Only a PBX context with an active call can supply DTMF events.
			if (callContext == null || callContext.Call == null)
			{
				return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidCommandUsage, "This command cannot be used here: " + Name);
			}

			InnerCommandContext = callContext;
			// Runs before _commandContext is set, so on the first start this reset does not write
			// lastInput.
			_DtmfChain = String.Empty;
			_commandContext = callContext;
            // The keypress timer starts ticking now, but the initial timer is only created here
            // and starts counting when the prompts finish.
            InitKeypressTimeoutTimer();
            InitInitialTimer();
			_commandContext.Call.DtmfReceived += DtmfReceived;
            OzLogger.Log(callContext.User.LogSource, LogLevel.Information, callContext.ToString() + " - Waiting for DTMF input");
			// The prompts run asynchronously; returning Ok leaves the command running until a
			// timer or executor callback calls OnCompleted.
			StartInitialExecutor();
			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
		}

        private void InitInitialTimer()
        {
            if (Timeout != 0)
            {
                // Seconds to milliseconds: Timeout 10 gives a 10000 ms wait.
                _initialCommandTimer = new Timer(Timeout * 1000);
                // One-shot, so it fires once per prompt run; InitialExecutorCompleted and
                // StartContext start it again.
                _initialCommandTimer.AutoReset = false;
                _initialCommandTimer.Elapsed += (sender, args) =>
                {
                    if (Repeat)
                    {
                        StartInitialExecutor();
                        return;
                    }

                    // Without Repeat, a timeout with no finished entry ends the command with
                    // OnCompleted(false).
                    OnCompleted(false);

                };
            }
        }
        private void StartInitialExecutor()
        {
            // A timer firing while the prompts still play is ignored here.
            if (initialCommandIsRunning)
                return;
            initialCommandIsRunning = true;
            var commands = CreateCommands(_initialCommandsXML);

            _initialExecutor = new OzCommandSetExecutor(commands, _commandContext);
            _initialExecutor.OnCompleted += InitialExecutorCompleted;
            // Errors go to this command's error path, and each notification's response OzML is
            // handed back to the executor to run.
            _initialExecutor.OnError += (s1, e1) => OnErrorOccured(e1.CommandResult, null);
            _initialExecutor.OnNotification += (s1, e1) => e1.ResponseOzML = SendNotification(e1.Notification, e1.To);

            _initialExecutor.Start();
        }

        private void StartInputExecutor()
        {
            // The back key is checked first; it completes the command without looking for any
            // Input commands.
            if (!String.IsNullOrEmpty(BackKey))
            {
                if (_DtmfChain == BackKey)
                {
                    OnCompleted(true);
                    return;
                }
            }

            // Stops digits and replays before the commands are chosen, because the URL and SQL
            // lookups wait for a reply and the chosen commands then play uninterrupted.
            StopContext();
            List<OzApi_Command> commands = GetCommands();
            // GetCommands has already called OnCompleted(false) when it returns null; this second
            // call returns at once, as OnCompleted runs only once per command.
            if (commands == null)
            {
                OnCompleted(false);
                return;
            }
            _inputExecutor = new OzCommandSetExecutor(commands, _commandContext);
            _inputExecutor.OnCompleted += InputExecutorCompleted;
            _inputExecutor.OnError += (s1, e1) => OnErrorOccured(e1.CommandResult, null);
            _inputExecutor.OnNotification += (s1, e1) => e1.ResponseOzML = SendNotification(e1.Notification, e1.To);

            _inputExecutor.Start();
        }

        private void StopContext()
        {
            if (_initialExecutor != null)
                _initialExecutor.Cancel();

            _commandContext.Call.DtmfReceived -= DtmfReceived;
            if (_initialCommandTimer != null)
                _initialCommandTimer.Stop();
            if (_keypressTimeoutTimer != null)
                _keypressTimeoutTimer.Stop();
        }

        // Resets the per-entry state, listens again and replays the prompts from the start;
        // StopContext is its counterpart.
        private void StartContext()
        {
            initialCommandIsRunning = false;
            _dtmfChain = String.Empty;
            _dtmfPressed = false;
            _commandContext.Call.DtmfReceived += DtmfReceived;
            StartInitialExecutor();
            if (_initialCommandTimer != null)
                _initialCommandTimer.Start();
            if (_keypressTimeoutTimer != null)
                _keypressTimeoutTimer.Start();
        }
        // Decides what happens after the chosen commands finish. Example: with the default
        // MaxDigits 1, key "2" gives length 1, so the command completes; with MinDigits 8 and
        // MaxDigits 9, an 8-digit entry ended by the idle timer is not 9 long, so the menu starts
        // again.
        private void InputExecutorCompleted(object sender, CommandResultEventArgs e)
        {
            if (!String.IsNullOrEmpty(BackKey))
            {
                if (_DtmfChain == BackKey)
                {
                    StartContext();
                    return;
                }
            }
            // When MinDigits and MaxDigits are both 0, any nonempty entry completes the command.
            if ((_DtmfChain.Length == MaxDigits && _DtmfChain.Length != 0) || (_DtmfChain.Length > 0 && MaxDigits == 0 && MinDigits == 0))
            {
                OnCompleted(true);
                return;
            }
            StartContext();
        }
        private void InitialExecutorCompleted(object sender, CommandResultEventArgs e)
        {
            // Clearing the flag lets the timer's Repeat branch start the prompts again.
            initialCommandIsRunning = false;
            // The timeout counts from the end of the prompts, not from their start.
            if (_initialCommandTimer != null)
                _initialCommandTimer.Start();
        }

        // Tries the sources in a fixed order and the first non-null result wins; an empty list
        // from a matched but empty Input therefore stops the search.
        private List<OzApi_Command> GetCommands()
        {
            var getterFunctions = new List<Func<List<OzApi_Command>>>()
            {
                GetInputCommands, GetURLCommands, GetSQLCommands
            };
            foreach (var getter in getterFunctions)
            {
                var commands = getter();
                if (commands != null)
                    return commands;
            }

            // No source gave commands, so the command ends with OnCompleted(false) and the caller
            // sees null.
            OnCompleted(false);
            return null;
        }
        // Returns the commands of the first Input whose key equals the whole digit chain, else
        // those of the Input keyed "default", else null.
        private List<OzApi_Command> GetInputCommands()
		{
			if (_inputCommandsXML == null || !_inputCommandsXML.HasElements)
				return null;

			foreach (var e in _inputCommandsXML.Elements())
			{
				if (e.Name.LocalName == "Input")
				{
					var keyAttribute = e.Attribute("key");

					// A missing or empty key reports an error, but scanning goes on with the next
					// Input.
					if (keyAttribute == null || String.IsNullOrEmpty(keyAttribute.Value))
					{
						OnErrorOccured(new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParameter, String.Format("Missing or invalid parameter '{0}' for command '{1}'", "key", "Input")), null);
					}
					else if (keyAttribute.Value == _DtmfChain)
					{
						return CreateCommands(e);
					}
				}
			}

            // The default entry is used only after no exact match, wherever it appears in the
            // list.
            var defaultInput = _inputCommandsXML.Elements("Input").FirstOrDefault(item =>
            {
                var keyAttribute = item.Attribute("key");
                if (keyAttribute != null && keyAttribute.Value == "default")
                {
                    return true;
                }
                return false;
            });
            if (defaultInput != null)
            {
                return CreateCommands(defaultInput);
            }
            return null;
		}

        // Sends the digits as a DtmfNotification to the URL, waits for its reply and parses the
        // returned OzML into commands.
        private List<OzApi_Command> GetURLCommands()
        {
            if (String.IsNullOrEmpty(ForwardToURL))
                return null;
            var notification = new Ozeki.OzML.Notifications.DtmfNotification(_DtmfChain, _commandContext);

            var ozml = SendNotification(notification, ForwardToURL);

            return ParseOzML(ozml);
        }

        private List<OzApi_Command> GetSQLCommands()
        {
            if (String.IsNullOrEmpty(ExecuteSQL))
                return null;
            var notification = new Ozeki.OzML.Notifications.DtmfNotification(_DtmfChain, _commandContext);
            
            // Same flow as GetURLCommands, but the ExecuteSQL value is passed as the notification
            // target.
            var ozml = SendNotification(notification, ExecuteSQL);
            return ParseOzML(ozml);
        }
		
		// Leaves both XML sources null, so there are no prompts, no Input can match, and only URL
		// or SQL can supply commands.
		public OzApi_Command_UserInput()
		{
		}

		// initialCommands holds the prompt commands as children, and inputCommands holds the Input
		// nodes.
		public OzApi_Command_UserInput(XElement initialCommands, XElement inputCommands)
		{
			_initialCommandsXML = initialCommands;
			_inputCommandsXML = inputCommands;
		}
		#endregion
       

    }
}
