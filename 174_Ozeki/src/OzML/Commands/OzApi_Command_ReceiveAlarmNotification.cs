/*
 * Listens on an active call for an alarm report in the Contact ID format. For each new report it
 * runs the OzML commands nested in the Received element, with the report's fields exposed as
 * variables. OnStarted requires a PBX call and builds the audio objects. When the call is in
 * progress, it wires call audio into the ContactIdHandler and the handler's output back to the
 * call. Each accepted report starts its own OzMLEngine, which is held in AsyncOzmlEngineContainer
 * until it completes, so the batch runs independently of this command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.OzML;
using Ozeki.PBX;
using Ozeki.VoIP;
using System.Xml.Linq;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("ReceiveAlarmNotification")]
    [OzA_Description("The ReceiveAlarmNotification command receives a Contact ID alarm message using Ademco Contact ID protocol.",
        Description100 = "You need an IVR extension to use this command.",
		Description1000 = "You can receive a Contact ID alarm with the ReceiveAlarmNotification command. If the receiving was sucessful, then commands will be executed between the &lt;Received>&lt;/Received> tags. There are several commands you can use here, for example Call, SendSms, SendEmail. In these commands, you can use the received contact id message using the following parameters:<br><ul>" +
			"<li>$account = Account number</li>" +
			"<li>$eventqualifier = Event qualifier</li>" +
			"<li>$eventcode = Event code</li>" +
			"<li>$eventname = Event name</li>" +
			"<li>$partition = Partition number</li>" +
			"<li>$zone = Zone numer</li></ul>")]
	[OzA_Example(Title = "Simple example", Description = "The following example shows you how to send a message containing all of the details of the received alarm to admin@localhost.",
        ExampleCode =
        "<Response>\r\n" +
        "  <ReceiveAlarmNotification>\r\n" +
        "    <Received>\r\n" +
        "      <SendMsg ToConnection='admin@localhost'>\r\n" +
        "        Account number: $account,\r\n" +
        "        Event qualifier: $eventqualifier,\r\n" +
        "        Event code: $eventcode,\r\n" +
        "        Event name: $eventname,\r\n" +
        "        Partition number: $partition,\r\n" +
        "        Zone numer: $zone\r\n" +
        "      </SendMsg>\r\n"+
        "    </Received>\r\n" +
        "  </ReceiveAlarmNotification>\r\n" +
        "</Response>")]
    [OzA_Example(Title = "Email example", Description = "With the help of the following example you can send an sms about the alarm was received. Here you can use any of the above parameters. Currently, send the account number, the event name, and the zone number.", 
        ExampleCode =
        "<Response>\r\n" +
        "  <ReceiveAlarmNotification>\r\n" +
        "    <Received>\r\n" +
        "      <SendEmail Recipient='recepient@mail.com' Message='Account $account, Event name $eventname, Zone $zone' Subject='alarmTest'/>\r\n" +
        "    </Received>\r\n" +
        "  </ReceiveAlarmNotification>\r\n" +
        "</Response>")]
    public class OzApi_Command_ReceiveAlarmNotification : OzApi_Command_Abstract
    {
        #region Fields and references

        private PhoneCallAudioSender _phoneCallAudioSender;
        private PhoneCallAudioReceiver _phoneCallAudioReceiver;
        private MediaConnector _mediaConnector;
        // Raises ReceivedNotification for decoded reports. It is both the sink of the receiver and
        // the source for the sender.
        private ContactIdHandler _contactIdHandler;

        private const string adminExample = "<Response>\r\n" +
        "  <ReceiveAlarmNotification>\r\n" +
        "    <Received>\r\n" +
        "      <SendMsg ToConnection='admin@localhost'>\r\n" +
        "        Account number: $account,\r\n" +
        "        Event qualifier: $eventqualifier,\r\n" +
        "        Event code: $eventcode,\r\n" +
        "        Event name: $eventname,\r\n" +
        "        Partition number: $partition,\r\n" +
        "        Zone numer: $zone\r\n" +
        "      </SendMsg>\r\n" +
        "    </Received>\r\n" +
        "  </ReceiveAlarmNotification>\r\n" +
        "</Response>";
        private const string emailExample = "<Response>\r\n" +
  "  <ReceiveAlarmNotification>\r\n" +
  "    <Received>\r\n" +
  "      <SendEmail Recipient='recepient@mail.com' Message='Account $account, Event name $eventname, Zone $zone' Subject='alarmTest'/>\r\n" +
  "    </Received>\r\n" +
  "  </ReceiveAlarmNotification>\r\n" +
  "</Response>";

        // Only the most recent report is kept, so a report is ignored only when it equals the one
        // just before it.
        private ContactIdNotificationEventArg _lastContactIdNotification;
        private ICallManager _callManager;
        // Set only by the constructor that takes an XElement. Its child nodes form the batch that
        // runs for each report.
        private XElement _receivedCommandsXML;

        #endregion

        #region Properties

        #endregion

        #region Methods

        // The notification handler is removed first so no further report reaches it while the
        // handler and the audio chain are being disposed. The connector is then disconnected and
        // disposed before the receiver and sender are detached from the call.
        protected override void OnCleanUp()
        {
            _contactIdHandler.ReceivedNotification -= new EventHandler<ContactIdNotificationEventArg>(contactIdHandler_ReceivedNotification);
            _contactIdHandler.Dispose();
            _mediaConnector.Disconnect(_contactIdHandler, _phoneCallAudioSender);
            _mediaConnector.Disconnect(_phoneCallAudioReceiver, _contactIdHandler);
            _mediaConnector.Dispose();
            _phoneCallAudioReceiver.Detach();
            _phoneCallAudioReceiver.Dispose();
            _phoneCallAudioSender.Detach();
            _phoneCallAudioSender.Dispose();
        }

        public override string Name
        {
            get { return "ReceiveAlarmNotification"; }
        }

        public override string Description
        {
            get { return "Received an alarm notification from an alarm system."; }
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
            get { return true; }
        }

        public override List<OzApi_ResponseCodes> Responses { get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.CallNotFound }; } }

        public override OzApi_CommandCategory Category { get { return OzApi_CommandCategory.ThirdPartyCallControl; } }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
            // Unlike Play, there is no third-party fallback. Without a call in a PBX context, the
            // command fails with CallNotFound.
            if (context == null || context.Call == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.CallNotFound, "This command cannot be used here: " + Name);
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context.ToString() + " - Receiving alarm notification");
            // init object
            init();
            // Stored so that engines started later from notifications run in the context of this
            // call.
            OriginalContext = context;

            IPBXCall call = context.Call;
            // If the call is not in progress yet, nothing is attached or started, but OK is still
            // returned. The objects built by init remain for OnCleanUp.
            if (call.CallState.IsInCall())
            {
                // attach audio sender
                _phoneCallAudioReceiver.AttachToCall(call);
                _phoneCallAudioSender.AttachToCall(call);

                // The handler sits between the two: call audio flows from the receiver into it,
                // and its output flows to the sender on the same call.
                _mediaConnector.Connect(_contactIdHandler, _phoneCallAudioSender);
                _mediaConnector.Connect(_phoneCallAudioReceiver, _contactIdHandler);


                _contactIdHandler.ReceivedNotification += new EventHandler<ContactIdNotificationEventArg>(contactIdHandler_ReceivedNotification);
                _contactIdHandler.Start();
            }

            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK, Name);
        }
        #endregion

        void init() 
        {
            //create objects
            _phoneCallAudioSender = new PhoneCallAudioSender();
            _phoneCallAudioReceiver = new PhoneCallAudioReceiver();
            _mediaConnector = new MediaConnector();
            _contactIdHandler = new ContactIdHandler();
        }

        void contactIdHandler_ReceivedNotification(object sender, ContactIdNotificationEventArg e)
        {
            // Equality with the previous report filters repeats. For reports A, A, B, A, the batch
            // runs for the first A, for B and for the last A, but not for the second A.
            if (_lastContactIdNotification != null && _lastContactIdNotification.Equals(e))
            {
                //already have this notification
                return;
            }
            _lastContactIdNotification = e;

            // A new engine per report lets several batches run at once. Registering it in the
            // container keeps it tracked until ozMlEngine_Completed removes it.
            OzMLEngine engine = new OzMLEngine(OriginalContext as OzApi_ContextPbx);

            engine.OnCompleted += ozMlEngine_Completed;
            AsyncOzmlEngineContainer.Instance.TryAdd(engine);

            // These names match the $account, $eventqualifier, $eventcode, $eventname, $partition
            // and $zone placeholders used in the Received commands. The event qualifier is
            // converted to a string.
            engine.SetVar("account", e.AccountNumber);
            engine.SetVar("eventqualifier", e.EventQualifier.ToString());
            engine.SetVar("eventcode", e.EventCode);
            engine.SetVar("eventname", e.EventName);
            engine.SetVar("partition", e.PartitionNumber);
            engine.SetVar("zone", e.ZoneNumber);

            // Joining the nodes keeps their XML markup. For example, a Received element holding
            // one SendEmail becomes "<ozml><SendEmail .../></ozml>", with surrounding whitespace
            // trimmed before wrapping.
            string receivedCommands = string.Join("", _receivedCommandsXML.Nodes()).Trim();
            engine.RunBatch("<ozml>" + receivedCommands + "</ozml>");
        }

        // Unsubscribes and removes the finished engine so the container no longer holds it after
        // its batch ends.
        private void ozMlEngine_Completed(object sender, EventArgs e)
        {
            OzMLEngine engine = sender as OzMLEngine;
            engine.OnCompleted -= ozMlEngine_Completed;
            AsyncOzmlEngineContainer.Instance.TryRemove(engine);
        }

        #region Constructors

        public OzApi_Command_ReceiveAlarmNotification()
        {
            this._callManager = OzPbxCallManager.Instance;
        }

        // Chains to the parameterless constructor so the call manager is set in both cases.
        public OzApi_Command_ReceiveAlarmNotification(XElement receivedCommands) : this()
        {
            _receivedCommandsXML = receivedCommands;
        }

        #endregion //Constructors
    }
}
