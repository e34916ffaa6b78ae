using System;
using System.Collections.Concurrent;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A system message carried in a message text: the "[OZEKI SYSTEM MESSAGE]" header line, the
    /// command line, then one "key=value" line per parameter (values URL-escaped so they may hold
    /// line breaks). Encode and Decode convert between the object and the text.
    /// </summary>
    public class OzMessageSystem
    {
        public const string Header = "[OZEKI SYSTEM MESSAGE]";
        private const string NL = "\r\n";

        public static class CommandType
        {
            public const string GPC = "GPC";
            public const string ManagedItem = "MANAGEDITEM";
        }

        public string Command;
        public ConcurrentDictionary<string, string> Params = new ConcurrentDictionary<string, string>();

        public OzMessageSystem()
        {
        }

        /// <summary>
        /// A system message about another message, whose ID goes into the "ID" parameter.
        /// </summary>
        public OzMessageSystem(string messageID)
        {
            if (messageID != null)
            {
                Params.TryAdd("ID", messageID);
            }
        }

        public string Encode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Header).Append(NL);
            sb.Append(Command ?? "").Append(NL);
            foreach (var p in Params)
            {
                sb.Append(p.Key).Append('=').Append(Uri.EscapeDataString(p.Value ?? "")).Append(NL);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return Encode();
        }

        /// <summary>
        /// Returns null when the text is not a system message.
        /// </summary>
        public static OzMessageSystem Decode(string text)
        {
            if (text == null || !text.StartsWith(Header))
            {
                return null;
            }

            string[] lines = text.Substring(Header.Length).Split(new[] { NL, "\n" }, StringSplitOptions.None);
            OzMessageSystem res = new OzMessageSystem();
            bool commandRead = false;
            foreach (string line in lines)
            {
                if (line.Length == 0)
                {
                    continue;
                }
                if (!commandRead)
                {
                    res.Command = line;
                    commandRead = true;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                res.Params[line.Substring(0, eq)] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
            return res;
        }

        public static OzMessageSystem Decode(OzMessage message)
        {
            return message == null ? null : Decode(message.Text);
        }
    }
}
