// Stand-in for the absent media SDK's DTMF tone player: it sends the two sine waves of a DTMF digit
// (ITU-T Q.23) as 8 kHz 16-bit PCM into the media graph, one packet every 20 ms, until stopped.
using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    public class DtmfEventWavePlayer : AudioSender
    {
        private static readonly int[] LowTones = { 941, 697, 697, 697, 770, 770, 770, 852, 852, 852, 941, 941, 697, 770, 852, 941 };
        private static readonly int[] HighTones = { 1336, 1209, 1336, 1477, 1209, 1336, 1477, 1209, 1336, 1477, 1209, 1477, 1633, 1633, 1633, 1633 };

        private readonly AudioFormat _format = new AudioFormat();
        private readonly object _sync = new object();
        private MediaTimer _timer;
        private int _digit;
        private long _sample;
        private uint _timestamp;

        public override AudioFormat GetAudioFormat() => _format;

        /// <summary>Starts the tone of a digit (0-9, 10 = *, 11 = #, 12-15 = A-D).</summary>
        public void Start(int digit)
        {
            lock (_sync)
            {
                _digit = Math.Clamp(digit, 0, 15);
                _sample = 0;
                if (_timer == null)
                {
                    _timer = new MediaTimer(_format.PacketizationTime);
                    _timer.Tick += OnTick;
                }
                _timer.Start();
            }
        }

        public void Stop()
        {
            lock (_sync)
                _timer?.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            byte[] packet;
            lock (_sync)
            {
                int samples = _format.SampleRate * _format.PacketizationTime / 1000;
                packet = new byte[samples * 2];
                for (int i = 0; i < samples; i++, _sample++)
                {
                    double t = (double)_sample / _format.SampleRate;
                    double v = 0.35 * Math.Sin(2 * Math.PI * LowTones[_digit] * t) + 0.35 * Math.Sin(2 * Math.PI * HighTones[_digit] * t);
                    short s = (short)(v * short.MaxValue);
                    packet[2 * i] = (byte)s;
                    packet[2 * i + 1] = (byte)(s >> 8);
                }
                _timestamp += (uint)_format.PacketizationTime;
            }
            SendMediaData(new AudioData(_format, packet, _timestamp));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                lock (_sync)
                    _timer?.Dispose();
            base.Dispose(disposing);
        }
    }
}
