// Stand-in for the absent VoIP SDK's Contact ID (SIA DC-05) handler that the PBX's alarm commands
// (174) name. The DTMF signalling of Contact ID is not in this stand-in: a notification to send is
// reported failed when started, and no notification is received.
using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public enum ContactIdEventQualifier { NewEvent = 1, NewSignal = 1, NewRestore = 3, PreviouslyReported = 6 }

    public enum ContactIdMessageType { Alarm = 18 }

    public class ContactIdNotificationEventArg : EventArgs
    {
        public string AccountNumber { get; set; }
        public ContactIdEventQualifier EventQualifier { get; set; }
        public string EventCode { get; set; }
        public string EventName { get; set; }
        public string PartitionNumber { get; set; }
        public string ZoneNumber { get; set; }
    }

    public class ContactIdHandler : AudioHandler
    {
        private readonly AudioFormat _format = new AudioFormat();
        private bool _toSend;

        public ContactIdHandler() : base((List<AudioFormat>)null)
        {
            SetReceiveFormats(_format);
        }

        public event EventHandler ContactIdSendSuccessful;
        public event EventHandler ContactIdSendFailed;
        public event EventHandler<ContactIdNotificationEventArg> ReceivedNotification;

        public void SendNotification(string accountNumber, ContactIdEventQualifier qualifier, string eventCode, string partitionNumber, string zoneNumber, ContactIdMessageType messageType)
        {
            _toSend = true;
        }

        public void Start()
        {
            if (_toSend)
                ContactIdSendFailed?.Invoke(this, EventArgs.Empty);
        }

        public override AudioFormat GetAudioFormat() => _format;

        public override void OnDataReceived(object sender, AudioData data) { }
    }
}

namespace Ozeki.VoIP
{
    /// <summary>A phone call the media graph can be attached to (every call of the PBX is one).</summary>
    public interface IOzPhoneCall : ICall
    {
    }
}
