/*
 * Places an outgoing call and plays an alarm message on it. OnStarted validates the string
 * parameters, resolves the originating extension and creates the media objects. It then creates
 * and routes a server call to PhoneNumber, and returns Success right away while the call goes on
 * in the background. When the call is answered, the audio receiver and sender are wired through
 * the media connector around the ContactIdHandler, which is given the message fields and started.
 * The handler's success or failure event records _sendSuccess and hangs up. The ended state that
 * follows posts a result notification to ResultUrl, if one was given, and signals completion.
 */
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.OzML.Notifications;
using Ozeki.PBX;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("SendAlarmNotification")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The SendAlarmNotification command sends a Contact ID alarm message to the specified number through VoIP call.",
     Description1000 =
     "You can send an alarm message and you can define every detail of this message using the following parameters.")]
    [OzA_Example(Title = "Simple example",
     Description = "In this example below, send a fire alarm to the phonenumber 101.", ExampleCode = simpleExample)]
    public class OzApi_Command_SendAlarmNotification : OzApi_Command_Abstract
    {
        /// <summary>
        /// Created in tryInitParams but attached to _call only in callAnswered, so no audio flows
        /// before the callee answers.
        /// </summary>
        private PhoneCallAudioSender _phoneCallAudioSender;
        private PhoneCallAudioReceiver _phoneCallAudioReceiver;
        private MediaConnector _mediaConnector;
        /// <summary>
        /// Sits between the receiver and the sender in the media graph: it hears the far end
        /// through the receiver and talks back through the sender.
        /// </summary>
        private ContactIdHandler _contactIdHandler;
        /// <summary>
        /// Parsed from EventQualifier by checkEventQualifier, which sets NewEvent when the
        /// parameter is blank.
        /// </summary>
        private ContactIdEventQualifier _eventQualifier;
        /// <summary>
        /// Written only by the handler's success and failure events, just before hang-up. It stays
        /// false if the call ends before either event fires, and callEnded then reports a protocol
        /// error.
        /// </summary>
        private bool _sendSuccess;
        /// <summary>
        /// Set in OnStarted; callEnded, callAnswered, the handler events and OnCleanUp all use this
        /// same call.
        /// </summary>
        private IPBXCall _call;
        private const string simpleExample =
"<Response>\r\n  <SendAlarmNotification PhoneNumber='101' AccountNumber='1234' EventCode='110' PartitionNumber='1' ZoneNumber='10' ResultUrl='http://yourapp.com/alarmnotification.php'/>\r\n</Response>";
        /// <summary>
        /// Either OzSystemExtension.Instance when ApiExtension is blank, or the connection resolved
        /// by tryInitApiExtension; the call is created from it.
        /// </summary>
        private IExtensionBase _extension;
        private IPBXCallFactory _pbxCallFactory;
        private ICallManager _callManager;

        [OzA_Api_Param("PhoneNumber", "The phone number to which the alarm notification is sent.", "1000",
            true, true)]
        public string PhoneNumber { get; set; }

        [OzA_Api_Param("ApiExtension", "API Extension from where the call will be initiated, it must be a configured API extension. It can be omitted if sent in a response to a call notification.", "1000",
           false, false)]
        public string ApiExtension { get; set; }

        [OzA_Api_Param("ResultUrl", "The PBX will send a request to this URL, when the alarm notification sent successful or failed. This URL is not being used during this test.",
            "http://yourapp.com/alarmnotification.php", false, false)]
        public string ResultUrl { get; set; }

        /// <summary>
        /// checkAccountNumber parses this as an int in 0..9999 but passes the original string on.
        /// For example "0012" passes as 12, yet the handler receives "0012".
        /// </summary>
        [OzA_Api_Param("AccountNumber", "Account number, which contains 4 digits.", "1234",
            true, false)]
        public string AccountNumber { get; set; }

        [OzA_Api_Param("EventQualifier", "Event qualifier, which gives specific event information.", "NewEvent",
            false, false)]
        public string EventQualifier { get; set; }

        /// <summary>
        /// Checked by checkEventCode to parse as an int in 0..999; the unparsed string is what
        /// reaches the handler.
        /// </summary>
        [OzA_Api_Param("EventCode", "Event code, which contains 3 digits maximum.", "401",
            true, false)]
        public string EventCode { get; set; }

        /// <summary>
        /// Checked by checkPartitionNumber to parse as an int in 0..99.
        /// </summary>
        [OzA_Api_Param("PartitionNumber", "Group or partition number, which contains 2 digits maximum.", "1",
            true, false)]
        public string PartitionNumber { get; set; }

        /// <summary>
        /// Checked by checkZoneNumber to parse as an int in 0..999.
        /// </summary>
        [OzA_Api_Param("ZoneNumber", "Zone number, which contains 3 digits maximum.", "10",
            true, false)]
        public string ZoneNumber { get; set; }

        /// <summary>
        /// Both collaborators are shared singletons, fetched once per command instance.
        /// </summary>
        public OzApi_Command_SendAlarmNotification()
        {
            _pbxCallFactory = OzFeaturePbxCallFactory.Instance;
            _callManager = OzPbxCallManager.Instance;
        }

        /// <summary>
        /// Only two kinds of state matter here. Any state CallStateEx.IsCallEnded accepts reports
        /// the result and completes the command; Answered starts the alarm exchange. All other
        /// states are ignored.
        /// </summary>
        private void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (CallStateEx.IsCallEnded(e.State))
            {
                callEnded();
                OnCompleted(false);
            } 
            else if (e.State == CallState.Answered)
            {
                callAnswered();
            }
        }

        /// <summary>
        /// Picks one of three outcomes. Not answered gives "Call error!". Answered with
        /// _sendSuccess set gives success. Answered without it gives a protocol error, which covers
        /// the failure event and a hang-up before either event. Nothing is posted when ResultUrl is
        /// blank.
        /// </summary>
        private void callEnded()
        {
            if (string.IsNullOrEmpty(this.ResultUrl))
            {
                return;
            }
            if (!_call.IsAnswered)
            {
                var notification = new AlarmSendResultNotification(_call, this.AccountNumber, this.EventQualifier, this.EventCode, this.PartitionNumber, this.ZoneNumber, false, "Call error!");
                SendNotification(notification, this.ResultUrl);
                return;
            }
            if (this._sendSuccess)
            {
                var notification = new AlarmSendResultNotification(_call, this.AccountNumber, this.EventQualifier, this.EventCode, this.PartitionNumber, this.ZoneNumber, true, "Alarm notificatioin sent successfully!");
                SendNotification(notification, this.ResultUrl);
                return;
            }
            
            var notification2 = new AlarmSendResultNotification(_call, this.AccountNumber, this.EventQualifier, this.EventCode, this.PartitionNumber, this.ZoneNumber, false, "Contact ID protocoll error!");
            SendNotification(notification2, this.ResultUrl);
        }

        /// <summary>
        /// Attaches audio to the call before connecting the graph. Subscribes to both handler
        /// events before SendNotification and Start, so a fast result is not missed.
        /// </summary>
        private void callAnswered()
        {
            _phoneCallAudioReceiver.AttachToCall(_call);
            _phoneCallAudioSender.AttachToCall(_call);

            _mediaConnector.Connect(_contactIdHandler, _phoneCallAudioSender);
            _mediaConnector.Connect(_phoneCallAudioReceiver, _contactIdHandler);

            _contactIdHandler.ContactIdSendSuccessful += contactIdHandler_ContactIdSendSuccessfull;
            _contactIdHandler.ContactIdSendFailed += contactIdHandler_ContactIdSendFailed;

            _contactIdHandler.SendNotification(AccountNumber, _eventQualifier, EventCode, PartitionNumber, ZoneNumber, ContactIdMessageType.Alarm);
            _contactIdHandler.Start();
        }

        /// <summary>
        /// Hanging up triggers an ended state in call_CallStateChanged, which then reads the flag
        /// set here.
        /// </summary>
        private void contactIdHandler_ContactIdSendSuccessfull(object sender, EventArgs e)
        {
            _sendSuccess = true;
            _call.HangUp();
        }

        /// <summary>
        /// Same path as success: the flag stays false and the hang-up leads callEnded to report a
        /// protocol error.
        /// </summary>
        private void contactIdHandler_ContactIdSendFailed(object sender, EventArgs e)
        {
            _sendSuccess = false;
            _call.HangUp();
        }

        /// <summary>
        /// Unhooks every event first so no callback runs during teardown, then disconnects and
        /// disposes the media objects. It dereferences _call and the media fields, which are set
        /// only after OnStarted passes validation.
        /// </summary>
        protected override void OnCleanUp()
        {
            _call.CallStateChanged -= call_CallStateChanged;

            _contactIdHandler.ContactIdSendSuccessful -= contactIdHandler_ContactIdSendSuccessfull;
            _contactIdHandler.ContactIdSendFailed -= contactIdHandler_ContactIdSendFailed;

            _contactIdHandler.Dispose();

            _mediaConnector.Disconnect(_contactIdHandler, _phoneCallAudioSender);
            _mediaConnector.Disconnect(_phoneCallAudioReceiver, _contactIdHandler);
            _mediaConnector.Dispose();

            _phoneCallAudioReceiver.Detach();
            _phoneCallAudioReceiver.Dispose();
            
            _phoneCallAudioSender.Detach();
            _phoneCallAudioSender.Dispose();
        }

        public override string Name => "SendAlarmNotification";
        public override string Description => "Calls a number with a programmable API extension to send an alarm notification.";
        public override bool RequestSupported => true;
        public override bool ResponseSupported => true;
        public override bool NeedCall => false;
        /// <summary>
        /// Failure codes this command can return; Success is returned in addition.
        /// </summary>
        public override List<OzApi_ResponseCodes> Responses => [OzApi_ResponseCodes.MissingOrInvalidParamter,
            OzApi_ResponseCodes.APIUnavailable,
            OzApi_ResponseCodes.ConnectionIssue];
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        /// <summary>
        /// A validation or extension error is returned without placing any call. Otherwise Success
        /// means only that the call was routed; the alarm outcome arrives later through ResultUrl.
        /// </summary>
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            OzApi_CommandResultStandard error;

            if (!tryInitParams(out error)) {
                return error;
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context + " - Sending alarm notification");

            _call = _pbxCallFactory.CreateServerCall(_extension, PhoneNumber);
            // Subscribed before RouteCall so no state change raised during routing is lost.
            _call.CallStateChanged += call_CallStateChanged;
            _callManager.RouteCall(_call);

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success, Name);
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=SendAlarmNotification&PhoneNumber=101&AccountNumber=1234&EventCode=110&PartitionNumber=1&ZoneNumber=10&ResultUrl=http://yourapp.com/alarmnotification.php&Username=HTTP_User_1&Password=qwe123";
        }

        /// <summary>
        /// All six checks share one ref error and each overwrites it, so every check runs but only
        /// the last failure is reported. For example, with AccountNumber "abc" and ZoneNumber
        /// "1000", the error names ZoneNumber. The extension is resolved and media objects created
        /// only when all checks pass.
        /// </summary>
        private bool tryInitParams(out OzApi_CommandResultStandard error)
        {
            error = null;
            checkPhoneNumber(ref error);
            checkAccountNumber(ref error);
            checkEventCode(ref error);
            checkPartitionNumber(ref error);
            checkZoneNumber(ref error);
            checkEventQualifier(ref error);
            if(error != null) {
                return false;
            }
            if (!tryInitApiExtension(out error)) {
                return false;
            }
            _phoneCallAudioReceiver = new PhoneCallAudioReceiver();
            _phoneCallAudioSender = new PhoneCallAudioSender();
            _mediaConnector = new MediaConnector();
            _contactIdHandler = new ContactIdHandler();
            return true;
        }

        private void checkPhoneNumber(ref OzApi_CommandResultStandard error)
        {
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "PhoneNumber", this.Name));
            }
        }

        private void checkAccountNumber(ref OzApi_CommandResultStandard error)
        {
            int result = 0;
            // int.TryParse with default styles also accepts surrounding spaces and a sign, so "
            // +12" passes as 12.
            if (string.IsNullOrEmpty(AccountNumber) || !int.TryParse(AccountNumber, out result) || result > 9999 || result < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "AccountNumber", this.Name));
            }
        }

        private void checkEventCode(ref OzApi_CommandResultStandard error)
        {
            int result = 0;
            if (string.IsNullOrEmpty(EventCode) || !int.TryParse(EventCode, out result) || result > 999 || result < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "EventCode", this.Name));
            }
        }

        private void checkPartitionNumber(ref OzApi_CommandResultStandard error)
        {
            int result = 0;
            if (string.IsNullOrEmpty(PartitionNumber) || !int.TryParse(PartitionNumber, out result) || result > 99 || result < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "PartitionNumber", this.Name));
            }
        }

        private void checkZoneNumber(ref OzApi_CommandResultStandard error)
        {
            int result = 0;
            if (string.IsNullOrEmpty(ZoneNumber) || !int.TryParse(ZoneNumber, out result) || result > 999 || result < 0)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "ZoneNumber", this.Name));
            }
        }

        private void checkEventQualifier(ref OzApi_CommandResultStandard error)
        {
            // A blank value is not an error: it defaults to NewEvent. Enum.TryParse here is
            // case-sensitive and also accepts numeric strings.
            if (string.IsNullOrEmpty(EventQualifier))
            {
                _eventQualifier = ContactIdEventQualifier.NewEvent;
            }
            else if (!Enum.TryParse(EventQualifier, out _eventQualifier))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.MissingOrInvalidParamter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", "EventQualifier", this.Name));
            }
        }

        /// <summary>
        /// A blank ApiExtension falls back to the system extension. Otherwise the name is looked up
        /// in the connection manager and must be an IExtensionBase; both a missing entry and a
        /// wrong type give APIUnavailable, with different messages.
        /// </summary>
        private bool tryInitApiExtension(out OzApi_CommandResultStandard error)
        {
            if (string.IsNullOrWhiteSpace(this.ApiExtension)) {
                this._extension = OzSystemExtension.Instance;
                error = null;
                return true; 
            }

            // The suffix test is case-insensitive. "9999" becomes "9999@localhost", while
            // "9999@LocalHost" is kept as written. The property itself is changed, so error
            // messages show the suffixed name.
            if (!ApiExtension.ToLowerInvariant().EndsWith("@localhost", StringComparison.Ordinal))
            {
                ApiExtension += "@localhost";
            }

            OzC item = OzConnectionManager.Instance[ApiExtension];
            if (item == null)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.APIUnavailable,
                    "API extension '" + this.ApiExtension + "' unavailable, please check configuration or permissions");
                return false;
            }

            if (item is IExtensionBase connection)
            {
                this._extension = connection;
            }
            else
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.APIUnavailable,
                    "The provided extension " + this.ApiExtension + " cannot initiate a call. Please check configuration or permissions. " + this.Name);
                return false;
            }

            error = null;
            return true;
        }
    }
}
