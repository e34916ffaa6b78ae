/*
 * Parses a brick's discovery broadcast, which is made of CRLF-separated "Key: value" lines, into
 * serial number, port, name and protocol. SuccessfullyParsed becomes true only when there are at
 * least four lines, the protocol is exactly "EV3" and the port parses as a non-negative integer.
 * On failure, fields already read stay filled.
 */
using System;
using Ozeki.Common;
using Ozeki.Ext.HW;

namespace Ozeki
{
    public class OzLegoBrickBroadcastMessage
    {
        public string SerialNumber;
        private string PortString;
        public string Name;
        public string Protocol;
        public bool SuccessfullyParsed;
        public int Port;

        public OzLegoBrickBroadcastMessage(string str)
        {
            SuccessfullyParsed = false;

            string[] lines = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            
            if (lines.Length < 4)
            {
                return;
            }

            foreach (string line in lines)
            {
                // Lines are matched by their prefix, and the key text is removed with Replace. A
                // key that appears twice keeps its last value.
                if (line.StartsWith("Serial"))
                {
                    SerialNumber = line.Replace("Serial-Number: ", "");
                }
                if (line.StartsWith("Port"))
                {
                    PortString = line.Replace("Port: ", "");
                }
                if (line.StartsWith("Name"))
                {
                    Name = line.Replace("Name: ", "");
                }
                if (line.StartsWith("Protocol"))
                {
                    Protocol = line.Replace("Protocol: ", "");
                }
            }

            if (string.IsNullOrEmpty(Protocol))
            {
                return;
            }

            if (Protocol != "EV3")
            {
                return;
            }

            try
            {
                // Int32.Parse throws on null or non-numeric text. The catch turns that into a
                // failed parse.
                Port = Int32.Parse(PortString);
            }
            catch
            {
                return;
            }

            if (Port < 0)
            {
                return;
            }

            SuccessfullyParsed = true;
        }
    }
}
