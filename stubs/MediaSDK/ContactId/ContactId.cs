// Stand-in for the VoIP SDK's Contact ID (Ademco, SIA DC-05) support that the alarm sender and
// receiver (050) and the PBX's alarm commands (174) name: the "ACCT MT Q XYZ GG CCC" message, its
// 16-digit DTMF form with the checksum digit S, and the audio handler that carries it in a call:
// the receiver sends the handshake (1400 Hz then 2300 Hz, 100 ms each), the sender answers with the
// message as DTMF tones (50 ms tone, 50 ms pause), the receiver decodes them (Goertzel filters),
// checks the sum and sends the kissoff (1400 Hz, 800 ms). Audio is 8 kHz mono 16-bit PCM in 20 ms
// packets, sent in real time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public enum ContactIdMessageType
    {
        Alarm = 18,
        AlarmOptional = 98
    }

    public enum ContactIdEventQualifier
    {
        NewEvent = 1,
        NewSignal = 1,
        NewRestore = 3,
        PreviouslyReported = 6
    }

    /// <summary>One Contact ID message: account, message type, qualifier, event code, partition, zone.</summary>
    public class ContactIdAlarm
    {
        const string DigitChars = "0123456789BCDEF";

        public string AccountNumber { get; set; }
        public ContactIdMessageType MessageType { get; set; }
        public ContactIdEventQualifier EventQualifier { get; set; }
        public string EventCode { get; set; }
        public string PartitionNumber { get; set; }
        public string ZoneNumber { get; set; }

        public ContactIdAlarm()
        {
            MessageType = ContactIdMessageType.Alarm;
            EventQualifier = ContactIdEventQualifier.NewEvent;
        }

        /// <summary>"ACCT MT Q XYZ GG CCC", e.g. "1234 18 1 131 01 015".</summary>
        public string ToValueString()
        {
            return AccountNumber + " " + ((int)MessageType).ToString("00") + " " + (int)EventQualifier + " " +
                   EventCode + " " + PartitionNumber + " " + ZoneNumber;
        }

        /// <summary>The 16 digits sent: the 15 message digits and the checksum digit S.</summary>
        public string ToMessage()
        {
            var digits = AccountNumber + ((int)MessageType).ToString("00") + (int)EventQualifier + EventCode + PartitionNumber + ZoneNumber;
            return digits + DigitChar(Checksum(digits));
        }

        /// <summary>
        /// The checksum digit S (1..15) of message digits: the sum of all digit values, 0 counting
        /// as 10, and S is a multiple of 15.
        /// </summary>
        public static int Checksum(string digits)
        {
            var sum = digits.Sum(DigitValue);
            return 15 - sum % 15;
        }

        /// <summary>The digit of a value 1..15: 10 is '0', 11..15 are 'B'..'F'.</summary>
        public static char DigitChar(int value)
        {
            return value == 10 ? '0' : value < 10 ? (char)('0' + value) : "BCDEF"[value - 11];
        }

        /// <summary>The value of a Contact ID digit: '0' is 10, 'B'..'F' are 11..15 ('*' is E, '#' is F).</summary>
        public static int DigitValue(char c)
        {
            if (c == '0') return 10;
            if (c >= '1' && c <= '9') return c - '0';
            if (c == '*') return 14;
            if (c == '#') return 15;
            var i = DigitChars.IndexOf(char.ToUpperInvariant(c));
            if (i < 10) throw new FormatException("Not a Contact ID digit: " + c);
            return i + 1;
        }

        /// <summary>
        /// Reads "ACCT MT Q XYZ GG CCC" (spaces or colons between the parts), with an optional
        /// seventh part, the checksum digit, which must then match. Null when the text is not one.
        /// </summary>
        public static ContactIdAlarm FromValueString(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var parts = text.Trim().Split(new[] { ' ', ':', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 6 && parts.Length != 7) return null;
            var alarm = FromParts(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
            if (alarm == null) return null;
            if (parts.Length == 7 && (parts[6].Length != 1 || !CheckMessage(alarm.ToMessage().Substring(0, 15) + parts[6]))) return null;
            return alarm;
        }

        /// <summary>Reads the 16 digits received; null when their checksum or layout is wrong.</summary>
        public static ContactIdAlarm FromMessage(string digits)
        {
            if (digits == null || digits.Length != 16 || !CheckMessage(digits)) return null;
            return FromParts(digits.Substring(0, 4), digits.Substring(4, 2), digits.Substring(6, 1),
                digits.Substring(7, 3), digits.Substring(10, 2), digits.Substring(12, 3));
        }

        /// <summary>True when the digits' values (the checksum digit included) add up to a multiple of 15.</summary>
        public static bool CheckMessage(string digits)
        {
            try
            {
                return digits.Sum(DigitValue) % 15 == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static ContactIdAlarm FromParts(string acct, string mt, string q, string xyz, string gg, string ccc)
        {
            if (acct.Length != 4 || !acct.All(c => DigitChars.IndexOf(char.ToUpperInvariant(c)) >= 0)) return null;
            if (!IsDecimal(mt, 2) || !IsDecimal(q, 1) || !IsDecimal(xyz, 3) || !IsDecimal(gg, 2) || !IsDecimal(ccc, 3)) return null;
            var type = int.Parse(mt);
            var qualifier = int.Parse(q);
            if (!Enum.IsDefined(typeof(ContactIdMessageType), type) || !Enum.IsDefined(typeof(ContactIdEventQualifier), qualifier)) return null;
            return new ContactIdAlarm
            {
                AccountNumber = acct.ToUpperInvariant(),
                MessageType = (ContactIdMessageType)type,
                EventQualifier = (ContactIdEventQualifier)qualifier,
                EventCode = xyz,
                PartitionNumber = gg,
                ZoneNumber = ccc
            };
        }

        static bool IsDecimal(string s, int length)
        {
            return s.Length == length && s.All(char.IsDigit);
        }

        public override string ToString()
        {
            return ToValueString();
        }
    }

    /// <summary>A Contact ID message received.</summary>
    public class ContactIdNotificationEventArg : EventArgs
    {
        static readonly Dictionary<string, string> EventNames = new Dictionary<string, string>
        {
            { "100", "Medical" }, { "101", "Personal emergency" }, { "110", "Fire" }, { "111", "Smoke" },
            { "120", "Panic" }, { "121", "Duress" }, { "122", "Silent" }, { "123", "Audible" },
            { "130", "Burglary" }, { "131", "Perimeter" }, { "132", "Interior" }, { "133", "24 hour" },
            { "134", "Entry/exit" }, { "135", "Day/night" }, { "137", "Tamper" }, { "150", "24 hour non-burglary" },
            { "301", "AC loss" }, { "302", "Low system battery" }, { "401", "Open/close by user" },
            { "570", "Bypass" }, { "602", "Periodic test report" }
        };

        public string AccountNumber { get; set; }
        public ContactIdMessageType MessageType { get; set; }
        public ContactIdEventQualifier EventQualifier { get; set; }
        public string EventCode { get; set; }
        public string PartitionNumber { get; set; }
        public string ZoneNumber { get; set; }

        public ContactIdNotificationEventArg() { }

        public ContactIdNotificationEventArg(ContactIdAlarm alarm)
        {
            AccountNumber = alarm.AccountNumber;
            MessageType = alarm.MessageType;
            EventQualifier = alarm.EventQualifier;
            EventCode = alarm.EventCode;
            PartitionNumber = alarm.PartitionNumber;
            ZoneNumber = alarm.ZoneNumber;
        }

        public string EventName
        {
            get { return EventCode != null && EventNames.TryGetValue(EventCode, out var name) ? name : "Unknown"; }
        }

        public ContactIdAlarm Alarm
        {
            get
            {
                return new ContactIdAlarm
                {
                    AccountNumber = AccountNumber, MessageType = MessageType, EventQualifier = EventQualifier,
                    EventCode = EventCode, PartitionNumber = PartitionNumber, ZoneNumber = ZoneNumber
                };
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ContactIdNotificationEventArg o && o.Alarm.ToValueString() == Alarm.ToValueString();
        }

        public override int GetHashCode()
        {
            return Alarm.ToValueString().GetHashCode();
        }

        public override string ToString()
        {
            return "account " + AccountNumber + ", event " + EventCode + " (" + EventName + "), " + EventQualifier +
                   ", partition " + PartitionNumber + ", zone " + ZoneNumber;
        }
    }

    public class ContactIDSendEventArgs : EventArgs
    {
        public ContactIdAlarm Message { get; private set; }

        public ContactIDSendEventArgs(ContactIdAlarm message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Carries Contact ID messages over a call's audio. With messages queued (SendNotification)
    /// Start makes it the sender, else the receiver.
    /// </summary>
    public class ContactIdHandler : AudioHandler
    {
        const int Rate = 8000;
        const int Block = 160;
        static readonly AudioFormat Pcm = new AudioFormat(8000, 1, 16, 20);
        static readonly double[] Low = { 697, 770, 852, 941 };
        static readonly double[] High = { 1209, 1336, 1477, 1633 };
        const string Keys = "123A456B789C*0#D";

        enum Role { Idle, WaitHandshake, WaitKissoff, WaitDigits }

        readonly object _sync = new object();
        readonly Queue<ContactIdAlarm> _toSend = new Queue<ContactIdAlarm>();
        readonly List<short> _samples = new List<short>();
        readonly System.Text.StringBuilder _digits = new System.Text.StringBuilder();
        BlockingCollection<byte[]> _out;
        Thread _player;
        Role _role;
        bool _saw1400;
        int _kissoffBlocks;
        char _lastKey;

        public event EventHandler<ContactIdNotificationEventArg> ReceivedNotification;
        public event EventHandler<ContactIDSendEventArgs> ContactIdSendSuccessful;
        public event EventHandler<ContactIDSendEventArgs> ContactIdSendFailed;
        public event EventHandler ContactIdSendCompleted;

        public ContactIdHandler() : base(new List<AudioFormat> { Pcm })
        {
        }

        public override AudioFormat GetAudioFormat()
        {
            return Pcm;
        }

        public void SendNotification(ContactIdAlarm alarm)
        {
            lock (_sync) _toSend.Enqueue(alarm);
        }

        public void SendNotification(string accountNumber, ContactIdEventQualifier qualifier, string eventCode, string partitionNumber, string zoneNumber, ContactIdMessageType messageType)
        {
            SendNotification(new ContactIdAlarm
            {
                AccountNumber = accountNumber, EventQualifier = qualifier, EventCode = eventCode,
                PartitionNumber = partitionNumber, ZoneNumber = zoneNumber, MessageType = messageType
            });
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_role != Role.Idle) return;
                _out = new BlockingCollection<byte[]>();
                _player = new Thread(Play) { IsBackground = true, Name = "Contact ID audio" };
                _player.Start(_out);
                _samples.Clear();
                _digits.Clear();
                _saw1400 = false;
                _kissoffBlocks = 0;
                _lastKey = '\0';
                if (_toSend.Count > 0)
                {
                    _role = Role.WaitHandshake;
                }
                else
                {
                    _role = Role.WaitDigits;
                    Queue(Silence(500), Tone(1400, 0, 100), Silence(100), Tone(2300, 0, 100));
                }
            }
        }

        public void Stop()
        {
            List<ContactIdAlarm> failed;
            lock (_sync)
            {
                if (_role == Role.Idle) return;
                _role = Role.Idle;
                _out.CompleteAdding();
                failed = _toSend.ToList();
                _toSend.Clear();
            }
            foreach (var alarm in failed)
                ContactIdSendFailed?.Invoke(this, new ContactIDSendEventArgs(alarm));
        }

        protected override void Dispose(bool disposing)
        {
            Stop();
            base.Dispose(disposing);
        }

        public override void OnDataReceived(object sender, AudioData data)
        {
            var events = new List<Action>();
            lock (_sync)
            {
                if (_role == Role.Idle || data?.Data == null) return;
                for (var i = 0; i + 1 < data.Data.Length; i += 2)
                    _samples.Add((short)(data.Data[i] | (data.Data[i + 1] << 8)));
                while (_samples.Count >= Block)
                {
                    var block = _samples.GetRange(0, Block).Select(s => s / 32768.0).ToArray();
                    _samples.RemoveRange(0, Block);
                    Analyse(block, events);
                }
            }
            foreach (var e in events) e();
        }

        void Analyse(double[] block, List<Action> events)
        {
            var energy = block.Sum(x => x * x);
            var quiet = energy < Block * 1e-5;
            switch (_role)
            {
                case Role.WaitHandshake:
                    if (quiet) return;
                    if (Share(block, 1400, energy) > 0.5) _saw1400 = true;
                    else if (_saw1400 && Share(block, 2300, energy) > 0.5) SendNext();
                    return;
                case Role.WaitKissoff:
                    if (!quiet && Share(block, 1400, energy) > 0.5)
                    {
                        if (++_kissoffBlocks < 20) return;
                        _kissoffBlocks = 0;
                        var sent = _toSend.Dequeue();
                        events.Add(() => ContactIdSendSuccessful?.Invoke(this, new ContactIDSendEventArgs(sent)));
                        if (_toSend.Count > 0)
                        {
                            Queue(Silence(250));
                            SendNext();
                        }
                        else
                        {
                            _role = Role.WaitHandshake;
                            _saw1400 = false;
                            events.Add(() => ContactIdSendCompleted?.Invoke(this, EventArgs.Empty));
                        }
                    }
                    else _kissoffBlocks = 0;
                    return;
                case Role.WaitDigits:
                    var key = quiet ? '\0' : Key(block, energy);
                    if (key != '\0' && key != _lastKey) _digits.Append(key);
                    _lastKey = key;
                    if (_digits.Length < 16) return;
                    var digits = _digits.ToString();
                    _digits.Clear();
                    var alarm = ContactIdAlarm.FromMessage(digits);
                    if (alarm == null) return;
                    Queue(Silence(200), Tone(1400, 0, 800));
                    var args = new ContactIdNotificationEventArg(alarm);
                    events.Add(() => ReceivedNotification?.Invoke(this, args));
                    return;
            }
        }

        void SendNext()
        {
            var message = _toSend.Peek().ToMessage();
            var parts = new List<short[]> { Silence(250) };
            foreach (var c in message)
            {
                var k = Keys.IndexOf(c == 'E' ? '*' : c == 'F' ? '#' : c);
                parts.Add(Tone(Low[k / 4], High[k % 4], 50));
                parts.Add(Silence(50));
            }
            Queue(parts.ToArray());
            _role = Role.WaitKissoff;
            _kissoffBlocks = 0;
        }

        /// <summary>The DTMF key of a block, or '\0' when no key's two tones dominate it.</summary>
        static char Key(double[] block, double energy)
        {
            var low = Low.Select(f => Share(block, f, energy)).ToArray();
            var high = High.Select(f => Share(block, f, energy)).ToArray();
            var li = Array.IndexOf(low, low.Max());
            var hi = Array.IndexOf(high, high.Max());
            if (low[li] < 0.2 || high[hi] < 0.2) return '\0';
            var key = Keys[li * 4 + hi];
            return key == '*' ? 'E' : key == '#' ? 'F' : key;
        }

        /// <summary>The part of the block's energy at frequency f (Goertzel); about 1 for a pure tone.</summary>
        static double Share(double[] block, double f, double energy)
        {
            var coeff = 2 * Math.Cos(2 * Math.PI * f / Rate);
            double s1 = 0, s2 = 0;
            foreach (var x in block)
            {
                var s = x + coeff * s1 - s2;
                s2 = s1;
                s1 = s;
            }
            var power = s1 * s1 + s2 * s2 - coeff * s1 * s2;
            return power / (energy * block.Length / 2);
        }

        static short[] Tone(double f1, double f2, int ms)
        {
            var n = Rate * ms / 1000;
            var pcm = new short[n];
            for (var i = 0; i < n; i++)
            {
                var v = Math.Sin(2 * Math.PI * f1 * i / Rate) + (f2 > 0 ? Math.Sin(2 * Math.PI * f2 * i / Rate) : 0);
                pcm[i] = (short)(v * (f2 > 0 ? 8000 : 12000));
            }
            return pcm;
        }

        static short[] Silence(int ms)
        {
            return new short[Rate * ms / 1000];
        }

        void Queue(params short[][] parts)
        {
            var all = parts.SelectMany(p => p).ToArray();
            for (var i = 0; i < all.Length; i += Block)
            {
                var n = Math.Min(Block, all.Length - i);
                var bytes = new byte[Block * 2];
                for (var j = 0; j < n; j++)
                {
                    bytes[2 * j] = (byte)all[i + j];
                    bytes[2 * j + 1] = (byte)(all[i + j] >> 8);
                }
                _out.Add(bytes);
            }
        }

        /// <summary>Sends the queued packets one per 20 ms; silence when none is queued.</summary>
        void Play(object state)
        {
            var queue = (BlockingCollection<byte[]>)state;
            var clock = Stopwatch.StartNew();
            long sent = 0;
            while (!queue.IsCompleted)
            {
                var wait = sent * 20 - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
                if (!queue.TryTake(out var packet)) packet = new byte[Block * 2];
                sent++;
                SendData(new AudioData(Pcm, packet));
            }
        }
    }
}
