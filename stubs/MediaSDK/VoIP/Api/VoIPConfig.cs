// Stand-in for the absent VoIP SDK: the codec list, video quality, certificates and other
// settings the PBX configurator reads and sets, and the conference room of the ring groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>A codec the PBX may offer in SDP.</summary>
    public class CodecInfo
    {
        public int PayloadType { get; set; }
        public string CodecName { get; set; }
        public int ClockRate { get; set; }
        public CodecMediaType MediaType { get; set; }
        public bool Enabled { get; set; }

        public CodecInfo() { }

        public CodecInfo(int payloadType, string codecName, int clockRate, CodecMediaType mediaType)
        {
            PayloadType = payloadType; CodecName = codecName; ClockRate = clockRate; MediaType = mediaType; Enabled = true;
        }

        public override string ToString() { return CodecName + " (" + PayloadType + ")"; }
    }
}

namespace Ozeki.VoIP
{
    public class CertificateInfo
    {
        public string Password { get; private set; }
        public X509Certificate2 Certificate { get; private set; }

        public CertificateInfo(string password, X509Certificate2 certificate)
        {
            Password = password;
            Certificate = certificate;
        }
    }

    public class ConferenceRoom : IDisposable
    {
        readonly List<ICall> _participants = new List<ICall>();
        bool _started;

        public event EventHandler<VoIPEventArgs<ICall>> CallConnected;
        public event EventHandler<VoIPEventArgs<ICall>> CallDisconnected;

        public int ParticipantCount { get { lock (_participants) return _participants.Count; } }

        /// <summary>
        /// Starting or stopping only sets the flag that IsStarted reads, while the SDK's conference
        /// room begins or ends mixing the participants' audio at this call.
        /// </summary>
        public void StartConferencing() { _started = true; }

        public void StopConferencing() { _started = false; }

        public void AddToConference(ICall call)
        {
            lock (_participants)
            {
                if (_participants.Contains(call)) return;
                _participants.Add(call);
            }
            call.CallStateChanged += Call_CallStateChanged;
            if (CallConnected != null) CallConnected(this, new VoIPEventArgs<ICall>(call));
        }

        public void RemoveFromConference(ICall call)
        {
            lock (_participants)
            {
                if (!_participants.Remove(call)) return;
            }
            call.CallStateChanged -= Call_CallStateChanged;
            if (CallDisconnected != null) CallDisconnected(this, new VoIPEventArgs<ICall>(call));
        }

        void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State.IsCallEnded()) RemoveFromConference((ICall)sender);
        }

        // The PBX proxies the phones' media, so no audio is mixed into the room.
        public void ConnectSender(IAudioSender sender) { }
        public void DisconnectSender(IAudioSender sender) { }
        public void ConnectReceiver(IAudioReceiver receiver) { }
        public void DisconnectReceiver(IAudioReceiver receiver) { }

        public bool IsStarted { get { return _started; } }

        public void Dispose()
        {
            foreach (var call in _participants.ToList()) RemoveFromConference(call);
        }
    }
}

namespace Ozeki.Common
{
    public static class UniqueIdGenerator
    {
        public static string GenerateId() { return Guid.NewGuid().ToString("N"); }
    }
}
