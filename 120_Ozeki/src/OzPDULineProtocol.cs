/*
 * Represents a command line of the form c=Command&key=value&…, built from a command and parameters
 * by CreatePDU, turned into text by Encode and ToString, and parsed back by Decode into an empty
 * instance. Parameter values are URL-encoded on the way out and decoded on the way in, while the
 * command and the keys are left as they are.
 */
using Ozeki;

namespace Ozeki
{
    public class OzPDULineProtocol : OzPDUString
    {
        #region Fields

        public OzMessageDeliveryTask? Task;

        /// <summary>
        /// The getter rebuilds the bytes from the encoded text on every read; the setter stores the
        /// value through the base.
        /// </summary>
        public override byte[] Bytes
        {
            get => CyneTraStrings.GetBytesIter(this.ToString());
            set => base.Bytes = value;
        }

        public string Command = string.Empty;
        public Dictionary<string, string> Parameters = [];

        #endregion

        #region Constructors

        public OzPDULineProtocol()
        {
        }

        #endregion

        #region Methods

        public static OzPDULineProtocol CreatePDU(string command)
        {
            return new OzPDULineProtocol()
            {
                Command = command
            };
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so duplicate keys here fail
        /// instead of overwriting.
        /// </summary>
        public static OzPDULineProtocol CreatePDU(string command, params KeyValuePair<string, string>[] commandParams)
        {
            OzPDULineProtocol pdu = new()
            {
                Command = command
            };
            foreach (var param in commandParams)
            {
                pdu.Parameters.Add(param.Key, param.Value);
            }
            return pdu;
        }

        public static OzPDULineProtocol CreatePDU(string command, Dictionary<string, string> parameters)
        {
            OzPDULineProtocol pdu = new()
            {
                Command = command
            };
            foreach (var param in parameters)
            {
                pdu.Parameters.Add(param.Key, param.Value);
            }
            return pdu;
        }

        /// <summary>
        /// Example: Command "led" with Parameters {v: "1"} gives "c=led&amp;v=1". Parameters appear
        /// in the dictionary's enumeration order.
        /// </summary>
        public OzPDUString Encode()
        {
            System.Text.StringBuilder cont = new();
            cont.Append("c=" + Command);
            foreach (KeyValuePair<string, string> param in Parameters)
            {
                cont.Append("&" + param.Key + "=" + CyneTraStrings.UrlEncode(param.Value));
            }
            return new OzPDUString(cont.ToString());
        }

        public bool Decode(byte[] inputData)
        {
            return Decode(CyneTraStrings.GetStringIter(inputData, inputData.Length));
        }

        /// <summary>
        /// Text before the first "c=" is dropped, so "xx c=on&amp;v=1" becomes "c=on&amp;v=1",
        /// giving Command "on" and v = "1". Input that contains no "c=" fails at once.
        /// </summary>
        public bool Decode(string inputData)
        {
            string str = inputData;
            if (!str.StartsWith("c="))
            {
                if (str.Contains("c="))
                {
                    int index = str.IndexOf("c=");
                    if (index > 0)
                    {
                        str = str.Substring(index);
                    }
                }
                else
                {
                    return false;
                }
            }
            string[] keyValPairs;
            if (str.Contains('&'))
            {
                keyValPairs = str.Split('&');
            }
            else
            {
                keyValPairs = [str];
            }
            // Any piece without '=' fails the whole decode, for example the empty piece after a
            // trailing '&'. Fields filled before the failure stay set.
            foreach (string keyval in keyValPairs)
            {
                if (keyval.Contains('='))
                {
                    string[] parts = keyval.Split('=');
                    string key = parts[0];
                    string val = CyneTraStrings.UrlDecode(parts[1]);
                    // Only the first c sets the command, while Command is still empty; a later c
                    // is stored as an ordinary parameter.
                    if (key == "c" && Command == "")
                    {
                        Command = val;
                        continue;
                    }
                    // A repeated key keeps its first value and is only logged.
                    if (!Parameters.ContainsKey(key))
                    {
                        Parameters.Add(key, val);
                    }
                    else
                    {
                        OzLogger.Log(OzFramework.LogSource, LogLevel.Warn, "Duplicate parameter key '" + key + "' in PDU '" + inputData + "'");
                    }
                }
                else
                {
                    return false;
                }
            }
            // The decode succeeds only if a command was found.
            if (Command == string.Empty)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Encode().Str;
        }

        /// <summary>
        /// Matches "1", "on" or "true" exactly and case-sensitively, so "True" gives false. A
        /// missing parameter returns defaultValue, which is true unless the caller gives another
        /// value.
        /// </summary>
        public bool TryParseBool(string paramname, bool defaultValue = true)
        {
            if (Parameters.ContainsKey(paramname))
            {
                string val = Parameters[paramname];
                return new string[] { "1", "on", "true" }.Contains(val);
            }
            return defaultValue;
        }

        #endregion
    }
}
