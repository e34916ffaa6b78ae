// Stand-in of an operator's SMSC (Short Message Service Center) that speaks SMPP 3.4 over TCP on
// 127.0.0.1, for the SMPP client connection (folder 176). A PDU is a 16-byte big-endian header
// (command_length, command_id, command_status, sequence_number) and a body of C-octet strings and
// integers. It does the SMSC's part:
//  - bind_transceiver/bind_transmitter/bind_receiver (system_id, password, system_type,
//    interface_version, addr_ton, addr_npi, address_range) -> the _resp with its own system_id and
//    ESME_ROK, or ESME_RINVSYSID / ESME_RINVPASWD for a wrong system_id or password;
//  - submit_sm (before a bind: ESME_RINVBNDSTS) -> submit_sm_resp with a message id it makes; it
//    logs the source, the destination and the text (data_coding 0/1/3 as 8-bit, 8 as UCS-2, the
//    UDH skipped when esm_class has UDHI, or the message_payload TLV);
//  - when the submit_sm asked for a receipt (registered_delivery bit 0), a deliver_sm to the
//    transceiver/receiver session after a short delay: esm_class 0x04, source and destination
//    swapped, the text "id:<id> sub:001 dlvrd:001 submit date:YYMMDDhhmm done date:YYMMDDhhmm
//    stat:DELIVRD err:000 text:<first 20 characters>" and the receipted_message_id and
//    message_state TLVs; deliver_sm_resp is logged;
//  - enquire_link -> enquire_link_resp; unbind -> unbind_resp and the session ends; any other
//    command -> generic_nack with ESME_RINVCMDID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmppSmsc
{
    /// <summary>
    /// Serve gives each accepted TCP connection a Session on its own thread. Session.Run reads a
    /// 16-byte header and then command_length minus 16 body bytes, and hands both to Handle until
    /// the stream ends or Handle returns false. Accepted messages go to the shared submitted list
    /// and every log line to log, each under its own lock, and Messages and LogLines hand out
    /// copies of them. All replies go through Send, whose writeLock keeps a receipt thread's
    /// deliver_sm from interleaving with a reply on the same stream.
    /// </summary>
    public class SmppSmscServer : IDisposable
    {
        public const uint GenericNack = 0x80000000, BindReceiver = 0x01, BindTransmitter = 0x02, SubmitSm = 0x04,
            DeliverSm = 0x05, Unbind = 0x06, BindTransceiver = 0x09, EnquireLink = 0x15, Resp = 0x80000000;
        public const uint EsmeRok = 0x00, EsmeRinvcmdid = 0x03, EsmeRinvbndsts = 0x04, EsmeRinvpaswd = 0x0E, EsmeRinvsysid = 0x0F;
        const ushort TlvReceiptedMessageId = 0x001E, TlvMessageState = 0x0427, TlvMessagePayload = 0x0424;

        /// <summary>A message the SMSC accepted.</summary>
        public class Submitted
        {
            public string MessageId, Source, Destination, Text;
        }

        private readonly TcpListener listener;
        private readonly string systemId, password;
        private int nextId = 0x5A1000;
        private readonly List<Submitted> submitted = new List<Submitted>();
        private readonly List<string> log = new List<string>();

        /// <summary>Milliseconds between a submit_sm_resp and its delivery receipt.</summary>
        public int ReceiptDelay { get; set; } = 500;

        /// <summary>The receipt's stat field (DELIVRD, UNDELIV ...).</summary>
        public string ReceiptStatus { get; set; } = "DELIVRD";

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmppSmscServer(int port, string systemId, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.systemId = systemId;
            this.password = password;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "SmppSmsc" }.Start();
            Log("listening on " + listener.LocalEndpoint);
        }

        public List<Submitted> Messages
        {
            get { lock (submitted) return new List<Submitted>(submitted); }
        }

        public List<string> LogLines
        {
            get { lock (log) return new List<string>(log); }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
            }
        }

        private class Session
        {
            private readonly SmppSmscServer smsc;
            private readonly TcpClient client;
            private NetworkStream stream;
            private readonly object writeLock = new object();
            private uint bound;   // the bind command of the session, 0 before a bind
            private uint sequence = 0x40000000;

            public Session(SmppSmscServer smsc, TcpClient client)
            {
                this.smsc = smsc;
                this.client = client;
            }

            public void Run()
            {
                using (client)
                using (stream = client.GetStream())
                {
                    try
                    {
                        byte[] header;
                        while ((header = ReadExactly(stream, 16)) != null)
                        {
                            uint length = Word(header, 0), command = Word(header, 4), status = Word(header, 8), seq = Word(header, 12);
                            byte[] body = length > 16 ? ReadExactly(stream, (int)length - 16) : new byte[0];
                            if (body == null || !Handle(command, status, seq, body))
                                return;
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                smsc.Log("session closed");
            }

            /// <summary>
            /// Answers one PDU; false ends the session.
            /// </summary>
            private bool Handle(uint command, uint status, uint seq, byte[] body)
            {
                int i = 0;
                switch (command)
                {
                    case BindTransceiver:
                    case BindTransmitter:
                    case BindReceiver:
                        string name = CString(body, ref i), pass = CString(body, ref i), systemType = CString(body, ref i);
                        byte version = i < body.Length ? body[i] : (byte)0;
                        uint result = name != smsc.systemId ? EsmeRinvsysid : pass != smsc.password ? EsmeRinvpaswd : EsmeRok;
                        smsc.Log(BindName(command) + " system_id " + name + " system_type \"" + systemType + "\" interface_version 0x" + version.ToString("X2") + (result == EsmeRok ? " accepted" : " refused"));
                        // The bind response's system_id is always the fixed text SmppSmsc, not a
                        // configured name.
                        Send(command | Resp, result, seq, result == EsmeRok ? CStrings("SmppSmsc") : new byte[0]);
                        if (result != EsmeRok)
                            return false;
                        bound = command;
                        return true;
                    case EnquireLink:
                        Send(EnquireLink | Resp, EsmeRok, seq, new byte[0]);
                        return true;
                    case Unbind:
                        smsc.Log("unbind");
                        Send(Unbind | Resp, EsmeRok, seq, new byte[0]);
                        return false;
                    case SubmitSm:
                        if (bound == 0 || bound == BindReceiver)
                        {
                            Send(SubmitSm | Resp, EsmeRinvbndsts, seq, new byte[0]);
                            return true;
                        }
                        Submit(seq, body);
                        return true;
                    case DeliverSm | Resp:
                        smsc.Log("deliver_sm_resp seq " + seq + " status 0x" + status.ToString("X8"));
                        return true;
                    case EnquireLink | Resp:
                    case GenericNack:
                        return true;
                }
                smsc.Log("unknown command 0x" + command.ToString("X8"));
                Send(GenericNack, EsmeRinvcmdid, seq, new byte[0]);
                return true;
            }

            private void Submit(uint seq, byte[] body)
            {
                int i = 0;
                CString(body, ref i);                       // service_type
                byte sourceTon = body[i];
                i += 2;                                     // source_addr_ton, source_addr_npi
                string source = Address(sourceTon, CString(body, ref i));
                byte destinationTon = body[i];
                i += 2;                                     // dest_addr_ton, dest_addr_npi
                string destination = Address(destinationTon, CString(body, ref i));
                byte esmClass = body[i++];
                i += 2;                                     // protocol_id, priority_flag
                CString(body, ref i);                       // schedule_delivery_time
                CString(body, ref i);                       // validity_period
                byte registeredDelivery = body[i++];
                i++;                                        // replace_if_present_flag
                byte dataCoding = body[i++];
                i++;                                        // sm_default_msg_id
                int smLength = body[i++];
                byte[] shortMessage = new byte[smLength];
                Array.Copy(body, i, shortMessage, 0, smLength);
                i += smLength;
                // The message_payload TLV carries the text when short_message is empty.
                while (i + 4 <= body.Length)
                {
                    ushort tag = (ushort)(body[i] << 8 | body[i + 1]);
                    int len = body[i + 2] << 8 | body[i + 3];
                    if (tag == TlvMessagePayload && smLength == 0)
                    {
                        shortMessage = new byte[len];
                        Array.Copy(body, i + 4, shortMessage, 0, len);
                    }
                    i += 4 + len;
                }
                int start = (esmClass & 0x40) != 0 && shortMessage.Length > 0 ? shortMessage[0] + 1 : 0;
                // Every data_coding but 8 is decoded as Latin-1, including 0 (which SMPP 3.4
                // defines as the SMSC default alphabet) and 2 and 4 (8-bit binary), so such text
                // shows as Latin-1 characters, unlike on an SMSC that uses another default
                // alphabet.
                string text = dataCoding == 0x08
                    ? Encoding.BigEndianUnicode.GetString(shortMessage, start, shortMessage.Length - start)
                    : Encoding.Latin1.GetString(shortMessage, start, shortMessage.Length - start);

                string id = Interlocked.Increment(ref smsc.nextId).ToString("X8");
                var message = new Submitted { MessageId = id, Source = source, Destination = destination, Text = text };
                lock (smsc.submitted)
                    smsc.submitted.Add(message);
                smsc.Log("submit_sm from " + source + " to " + destination + " \"" + text + "\" -> message id " + id);
                DateTime submitDate = DateTime.Now;
                Send(SubmitSm | Resp, EsmeRok, seq, CStrings(id));

                // Receipts go back only on the session that submitted and only when it is bound as
                // transceiver; under SMPP 3.4 an SMSC also delivers them to a separate
                // bind_receiver session, which this stub never does.
                if ((registeredDelivery & 0x01) != 0 && bound == BindTransceiver)
                {
                    new Thread(() =>
                    {
                        Thread.Sleep(smsc.ReceiptDelay);
                        try
                        {
                            SendReceipt(message, submitDate);
                        }
                        catch (Exception)
                        {
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            /// <summary>
            /// The SMSC delivery receipt (SMPP 3.4 appendix B) as a deliver_sm with esm_class 0x04.
            /// </summary>
            private void SendReceipt(Submitted message, DateTime submitDate)
            {
                string stat = smsc.ReceiptStatus;
                string original = message.Text.Length > 20 ? message.Text.Substring(0, 20) : message.Text;
                // sub and err are fixed, and dlvrd is 001 only when stat is DELIVRD, whatever the
                // message.
                string receipt = "id:" + message.MessageId + " sub:001 dlvrd:" + (stat == "DELIVRD" ? "001" : "000") +
                    " submit date:" + submitDate.ToString("yyMMddHHmm") + " done date:" + DateTime.Now.ToString("yyMMddHHmm") +
                    " stat:" + stat + " err:000 text:" + original;
                byte[] text = Encoding.Latin1.GetBytes(receipt);
                var body = new List<byte>();
                body.AddRange(CStrings(""));                // service_type
                AddAddress(body, message.Destination);      // source: the handset
                AddAddress(body, message.Source);
                body.Add(0x04);                             // esm_class: SMSC delivery receipt
                body.Add(0); body.Add(0);                   // protocol_id, priority_flag
                body.AddRange(CStrings("", ""));            // schedule_delivery_time, validity_period
                body.Add(0); body.Add(0);                   // registered_delivery, replace_if_present_flag
                body.Add(0); body.Add(0);                   // data_coding, sm_default_msg_id
                body.Add((byte)text.Length);
                body.AddRange(text);
                AddTlv(body, TlvReceiptedMessageId, CStrings(message.MessageId));
                // message_state is 2 (DELIVERED) for DELIVRD and 5 (UNDELIVERABLE) for any other
                // stat, whereas SMPP 3.4 gives other states their own values, for example 3 for
                // EXPIRED and 8 for REJECTED.
                AddTlv(body, TlvMessageState, new byte[] { stat == "DELIVRD" ? (byte)2 : (byte)5 });
                smsc.Log("deliver_sm receipt to " + message.Source + " \"" + receipt + "\"");
                Send(DeliverSm, EsmeRok, Interlocked.Increment(ref sequence), body.ToArray());
            }

            private void Send(uint command, uint status, uint seq, byte[] body)
            {
                byte[] pdu = Pdu(command, status, seq, body);
                lock (writeLock)
                {
                    stream.Write(pdu, 0, pdu.Length);
                    stream.Flush();
                }
            }
        }

        /// <summary>
        /// An international number (TON 1) is shown with its "+".
        /// </summary>
        private static string Address(byte ton, string digits)
        {
            return ton == 1 && digits.Length > 0 ? "+" + digits : digits;
        }

        private static void AddAddress(List<byte> body, string address)
        {
            bool international = address.StartsWith("+");
            body.Add(international ? (byte)1 : (byte)0);    // ton
            body.Add(1);                                    // npi: ISDN
            body.AddRange(CStrings(international ? address.Substring(1) : address));
        }

        private static string BindName(uint command)
        {
            return command == BindTransceiver ? "bind_transceiver" : command == BindTransmitter ? "bind_transmitter" : "bind_receiver";
        }

        public static byte[] Pdu(uint command, uint status, uint seq, byte[] body)
        {
            var pdu = new List<byte>();
            foreach (uint word in new[] { (uint)(16 + body.Length), command, status, seq })
                pdu.AddRange(new[] { (byte)(word >> 24), (byte)(word >> 16), (byte)(word >> 8), (byte)word });
            pdu.AddRange(body);
            return pdu.ToArray();
        }

        private static void AddTlv(List<byte> body, ushort tag, byte[] value)
        {
            body.Add((byte)(tag >> 8)); body.Add((byte)tag);
            body.Add((byte)(value.Length >> 8)); body.Add((byte)value.Length);
            body.AddRange(value);
        }

        public static byte[] CStrings(params string[] values)
        {
            var bytes = new List<byte>();
            foreach (string value in values)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(value));
                bytes.Add(0);
            }
            return bytes.ToArray();
        }

        private static string CString(byte[] body, ref int index)
        {
            int end = Array.IndexOf(body, (byte)0, index);
            if (end < 0)
                end = body.Length;
            string text = Encoding.ASCII.GetString(body, index, end - index);
            index = end + 1;
            return text;
        }

        private static uint Word(byte[] data, int index)
        {
            return (uint)(data[index] << 24 | data[index + 1] << 16 | data[index + 2] << 8 | data[index + 3]);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) <= 0)
                    return null;
            return data;
        }

        private void Log(string text)
        {
            lock (log)
                log.Add(text);
            Console.WriteLine("[smsc] " + text);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// SmppSmsc --port 2775 --system-id user --password pw [--receipt-delay ms] [--status DELIVRD|UNDELIV|...]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var o = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                o[args[i]] = args[i + 1];
            string port, systemId, password, delay, status;
            if (!o.TryGetValue("--port", out port) || !o.TryGetValue("--system-id", out systemId) || !o.TryGetValue("--password", out password))
            {
                Console.WriteLine("usage: SmppSmsc --port <port> --system-id <name> --password <pw> [--receipt-delay <ms>] [--status DELIVRD|UNDELIV|...]");
                return 2;
            }
            using (var server = new SmppSmscServer(int.Parse(port), systemId, password))
            {
                if (o.TryGetValue("--receipt-delay", out delay))
                    server.ReceiptDelay = int.Parse(delay);
                if (o.TryGetValue("--status", out status))
                    server.ReceiptStatus = status;
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
