using System;
using System.Collections.Generic;

using Ozeki.OzML.Notifications;
using Ozeki.PBX;
using Ozeki.VoIP;
using Ozeki.OzML.Inputs;

using System.Timers;
using System.Threading;
namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// In this command, an API extension calls a number and once the phone is picked up, a CallConnected
    /// request will be sent to the specified URL. In response to this request a set of commands in OzML format can
    /// be provided regarding this call. After the call is finished, we can notify the specified URL with the
    /// call details again.
    /// </summary>
    [OzA_NiceTypeName("Call")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_Call))]
    [OzA_Description("In this command, an API extension calls a number and once the phone is picked up, " + 
                     "a <a href=\"http://docs.example/voip-notifications-http-api.html\" target=\"_blank\">CallConnected request</a> " +
                     "will be sent to the specified URL.",
                     Description100 = "In response to this request a set of commands in OzML format can " +
                                      "be provided regarding this call.",
                     Description1000 = "While using an IVR a client can order a call command. For example you could " +
                                       "give your clients a method to give pre-recorded gift calls to their friends. " +
                                       "For example your client could play a birthday or christmas song for his/her friend.")]
    [OzA_Example(Title = "Simple example",
                 Description = "It dials 2310 and shows caller ID 3000 to the callee. After the callee picks it up the OzML runs from this link: http://yourdomain.com/ozml_example/call_connected.php",
                 ExampleCode = simpleExample)]
    [OzA_Example(Title = "Detailed example",
                 Description = "1st the speach engine says: 'We will call your friend, Joe and play him the birthday song.'. " +
                               "It dials 2310 and shows caller ID 3000 to the callee. After the callee picks it up the OzML runs from this link: http://yourdomain.com/birthday.php. " +
                               "In the end the speach engine tells you: 'We are playing Joe the birthday song.'.",
                 ExampleCode = detailedExample)]
    public class OzApi_Command_Call : OzApi_Command_Abstract
    {
        IPBXCall call;
        readonly IPBXCallFactory _pbxCallFactory;
        readonly ICallManager _callManager;
        SIPAddress _callerAddr;
        SIPAddress _calleeAddr;
        OzCommandSetExecutor _commandSetExecutor;
        DateTime _callStart;
        List<OzApi_Command> _commandsToRun;

        const string simpleExample =
@"<?xml version=""1.0""?>
<Response>
    <Call Url=""http://yourdomain.com/ozml_example/call_connected.php"" CallerId=""3000"">2310</Call>
</Response>";

        const string detailedExample =
@"<?xml version=""1.0""?>
<Response>
    <Speak>We will call your friend, Joe and play him the birthday song.</Speak>
    <Call Url=""http://yourdomain.com/birthday.php"" CallerId=""3000"">2310</Call>
    <Speak>We are playing Joe the birthday song.</Speak>
</Response>";

        const string usedInNotify = "Call command is used in OzML responses to this notification: " +
                                    "GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, " +
                                    "IncomingCall, CallConnected.";

        /// <summary>
        /// Phone number of the callee.
        /// </summary>
        [OzA_Api_Param("Dialed",
                       "Phone number of the callee.",
                       "100", true, true)]
        public string Dialed { get; set; }

        /// <summary>
        /// API Extension from where the call will be initiated, it must be a configured API extension. 
        /// It can be omitted if sent in a response to a call notification
        /// </summary>
        [OzA_Api_Param("ApiExtension",
                       "API Extension from where the call will be initiated, it must be a configured API extension. " +
                        "It can be omitted if sent in a response to a call notification.",
                        "1000", false, false)]
        public string ApiExtension { get; set; }

        /// <summary>
        /// The displayed called id of the caller.
        /// </summary>
        [OzA_Api_Param("CallerId",
                       "Phone number of the caller, which will be displayed on the called side.",
                       "1000", false, false)]
        public string CallerId { get; set; }

        /// <summary>
        /// The displayed name of the caller.
        /// </summary>
        [OzA_Api_Param("CallerDisplayName",
                       "Displayed name of the caller, which will be displayed on the called side.",
                       "John Smith", false, false)]
        public string CallerDisplayName { get; set; }

        /// <summary>
        /// The PBX requests the OzML for the call from this URL once the call is connected,
        /// unless ResponseOzML is given.
        /// </summary>
        [OzA_Api_Param("Url",
                       "The PBX will send a request to this URL once the call is connected. " +
                        "The PBX awaits a response containing an OZML from the script located at this URL. " +
                        "This URL is not being used during this test.",
                       "http://yourapp.com/callconnected.php", false, false)]
        public string Url { get; set; }

        /// <summary>
        /// When call connected (when call state changes to Answered), this OzML script will be executed on the call.
        /// </summary>
        [OzA_Api_Param("ResponseOzML",
                       "When call connected, this OzML script will be executed on the call.",
                       "<response><speak>hello</speak></response>", false, false)]
        public string ResponseOzML { get; set; }

        /// <summary>
        /// This URL will be requested if any errors occur during the call.
        /// </summary>
        [OzA_Api_Param("ErrorUrl",
                       "This URL will be requested if any errors occur during the call.",
                       "http://yourapp.com/error.php", false, false)]
        public string ErrorUrl { get; set; }

        /// <summary>
        /// This URL will be requested when the call is completed successfully.
        /// </summary>
        [OzA_Api_Param("FinishedUrl",
                       "This URL will be requested when the call is completed successfully.",
                       "http://yourapp.com/callfinished.php", false, false)]
        public string FinishedUrl { get; set; }
        
        /// <summary>
        /// If specified and larger than 0, the call will be cancelled after this amount of time elapsed.
        /// </summary>
        [OzA_Api_Param("RingTime",
                       "The ring time of the call. If expires, the call will be closed.",
                       "120", false, false)]
        public int RingTime { get; set; }

        System.Timers.Timer _ringTimer;

        bool completed;

        static int callCounter;

        protected override void OnCleanUp()
        {
            cleanupRingTimer();
            
            if (_commandSetExecutor != null)
            {
                _commandSetExecutor.Cancel();
            }
            if (call != null)
            {
                // The handler is detached first, so the state changes caused by the hang-up below
                // are not handled.
                call.CallStateChanged -= CallStateChanged;

                // A call that is still ringing is ended according to its direction: an incoming
                // call is rejected and an outgoing call is hung up. A call that has already ended
                // is left alone.
                if (call.CallState.IsRinging())
                {
                    if (call.IsIncoming)
                    {
                        call.Reject();
                    }
                    else
                    {
                        call.HangUp();
                    }
                }
                else
                    if (!call.CallState.IsCallEnded())
                    {
                        call.HangUp();
                    }
            }
        }        

        /// <summary>
        /// Creates a command object which runs the given commands on the call once it is answered,
        /// instead of requesting them.
        /// </summary>
        public OzApi_Command_Call(List<OzApi_Command> commands)
            : this()
        {
            _commandsToRun = commands;
        }

        /// <summary>
        /// This constructor is used when parsing <see cref="InputAbstract"/> to 
        /// <see cref="OzApi_Command_Abstract"/> classes.
        /// </summary>
        public OzApi_Command_Call()
        {
            _pbxCallFactory = OzFeaturePbxCallFactory.Instance;
            _callManager = OzPbxCallManager.Instance;
            // Defaults to 120 seconds. A value of zero or less set later turns off the ring
            // timeout.
            RingTime = 120;
        }

        public override string Name
        {
            get { return "Call"; }
        }

        public override string Description
        {
            get
            {
                return "Calls a number with a programmable API extension to make operations on the call later on.";
            }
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

        /// <summary>
        /// Command supported response codes.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>()
                           {
                               OzApi_ResponseCodes.CallDidNotConnect,
                               OzApi_ResponseCodes.CallCouldNotStart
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

        /// <summary>
        /// Commands an API Extension to call a specified number.
        /// </summary>
        /// <param name="context"></param>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {

            if (string.IsNullOrEmpty(Dialed))
            {
                return new OzApi_CommandResultStandard(
                                OzApi_ResponseCodes.InvalidParameter,
                                $"Missing or invalid parameter 'dialed' for command '{Name}'"
                            );
            }

            // The context user must be an IVR extension. For any other user, caller is null and
            // the next lines throw.
            var caller = context.User as OzC_PbxExtension_Ivr;

            // An empty CallerId or CallerDisplayName falls back to the extension ID.
            string callerIdStr = string.IsNullOrEmpty(CallerId) ? caller.ExtensionID : CallerId;
            string callerDisplayNameStr = string.IsNullOrEmpty(CallerDisplayName) ? caller.ExtensionID : CallerDisplayName;

            _callerAddr = new SIPAddress(
                                callerDisplayNameStr,
                                callerIdStr,
                                caller.ExtensionID
                        );

            OzLogger.Log(context.User.LogSource, LogLevel.Debug, $"Making call. Caller: {callerIdStr} ({callerDisplayNameStr}) Dialed: {Dialed}");


            var dialParams = new DialParameters(new DialInfo(Dialed, _callerAddr));

            call = _pbxCallFactory.CreateServerCall(caller, dialParams);

            if (call == null)
            {
                return new OzApi_CommandResultStandard(
                                OzApi_ResponseCodes.InvalidParameter,
                                $"Missing or invalid parameter 'dialed' for command '{Name}'"
                            );
            }

            // Commands run on the answered call use this context, which is built around the new
            // call. OriginalContext is kept so that termination can be passed back to the caller.
            InnerCommandContext = new OzApi_ContextPbx(call, ApiExtension);
            InnerCommandContext.User = context.User;
            this.OriginalContext = context;

            // The timer and the state handler are set up before the call is routed, so a state
            // change caused by routing is not missed.
            startRingTimer();
            call.CallStateChanged += CallStateChanged;
            _callManager.RouteCall(call);
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);

        }


        // The order of lookup is: the explicit apiExtension, then the API extension ID from the
        // context, then the system extension.
        public IExtensionBase SelectApiExtension(string apiExtension, OzApi_Context contextInput)
        {
            IExtensionBase user;
            if (string.IsNullOrEmpty(apiExtension))
            {
                var context = contextInput as OzApi_ContextPbx;
                if (context == null ||
                    string.IsNullOrEmpty(context.ApiExtensionId))
                {
                    user = OzSystemExtension.Instance;
                }
                else
                {
                    user = OzPbxExtensionManager.Instance.GetExtension(context.ApiExtensionId);
                }
            }
            else
            {
                user = OzPbxExtensionManager.Instance.GetExtension(apiExtension);
            }

            return user;
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/?command=Call&Dialed=100&ApiExtension=9997&CallerId=1000&CallerDisplayName=John+Smith&Url=http://yourapp.com/callconnected.php&ErrorUrl=http://yourapp.com/error.php";
           
        }

        private void startRingTimer()
        {
            _ringTimer = new System.Timers.Timer();
            _ringTimer.Elapsed += _ringTimer_Elapsed;

            if (RingTime > 0)
            {
                // RingTime is given in seconds. For example, 120 gives a timer interval of 120000
                // ms.
                _ringTimer.Interval = RingTime * 1000;
                _ringTimer.Start();
            }
        }

        private void stopRingTimer()
        {
            // This assumes startRingTimer has already run. It always has once OnStarted has got
            // past call creation.
            _ringTimer.Stop();
        }



        private void _ringTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendNotification(
                new OzApi_CommandResult_Call(0, "RingTimeout"),
                FinishedUrl
                );
            // completed is set before OnCompleted so that state changes arriving later, before
            // clean-up detaches the handler, send no second notification.
            completed = true;
            OnCompleted(false);
        }

        private void cleanupRingTimer()
        {
            if (_ringTimer == null)
            {
                return;
            }

            _ringTimer.Dispose();
            _ringTimer = null;
        }
        /// <summary>
        /// Handles the state changes of the call: reports the end of the call to the FinishedUrl
        /// and runs the OzML commands on the call once it is answered.
        /// </summary>
        /// <param name="sender">The sender object of the call.</param>
        /// <param name="e">The CallModel state change wrapper object.</param>
        private void CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // Once the ring timeout or an error has completed the command, later state changes are
            // ignored.
            if (completed)
            {
                return;
            }

            if (isCallEnded(e))
            {
                return;
            }

            if (isCallAnswered(e))
            {
                return;
            }
        }

        private bool isCallEnded(CallStateChangedArgs e)
        {
            if (!e.State.IsCallEnded())
            {
                return false;
            }

            string callState = e.State.ToString();

            // For an error end state the error value is reported, not the state, and the duration
            // is sent as 0.
            if (e.State == CallState.Error)
            {
                SendNotification(
                        new OzApi_CommandResult_Call(0, e.Error.ToString()),
                        FinishedUrl
                        );

                completed = true;
                OnCompleted(false);
                return true;
            }

            if (!call.IsAnswered)
            {
                SendNotification(
                     new OzApi_CommandResult_Call(0, callState),
                     FinishedUrl);
            }
            else
            {
                int durationSec = (int)DateTime.Now.Subtract(_callStart).TotalSeconds;

                // An answered call whose measured duration rounds down to 0 seconds sends no
                // finished notification at all.
                if (durationSec != 0)
                {
                    SendNotification(
                        new OzApi_CommandResult_Call(durationSec, callState),
                        FinishedUrl);
                }
            }

            // When the call ends because the running script is doing a BlindTransfer, the command
            // is not completed here. That transfer reports its own outcome.
            if (_commandSetExecutor != null &&
                _commandSetExecutor.GetRunningCommand() is OzApi_Command_BlindTransfer)
            {
                return true;
            }

            Interlocked.Increment(ref callCounter);
            
            OnCompleted(false);

            return true;
        }

        private bool isCallAnswered(CallStateChangedArgs e)
        {
            if (e.State != CallState.Answered)
            {
                return false;
            }

            // Once the call is answered, the ring timeout must no longer fire.
            stopRingTimer();

            // Commands given to the constructor take priority. After them comes ResponseOzML, and
            // only as a last resort is Url asked for the script.
            if (_commandsToRun == null)
            {
                if (!string.IsNullOrEmpty(ResponseOzML))
                {
                    _commandsToRun = ParseOzML(ResponseOzML);
                }
                else
                {
                    _commandsToRun = ParseOzML(
                        SendNotification(new CallConnectedNotification(call), Url));
                }
            }

            // A script that cannot be parsed completes the command with the call still up. The
            // call is then ended during clean-up.
            if (_commandsToRun == null)
            {
                OnCompleted(false);
                return true;
            }

            // The start time is set at answer, so the reported duration counts talk time only and
            // leaves out ringing.
            _callStart = DateTime.Now;
            _commandSetExecutor = new OzCommandSetExecutor(_commandsToRun, InnerCommandContext);

            _commandSetExecutor.OnCompleted += delegate
            {

                // If the script terminated the inner call context, the termination is passed on to
                // the context that started this command.
                if (InnerCommandContext.Terminated && OriginalContext != null)
                {
                    OriginalContext.SetTerminated();
                }

                OnCompleted(false);
            };

            _commandSetExecutor.OnError += delegate(object s, CommandResultEventArgs e1)
            {
                OnErrorOccured(e1.CommandResult, ErrorUrl);
            };

            _commandSetExecutor.OnNotification += delegate(object s, NotificationEventArgs e12)
            {
                // Notifications raised by the script are sent to their own target, and the OzML
                // that comes back is handed back to the executor.
                e12.ResponseOzML = SendNotification(e12.Notification, e12.To);
            };

            _commandSetExecutor.Start();

            return true;
        }
    }
}
