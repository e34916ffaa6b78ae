// Stand-in of an operator's USSD gateway (the binary-PDU TCP server the vallaDex driver, folder
// 162, connects to). A PDU is a 20-byte header of little-endian 32-bit words (length, command id,
// status, sender CB, receiver CB) and a body of bytes and NUL-terminated ASCII strings. On
// 127.0.0.1 it does the gateway's part:
//  - Bind (0x65: account, password, system type, interface version) -> BindResp (0x67) with the
//    account and status 0, or status 1 and no account for a wrong account or password;
//  - Shake (0x83) -> ShakeResp (0x84); UnBind (0x66) -> UnBindResp (0x68);
//  - Begin (0x6F) / Continue (0x70) (version, op type, MSISDN, service code, code scheme, USSD
//    string) are logged; with Echo set, the handset answers with a Continue carrying "Re: <text>",
//    addressed to the sender's CB; End (0x71) closes the dialogue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UssdGateway
{
    public class UssdGatewayServer : IDisposable
    {
        public const uint Bind = 0x65, UnBind = 0x66, BindResp = 0x67, UnBindResp = 0x68, Begin = 0x6F, Continue = 0x70, End = 0x71, Shake = 0x83, ShakeResp = 0x84;
        private readonly TcpListener listener;
        private readonly string account, password;
        private uint nextCb = 1;

        public bool Echo { get; set; }
        public int Submitted { get; private set; }

        public UssdGatewayServer(int port, string account, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.account = account;
            this.password = password;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "UssdGateway" }.Start();
            Log("listening on " + listener.LocalEndpoint);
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
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header;
                    while ((header = ReadExactly(stream, 20)) != null)
                    {
                        uint length = BitConverter.ToUInt32(header, 0), command = BitConverter.ToUInt32(header, 4);
                        uint senderCb = BitConverter.ToUInt32(header, 12);
                        byte[] body = length > 20 ? ReadExactly(stream, (int)length - 20) : new byte[0];
                        if (body == null)
                            return;
                        if (!Handle(stream, command, senderCb, body))
                            return;
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Answers one PDU; false ends the connection.
        /// </summary>
        private bool Handle(Stream stream, uint command, uint senderCb, byte[] body)
        {
            int i = 0;
            switch (command)
            {
                case Bind:
                    string name = Text(body, ref i), pass = Text(body, ref i);
                    bool ok = name == account && pass == password;
                    Log("bind " + name + (ok ? " accepted" : " refused"));
                    Send(stream, BindResp, ok ? 0u : 1u, 0xFFFFFFFF, 0xFFFFFFFF, Strings(ok ? name : ""));
                    return ok;
                case Shake:
                    Send(stream, ShakeResp, 0, 0xFFFFFFFF, 0xFFFFFFFF, new byte[0]);
                    return true;
                case UnBind:
                    Log("unbind");
                    Send(stream, UnBindResp, 0, 0xFFFFFFFF, 0xFFFFFFFF, new byte[0]);
                    return false;
                case Begin:
                case Continue:
                case End:
                    byte version = body[i++], opType = body[i++];
                    string msisdn = Text(body, ref i), serviceCode = Text(body, ref i);
                    byte scheme = body[i++];
                    string ussd = Text(body, ref i);
                    Submitted++;
                    Log((command == Begin ? "begin" : command == Continue ? "continue" : "end") + " to " + msisdn + " service " + serviceCode + " \"" + ussd + "\"");
                    if (Echo && command != End)
                    {
                        Thread.Sleep(300);
                        List<byte> answer = new List<byte> { version, opType };
                        answer.AddRange(Strings(msisdn, serviceCode));
                        answer.Add(scheme);
                        answer.AddRange(Strings("Re: " + ussd));
                        Send(stream, Continue, 0, nextCb++, senderCb, answer.ToArray());
                    }
                    return true;
            }
            Log("unknown command 0x" + command.ToString("X"));
            return true;
        }

        public static byte[] Pdu(uint command, uint status, uint senderCb, uint receiverCb, byte[] body)
        {
            List<byte> pdu = new List<byte>();
            foreach (uint word in new[] { (uint)(20 + body.Length), command, status, senderCb, receiverCb })
                pdu.AddRange(BitConverter.GetBytes(word));
            pdu.AddRange(body);
            return pdu.ToArray();
        }

        private static void Send(Stream stream, uint command, uint status, uint senderCb, uint receiverCb, byte[] body)
        {
            byte[] pdu = Pdu(command, status, senderCb, receiverCb, body);
            stream.Write(pdu, 0, pdu.Length);
            stream.Flush();
        }

        public static byte[] Strings(params string[] values)
        {
            List<byte> bytes = new List<byte>();
            foreach (string value in values)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(value));
                bytes.Add(0);
            }
            return bytes.ToArray();
        }

        private static string Text(byte[] body, ref int index)
        {
            int end = Array.IndexOf(body, (byte)0, index);
            if (end < 0)
                end = body.Length;
            string text = Encoding.ASCII.GetString(body, index, end - index);
            index = end + 1;
            return text;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) <= 0)
                    return null;
            return data;
        }

        private static void Log(string text)
        {
            Console.WriteLine("[gateway] " + text);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// UssdGateway.exe --port 4400 --account user --password pw [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                o[args[i]] = args[i] == "--echo" || i + 1 >= args.Length ? "" : args[++i];
            string port, account, password;
            if (!o.TryGetValue("--port", out port) || !o.TryGetValue("--account", out account) || !o.TryGetValue("--password", out password))
            {
                Console.WriteLine("usage: UssdGateway.exe --port <port> --account <name> --password <pw> [--echo]");
                return 2;
            }
            using (UssdGatewayServer server = new UssdGatewayServer(int.Parse(port), account, password) { Echo = o.ContainsKey("--echo") })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
