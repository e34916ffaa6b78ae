/*
 * Places an outbound call and runs nested OzML command groups as that call moves through its
 * states. The XML constructor parses child nodes such as OnRinging or InCall into a map from
 * CallState to command lists. OnStarted either reuses an outgoing call from the caller's PBX
 * context or creates a new call from an extension, arms an optional ring timer and hands the call
 * to the PBX call manager for routing. Each state change looks up the map and starts a fresh
 * executor for that group, whose notifications and errors are passed on through this command's own
 * handlers. The command completes when the call ends or the ring timer fires, and OnCleanUp hangs
 * up a call that is still live and detaches the handlers.
 */
namespace Ozeki.OzML.Commands
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Timers;
    using Ozeki.PBX;
    using Ozeki.VoIP;

    [OzA_NiceTypeName("Request")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("It allows you to call a specified phone number and perform operations depending on the call states.", Description100 = "You can specify which extension should initiate the call as well as the phone number and the display name that will be display on the called side. Between the Request nodes, you can define different commands between call state nodes. A call state node (for example 'OnRinging' or 'InCall') signals a state of the call in progress. The commands between a call state node will be run when the call is in the state that the node signaling.")]
    [OzA_Example(Title = "Simple example", Description = "", ExampleCode = simpleExample)]
    public class OzApi_Command_Request : OzApi_Command_Abstract
    {
        #region Variables

        /// <summary>
        /// Sample script for the OzA_Example attribute; it has to stay a const because attribute
        /// arguments must be compile-time constants.
        /// </summary>
        private const string simpleExample = "<Request DialedAddress='101' ExtensionAddress='106' CallerPhoneNumber='106' CallerDisplayName='John Smith' RingTime='120'>\r\n  <OnSetup>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been started. (The INVITE message has been sent.)</SendMsg>\r\n  </OnSetup>\r\n  <OnError>\r\n    <SendMsg ToConnection='admin@localhost'>An error occured during the call. (eg. the remote party was not found, or no supported codecs found)</SendMsg>\r\n  </OnError>\r\n  <OnRinging>\r\n    <SendMsg ToConnection='admin@localhost'>Ringing.</SendMsg>\r\n  </OnRinging>\r\n  <OnQueued>\r\n    <SendMsg ToConnection='admin@localhost'>The called party is temporarily unavailable, but the server has decided to queue the call rather than reject it.</SendMsg>\r\n  </OnQueued>\r\n  <OnAnswered>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been answered. This state occurs only once per call.</SendMsg>\r\n  </OnAnswered>\r\n  <OnRemoteHeld>\r\n    <SendMsg ToConnection='admin@localhost'>The remote call party put the call on hold.</SendMsg>\r\n  </OnRemoteHeld>\r\n  <InCall>\r\n    <Speak>Hello! You can use Speak commands in this state.</Speak>\r\n    <SendMsg ToConnection='admin@localhost'>There is active communication between the two parties. The call can step into the 'InCall' state multiple times.</SendMsg>\r\n  </InCall>\r\n  <OnCompleted>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been hung up by the caller or callee.</SendMsg>\r\n  </OnCompleted>\r\n  <OnRejected>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been rejected by the callee.</SendMsg>\r\n  </OnRejected>\r\n  <OnCancelled>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been cancelled by the caller.</SendMsg>\r\n  </OnCancelled>\r\n  <OnBusy>\r\n    <SendMsg ToConnection='admin@localhost'>The call has been rejected by the callee.</SendMsg>\r\n  </OnBusy>\r\n</Request>";

        /// <summary>
        /// Created only when RingTime is at least 1, so code that uses it must allow for null.
        /// </summary>
        private Timer _ringTimer;
        /// <summary>
        /// Set when the ring timer fires; after that call_CallStateChanged ignores every event, so
        /// no group runs once the command has already completed.
        /// </summary>
        private bool _isRingTimerElapsed;
        /// <summary>
        /// Context shared by every executor: either the caller's own context for an adopted
        /// outgoing call, or a new one wrapping the call created in trySetupInnerContext.
        /// </summary>
        private OzApi_ContextPbx _innerContext;
        /// <summary>
        /// Extension that owns a call created here, set by trySetupOwner; it stays unset when an
        /// existing outgoing call is adopted.
        /// </summary>
        private IExtensionBase _owner;
        /// <summary>
        /// Holds at most one list per state, because tryAddCommands rejects duplicates; any parse
        /// error in init clears it completely, so a faulty script runs no group at all.
        /// </summary>
        private Dictionary<CallState, List<OzApi_Command>> _commandsByCallState;
        #endregion



        [OzA_Api_Param("DialedAddress", "Phone number of the callee.", "102@localhost", true, false)]
        public string DialedAddress
        { get; set; }

        [OzA_Api_Param("ExtensionAddress", "Address of the extension from where the call will be initiated. It must be a configured API extension.", "105@localhost", false, false)]
        public string ExtensionAddress
        { get; set; }

        [OzA_Api_Param("CallerPhoneNumber", "Phone number of the caller which will be displayed on the called side.", "105", false, false)]
        public string CallerPhoneNumber
        { get; set; }

        [OzA_Api_Param("CallerDisplayName", "Displayed name of the caller which will be displayed on the called side.", "John Smith", false, false)]
        public string CallerDisplayName
        { get; set; }

        /// <summary>
        /// Seconds allowed before answer: the timer is stopped on Answered, so this limit covers
        /// only the unanswered phase; values below 1 disable it.
        /// </summary>
        [OzA_Api_Param("RingTime", "The ring time in seconds of the call. If expires, the call will be closed.", "120", false, false)]
        public int RingTime
        { get; set; }

        [OzA_Api_Param("RequestOzML", "The OzML script containing the Request command. It should only be filled in case of HTTP request.", "", false, true)]
        public string RequestOzML
        { get; set; }

        #region IExtensionCommand Members

        /// <summary>
        /// A ringing call and any call that has not ended are both hung up, and an ended call is
        /// left alone; nothing happens without a context and call, including the handler removal.
        /// </summary>
        protected override void OnCleanUp()
        {
            if (_innerContext != null && _innerContext.Call != null)
            {
                if (_innerContext.Call.CallState.IsRinging())
                    _innerContext.Call.HangUp();
                else if (!_innerContext.Call.CallState.IsCallEnded())
                    _innerContext.Call.HangUp();

                if (_ringTimer != null)
                    _ringTimer.Elapsed -= _ringTimer_Elapsed;
                _innerContext.Call.CallStateChanged -= call_CallStateChanged;
            }
        }

        public override string Name
        {
            get { return "Request"; }
        }

        public override string Description
        {
            get { return "The command allows you to call a specified phone number and perform operations depending on call states."; }
        }

        public override bool RequestSupported
        {
            get { return true; }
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
                return new List<OzApi_ResponseCodes>() { 
                    OzApi_ResponseCodes.CallSetupFailed, 
                    OzApi_ResponseCodes.GeneralProcessingError, 
                };
            }
        }

        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.ThirdPartyCallControl; }
        }

        /// <summary>
        /// Builds one group's commands in document order through the shared command factory; a null
        /// or childless node gives an empty list, and the first unparsable or excluded command
        /// reports its error and empties the whole group, so a group never runs half-built.
        /// </summary>
        private List<OzApi_Command> createCommands(XElement cmdGroup)
        {
            if (cmdGroup == null || !cmdGroup.HasElements)
                return new List<OzApi_Command>();

            IEnumerable<XElement> commands = cmdGroup.Elements();
            List<OzApi_Command> commandList = new List<OzApi_Command>(commands.Count());

            foreach (XElement commandNode in commands)
            {
                OzApi_CommandResultStandard error;
                OzApi_Command command = OzApi_Commands.Instance.CreateCommand(commandNode, out error);

                if (command == null || isExcludedCommand(command, out error))
                {
                    OnErrorOccured(error);
                    return new List<OzApi_Command>();
                }

                commandList.Add(command);
            }

            return commandList;
        }

        /// <summary>
        /// Builds a new list on every get; Contains compares the exact runtime type, so a subclass
        /// of an excluded type is not matched.
        /// </summary>
        public static List<System.Type> ExcludedCommandTypes
        {
            get 
            {
                return new List<System.Type>() {
                    typeof(OzApi_Command_Hold),
                };
            }
        }

        private bool isExcludedCommand(OzApi_Command command, out OzApi_CommandResultStandard error)
        {
            error = null;
            bool isExcludedCommand = ExcludedCommandTypes.Contains(command.GetType());
            
            if (isExcludedCommand)
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParsingError, "Error occured while parsing message: " + command.Name + " not allowed.");

            return isExcludedCommand;
        }

        /// <summary>
        /// A missing context or call and an incoming call both lead to a newly created call; only
        /// an existing outgoing call is adopted as it is. If setup fails, its error is returned
        /// before any timer starts or routing happens, and Ok only means the call was handed off,
        /// with progress reported later through state groups.
        /// </summary>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            OzApi_ContextPbx ctxPbx = contextInput as OzApi_ContextPbx;

            if (ctxPbx == null || ctxPbx.Call == null)
            {
                OzApi_CommandResultStandard error;
                if (!trySetupInnerContext(out error))
                    return error;
            }
            else if (ctxPbx.Call.IsIncoming)
            {
                OzApi_CommandResultStandard error;
                if (!trySetupInnerContext(out error))
                    return error;
            }
            else
            {
                _innerContext = ctxPbx;
                // Created calls are subscribed inside trySetupInnerContext, so each path
                // subscribes the handler exactly once.
                _innerContext.Call.CallStateChanged += new System.EventHandler<CallStateChangedArgs>(call_CallStateChanged);
            }

            // The timer starts before routing, so the ring time is counted from the hand-off of
            // the call.
            startRingTimer();

            OzPbxCallManager.Instance.RouteCall(_innerContext.Call);

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok, this.Name);
        }

        private void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // OnCompleted has already run from the timer handler, so later states must not start
            // groups or complete again.
            if (_isRingTimerElapsed)
                return;

            // Stopping the timer here keeps an answered call from being ended when RingTime runs
            // out mid-conversation.
            if (e.State == CallState.Answered)
                stopRingTimer();

            List<OzApi_Command> commands;
            // A state without a group passes silently; a state entered repeatedly, such as InCall,
            // starts a new executor on the same list each time.
            if (_commandsByCallState.TryGetValue(e.State, out commands))
                StartExecutor(commands);
            
            // Ended states detach the handler before completing, so no further events reach a
            // finished command.
            if (e.State.IsCallEnded())
            {
                _innerContext.Call.CallStateChanged -= new System.EventHandler<CallStateChangedArgs>(call_CallStateChanged);
                OnCompleted(false);
            }
        }

        /// <summary>
        /// Each call starts its own executor over the shared context; handlers are attached before
        /// Start so that events raised early are not lost.
        /// </summary>
        private void StartExecutor(List<OzApi_Command> commands)
        {
            OzCommandSetExecutor executor = new OzCommandSetExecutor(commands, _innerContext);
            executor.OnNotification += new System.EventHandler<NotificationEventArgs>(executor_OnNotification);
            executor.OnError += new System.EventHandler<CommandResultEventArgs>(executor_OnError);
            executor.Start();
        }

        private void executor_OnNotification(object sender, NotificationEventArgs e)
        {
            // The notification is re-raised through this command with a new args object, then the
            // response OzML set by outer handlers is copied back so the executor receives it.
            NotificationEventArgs notification = new NotificationEventArgs(e.Notification, null);
            CallOnNotification(notification);
            e.ResponseOzML = notification.ResponseOzML;
        }

        private void executor_OnError(object sender, CommandResultEventArgs e)
        {
            CommandResultEventArgs error = new CommandResultEventArgs(e.CommandResult, null);
            CallOnError(error);
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=Request&DialedAddress=101&CallerPhoneNumber=106&CallerDisplayName=John+Smith&RingTime=120&RequestOzML=<Request><InCall><Speak>The call is in 'InCall' state.</Speak></InCall></Request>&Username=HTTP_User_1&Password=qwe123";
        }

        #endregion

        #region Helper methods

        private void startRingTimer()
        {
            // The flag is reset first so a restarted command does not keep ignoring state changes;
            // with RingTime below 1 no timer exists and stopRingTimer does nothing.
            _isRingTimerElapsed = false;

            if (RingTime < 1)
                return;

            _ringTimer = new Timer();
            // Fires once only; without this the timer would keep completing the command at every
            // interval.
            _ringTimer.AutoReset = false;
            // Converts seconds to milliseconds: RingTime 120 gives an interval of 120000.
            _ringTimer.Interval = RingTime * 1000;
            _ringTimer.Elapsed += new ElapsedEventHandler(_ringTimer_Elapsed);
            _ringTimer.Start();
        }

        private void stopRingTimer()
        {
            if (_ringTimer == null)
                return;
            
            _ringTimer.Stop();
        }

        private void _ringTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The flag is set before completing so any state change arriving afterwards is
            // ignored.
            _isRingTimerElapsed = true;
            OnCompleted(false);
        }

        /// <summary>
        /// Requires a non-blank DialedAddress and a resolved owner, then creates a server call from
        /// the owner's dial parameters, subscribes to its states and wraps it in a new context
        /// whose User is the owner cast to OzC, which is null when the owner is not an OzC. Each
        /// failure is both reported through OnErrorOccured and returned.
        /// </summary>
        private bool trySetupInnerContext(out OzApi_CommandResultStandard error)
        {
            if (string.IsNullOrWhiteSpace(DialedAddress))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParameterRequired, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Dialed address must be specified.", Name));
                OnErrorOccured(error);
                return false;
            }

            if (!trySetupOwner(out error))
                return false;

            DialParameters dialParams = getDialParams();
            IPBXCall call = OzFeaturePbxCallFactory.Instance.CreateServerCall(_owner, dialParams);
            call.CallStateChanged += new System.EventHandler<CallStateChangedArgs>(call_CallStateChanged);

            _innerContext = new OzApi_ContextPbx(call);
            _innerContext.User = _owner as OzC;

            error = null;
            return true;
        }

        private DialParameters getDialParams()
        {
            // Blank values fall back to the owner's ExtensionID: with CallerPhoneNumber "106", an
            // empty CallerDisplayName and owner "105", the caller shows name "105" and number
            // "106". IsNullOrEmpty is used here, so a whitespace-only value is passed on as it is.
            string callerId = string.IsNullOrEmpty(CallerPhoneNumber) ? _owner.ExtensionID : CallerPhoneNumber;
            SIPAddress caller = new SIPAddress(string.IsNullOrEmpty(CallerDisplayName) ? _owner.ExtensionID : CallerDisplayName, callerId, _owner.ExtensionID);

            return new DialParameters(new DialInfo(DialedAddress, caller));
        }

        private bool trySetupOwner(out OzApi_CommandResultStandard error)
        {
            // A blank address makes the system extension the caller, so no lookup and no error can
            // occur on this path.
            if (string.IsNullOrWhiteSpace(ExtensionAddress))
                _owner = OzSystemExtension.Instance;
            else
            {
                // The check is case-insensitive, so "105" becomes "105@localhost" while
                // "105@LOCALHOST" is kept; the property itself is rewritten, so later reads see
                // the suffixed value.
                if (!ExtensionAddress.ToLowerInvariant().EndsWith("@localhost"))
                    ExtensionAddress += "@localhost";
                
                OzC extension = OzConnectionManager.Instance[ExtensionAddress];

                if (extension == null)
                {
                    error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParameterRequired, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "ExtensionAddress", Name));
                    OnErrorOccured(error);
                    return false;
                }

                // A connection found under that address may still not be an extension; that case
                // gets its own "cannot initiate a call" error instead of the missing-parameter
                // one.
                IExtensionBase ownerExtension = extension as IExtensionBase;

                if (ownerExtension != null)
                    _owner = ownerExtension;
                else
                {
                    error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParameterRequired, string.Format("The provided extension ({0}) cannot initiate a call.", ExtensionAddress));
                    OnErrorOccured(error);
                    return false;
                }
            }

            error = null;
            return true;
        }

        #endregion

        /// <summary>
        /// Empty constructor, needed because of Reflection init.
        /// </summary>
        public OzApi_Command_Request()
        {
            // The map is created here so that reflection-built instances, which never call init,
            // still have an empty map for call_CallStateChanged.
            _commandsByCallState = new Dictionary<CallState, List<OzApi_Command>>();
        }

        public OzApi_Command_Request(XElement commandsByCallStateXML) : this()
        {
            // Parsing happens during construction, so parse errors are raised through
            // OnErrorOccured before OnStarted is ever called.
            init(commandsByCallStateXML);
        }

        private void init(XElement commandsByCallStateXML)
        {
            // Each child's commands are built before its name is checked, so commands inside an
            // unknown node are still created. Names match case-insensitively, so "onRinging" maps
            // to Ringing. An unknown name or a duplicate clears every group parsed so far and
            // stops, while a group whose commands failed is still registered with an empty list.
            foreach (XElement cmdGroup in commandsByCallStateXML.Elements())
            {
                List<OzApi_Command> innerCommands = createCommands(cmdGroup);
                string nodeName = cmdGroup.Name.LocalName;

                switch (nodeName.ToLowerInvariant())
                {
                    case "onsetup":
                        if (!tryAddCommands(CallState.Setup, nodeName, innerCommands))
                            return;
                        break;

                    case "onerror":
                        if (!tryAddCommands(CallState.CallError, nodeName, innerCommands))
                            return;
                        break;

                    case "onringing":
                        if (!tryAddCommands(CallState.Ringing, nodeName, innerCommands))
                            return;
                        break;

                    case "onqueued":
                        if (!tryAddCommands(CallState.Queued, nodeName, innerCommands))
                            return;
                        break;

                    case "onanswered":
                        if (!tryAddCommands(CallState.Answered, nodeName, innerCommands))
                            return;
                        break;

                    case "onremoteheld":
                        if (!tryAddCommands(CallState.RemoteHeld, nodeName, innerCommands))
                            return;
                        break;

                    case "incall":
                        if (!tryAddCommands(CallState.InCall, nodeName, innerCommands))
                            return;
                        break;

                    case "oncompleted":
                        if (!tryAddCommands(CallState.Completed, nodeName, innerCommands))
                            return;
                        break;

                    case "onrejected":
                        if (!tryAddCommands(CallState.Rejected, nodeName, innerCommands))
                            return;
                        break;

                    case "oncancelled":
                        if (!tryAddCommands(CallState.Cancelled, nodeName, innerCommands))
                            return;
                        break;

                    case "onbusy":
                        if (!tryAddCommands(CallState.Busy, nodeName, innerCommands))
                            return;
                        break;

                    default:
                        OzApi_CommandResultStandard error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParsingError, "Error occured while parsing message: '" + nodeName + "' node is not allowed here.");
                        _commandsByCallState.Clear();
                        OnErrorOccured(error);
                        return;
                }
            }
        }

        private bool tryAddCommands(CallState callState, string nodeName, List<OzApi_Command> commands)
        {
            // Duplicates are detected by state and not by spelling, so "OnBusy" and "onbusy" in
            // one script count as the same node.
            if (_commandsByCallState.ContainsKey(callState))
            {
                OzApi_CommandResultStandard error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParsingError, "Error occured while parsing message: '" + nodeName + "' node cannot be duplicated.");
                _commandsByCallState.Clear();
                OnErrorOccured(error);
                return false;
            }
            _commandsByCallState.Add(callState, commands);
            return true;
        }
    }
}
