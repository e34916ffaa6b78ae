// Stand-in for the VoIP SDK's softphone (ISoftPhone, IPhoneLine, IPhoneCall, SoftPhoneFactory) that
// the Contact ID sender and receiver (050) use. No SIP user agent client is here (outgoing
// registration and calls are not in the SIP stand-in), so phone lines reach each other inside this
// process only: registering a line makes it reachable under its user name (no registrar is asked),
// a call to a number rings the line registered under that name (its softphone raises
// IncomingCall), and once answered the audio a call's PhoneCallAudioSender takes goes to the other
// end's PhoneCallAudioReceiver. A number no line of this process has fails with NotFound.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public interface IPhoneLine
    {
        SIPAccount SIPAccount { get; }
        RegState RegState { get; }
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
    }

    public interface IPhoneCall : ICall
    {
        void Start();
    }

    public interface ISoftPhone
    {
        IEnumerable<CodecInfo> Codecs { get; }
        void EnableCodec(int payloadType);
        void DisableCodec(int payloadType);
        IPhoneLine CreatePhoneLine(SIPAccount account);
        void RegisterPhoneLine(IPhoneLine line);
        void UnregisterPhoneLine(IPhoneLine line);
        IPhoneCall CreateCallObject(IPhoneLine line, string dialedNumber);
        event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
    }

    public static class SoftPhoneFactory
    {
        public static ISoftPhone CreateSoftPhone(int minPortRange, int maxPortRange)
        {
            return new LocalSoftPhone();
        }
    }

    class LocalPhoneLine : IPhoneLine
    {
        public LocalPhoneLine(LocalSoftPhone phone, SIPAccount account)
        {
            Phone = phone;
            SIPAccount = account;
            RegState = RegState.NotRegistered;
        }

        public LocalSoftPhone Phone { get; }
        public SIPAccount SIPAccount { get; }
        public RegState RegState { get; private set; }
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        public void SetState(RegState state, int statusCode)
        {
            var prev = RegState;
            RegState = state;
            RegistrationStateChanged?.Invoke(this, new RegistrationStateChangedArgs(prev, state, statusCode));
        }
    }

    class LocalSoftPhone : ISoftPhone
    {
        static readonly ConcurrentDictionary<string, LocalPhoneLine> Registered = new ConcurrentDictionary<string, LocalPhoneLine>();

        readonly List<CodecInfo> _codecs = new List<CodecInfo>
        {
            new CodecInfo(0, "PCMU", 8000, CodecMediaType.Audio),
            new CodecInfo(8, "PCMA", 8000, CodecMediaType.Audio),
            new CodecInfo(101, "telephone-event", 8000, CodecMediaType.Audio)
        };

        public IEnumerable<CodecInfo> Codecs => _codecs.ToList();
        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;

        public void EnableCodec(int payloadType)
        {
            foreach (var c in _codecs.Where(x => x.PayloadType == payloadType)) c.Enabled = true;
        }

        public void DisableCodec(int payloadType)
        {
            foreach (var c in _codecs.Where(x => x.PayloadType == payloadType)) c.Enabled = false;
        }

        public IPhoneLine CreatePhoneLine(SIPAccount account)
        {
            return new LocalPhoneLine(this, account);
        }

        public void RegisterPhoneLine(IPhoneLine line)
        {
            var local = (LocalPhoneLine)line;
            Registered[local.SIPAccount.UserName] = local;
            local.SetState(RegState.RegistrationSucceeded, 200);
        }

        public void UnregisterPhoneLine(IPhoneLine line)
        {
            var local = (LocalPhoneLine)line;
            Registered.TryRemove(new KeyValuePair<string, LocalPhoneLine>(local.SIPAccount.UserName, local));
            local.SetState(RegState.NotRegistered, 200);
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, string dialedNumber)
        {
            return new LocalPhoneCall(this, (LocalPhoneLine)line, dialedNumber);
        }

        internal static LocalPhoneLine Find(string number)
        {
            return number != null && Registered.TryGetValue(number, out var line) ? line : null;
        }

        internal void Ring(LocalPhoneCall call)
        {
            IncomingCall?.Invoke(this, new VoIPEventArgs<IPhoneCall>(call));
        }
    }

    /// <summary>One end of a call between two lines of this process.</summary>
    class LocalPhoneCall : IPhoneCall, ILocalAudioCall
    {
        readonly LocalSoftPhone _phone;
        readonly LocalPhoneLine _line;
        readonly string _number;
        LocalPhoneCall _peer;

        public LocalPhoneCall(LocalSoftPhone phone, LocalPhoneLine line, string number)
        {
            _phone = phone;
            _line = line;
            _number = number;
            CallID = Guid.NewGuid().ToString("N");
            CallState = CallState.Setup;
        }

        public string CallID { get; }
        public IExtensionBase Owner => null;
        public DialInfo DialInfo => null;
        public CallState CallState { get; private set; }
        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<AudioData> AudioReceived;

        void SetState(CallState state)
        {
            var prev = CallState;
            if (prev == state) return;
            CallState = state;
            CallStateChanged?.Invoke(this, new CallStateChangedArgs(prev, state));
        }

        public void Start()
        {
            var target = LocalSoftPhone.Find(_number);
            if (target == null)
            {
                SetState(CallState.NotFound);
                return;
            }
            SetState(CallState.Ringing);
            var incoming = new LocalPhoneCall(target.Phone, target, _line.SIPAccount.UserName);
            incoming._peer = this;
            _peer = incoming;
            incoming.SetState(CallState.Ringing);
            target.Phone.Ring(incoming);
        }

        public void Answer()
        {
            if (_peer == null || CallState != CallState.Ringing) return;
            SetState(CallState.Answered);
            _peer.SetState(CallState.Answered);
        }

        public void Answer(CallType callType)
        {
            Answer();
        }

        public void HangUp()
        {
            if (CallState.IsCallEnded()) return;
            SetState(CallState.Completed);
            _peer?.HangUp();
        }

        public void AttendedTransfer(ICall target)
        {
        }

        public void SendAudio(AudioData data)
        {
            if (CallState != CallState.Answered || _peer == null) return;
            _peer.AudioReceived?.Invoke(_peer, data);
        }
    }
}

namespace Ozeki.Media
{
    /// <summary>A call whose audio is carried inside this process (the softphone stand-in's calls).</summary>
    public interface ILocalAudioCall
    {
        void SendAudio(AudioData data);
        event EventHandler<AudioData> AudioReceived;
    }
}
