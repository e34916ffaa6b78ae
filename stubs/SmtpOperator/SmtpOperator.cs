// Stand-in of an operator's SMTP server: the mail-to-SMS gateway the ozDrvSMTP driver (folder 159)
// sends to, and the MMSC the dorlaNex driver (folder 156) forwards MMS to over MM4. It does the
// server's part of the SMTP dialogue on 127.0.0.1, one reply line per command: 220 greeting,
// EHLO/HELO 250, MAIL/RCPT 250 (553 for an empty address), DATA 354, the message up to the lone
// "." 250 with a queue id, RSET/NOOP 250, QUIT 221, anything else 502. Each message is logged with
// its envelope and Subject; an MM4 message (X-Mms-Message-Type) also with its type and its
// transaction and message ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpOperator
{
    public class SmtpOperatorServer : IDisposable
    {
        private readonly TcpListener listener;
        private int nextId;

        /// <summary>
        /// The messages taken, as received (headers and body).
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public SmtpOperatorServer(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "SmtpOperator" }.Start();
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
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string from = null;
                List<string> to = new List<string>();
                try
                {
                    Reply(stream, "220 127.0.0.1 ESMTP stand-in ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO":
                                // EHLO gets a single 250 line that names no extensions, unlike the
                                // multiline reply of a full ESMTP server, so clients see no AUTH,
                                // STARTTLS or SIZE and send plain, unauthenticated mail.
                                Reply(stream, "250 127.0.0.1 greets " + line.Substring(4).Trim());
                                break;
                            case "MAIL":
                            case "RCPT":
                                // Any address between angle brackets is taken, and no mailbox is
                                // checked, so every MAIL or RCPT with brackets gets 250;
                                // parameters after the closing bracket are ignored.
                                string address = Address(line);
                                if (address.Length == 0)
                                {
                                    Reply(stream, "553 no address in " + line);
                                    break;
                                }
                                if (verb == "MAIL")
                                {
                                    from = address;
                                    to.Clear();
                                }
                                else
                                    to.Add(address);
                                Reply(stream, "250 OK");
                                break;
                            case "DATA":
                                if (from == null || to.Count == 0)
                                {
                                    Reply(stream, "503 MAIL and RCPT first");
                                    break;
                                }
                                Reply(stream, "354 end data with <CR><LF>.<CR><LF>");
                                string id = "Q" + Interlocked.Increment(ref nextId);
                                Received(id, from, to, ReadData(reader));
                                // The message is only logged and kept in Messages; nothing is
                                // relayed onward as SMS or MMS.
                                Reply(stream, "250 OK queued as " + id);
                                from = null;
                                break;
                            case "RSET":
                                from = null;
                                to.Clear();
                                Reply(stream, "250 OK");
                                break;
                            case "NOOP":
                                Reply(stream, "250 OK");
                                break;
                            case "QUIT":
                                Reply(stream, "221 bye");
                                return;
                            default:
                                // VRFY, EXPN, STARTTLS, AUTH and every other verb not handled
                                // above get 502.
                                Reply(stream, "502 command not implemented");
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The message lines up to the lone ".", with the leading dot of stuffed lines removed.
        /// </summary>
        private static string ReadData(StreamReader reader)
        {
            // No size limit applies: the whole message is gathered in memory up to the lone dot,
            // and no 552 is ever sent.
            StringBuilder data = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null && line != ".")
                data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
            return data.ToString();
        }

        private void Received(string id, string from, List<string> to, string data)
        {
            lock (Messages)
                Messages.Add(data);
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in data.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.Length == 0)
                    break;
                int colon = line.IndexOf(':');
                if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon).Trim()))
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string text = "message " + id + " from " + from + " to " + string.Join(",", to);
            string value;
            if (headers.TryGetValue("X-Mms-Message-Type", out value))
                text += " " + value + " transaction " + headers["X-Mms-Transaction-ID"] + " message " + headers["X-Mms-Message-ID"];
            if (headers.TryGetValue("Subject", out value))
                text += " subject \"" + value + "\"";
            Log(text + " (" + data.Length + " bytes)");
        }

        private static string Address(string command)
        {
            int start = command.IndexOf('<'), end = command.IndexOf('>');
            return start >= 0 && end > start ? command.Substring(start + 1, end - start - 1).Trim() : "";
        }

        private static void Reply(Stream stream, string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private static void Log(string text)
        {
            Console.WriteLine("[operator] " + text);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// SmtpOperator.exe --listen 127.0.0.1:2525
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "--listen" || !args[1].Contains(":"))
            {
                Console.WriteLine("usage: SmtpOperator.exe --listen <address>:<port>");
                return 2;
            }
            string[] parts = args[1].Split(':');
            using (SmtpOperatorServer server = new SmtpOperatorServer(IPAddress.Parse(parts[0]), int.Parse(parts[1])))
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
