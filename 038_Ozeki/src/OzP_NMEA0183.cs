/*
 * Reassembles text that arrives in fragments from the serial layer into NMEA 0183 sentences, and
 * turns GGA fixes into GPS data sent up the stack. Each chunk is appended to a buffer. Until the
 * start of a first $GP sentence is seen, text before it is dropped. After that, complete sentences
 * are cut from the front of the buffer one at a time, and any incomplete tail is kept for the next
 * chunk. Only $GPGGA sentences produce output; other complete sentences are consumed without
 * effect.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    internal class OzP_NMEA0183 : OzP
    {
        private static string[] KnownDataTypes = { "GPGSA" };

        private bool _firstSentence;
        private StringBuilder _inputBuffer;
        private static string PATTERN_SENTENCE = "[$]GP[A-Z][A-Z][A-Z],";

        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzPDUString;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDUString;
        }

        public override string ToString()
        {
            return "NMEA0183";
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The buffer is created here. ProcessDataReceivedFromLayerBelow locks on it, so this
            // must run before any data arrives.
            _firstSentence = true;
            _inputBuffer = new StringBuilder();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            var pdu = data as OzPDUString;
            // Non-string PDUs are rejected. String data always returns DoNothing, because parsed
            // fixes travel upward separately through CallOnDataReceived.
            if (pdu == null) return PDUReceivedResultType.InvalidDataReceived;

            lock (_inputBuffer)
            {
                _inputBuffer.Append(pdu.Str);
                // These are two separate ifs, not if/else, so the chunk that completes the
                // stripping is parsed in the same call.
                if (_firstSentence) stripLeadingGarbage();
                if (!_firstSentence) parseNMEASentences();

                return PDUReceivedResultType.DoNothing;
            }
        }

        private void stripLeadingGarbage()
        {
            // For example, the buffer "xx\r\n$GPGGA,1..." matches at index 4 and becomes
            // "$GPGGA,1...". Without a match, the buffer keeps growing and stripping is tried
            // again on the next chunk.
            var buffer = _inputBuffer.ToString();

            var regex = new System.Text.RegularExpressions.Regex(PATTERN_SENTENCE);
            var match = regex.Match(buffer);
            if (!match.Success) return;
            var value = buffer.Substring(match.Index);

            _inputBuffer.Clear();
            _inputBuffer.Append(value);
            _firstSentence = false;
        }

        private void parseNMEASentences()
        {
            var buffer = _inputBuffer.ToString();

            string command;
            int index = CyneTraStrings.IndexOfAny(buffer, KnownDataTypes, out command);
            string unknownCommand;
            int unknownIndex = getUnknownCommand(buffer, out unknownCommand);
            // The earlier of the two hits wins. A value of -1 from both searches means no sentence
            // start is present yet.
            if (unknownIndex != -1 && (index == -1 || unknownIndex < index))
            {
                index = unknownIndex;
                command = unknownCommand;
            }
            if (index == -1) return;
            if (index > 0) buffer = buffer.Substring(index);

            string dataofcommand;
            string sentence = getSentence(buffer, command, out dataofcommand);
            // _inputBuffer is rewritten only once a whole sentence is found, so an incomplete
            // sentence, and any text skipped before it, stays for the next chunk.
            if (sentence == null) return;

            buffer = buffer.Substring(sentence.Length);
            _inputBuffer.Clear();
            if (buffer.Length > 0) _inputBuffer.Append(buffer);

            // dataofcommand begins with the comma after the command, which Substring(1) drops. A
            // length of 1 means the body is empty, and that sentence is skipped. The method
            // recurses while text remains.
            if (dataofcommand.Length > 1) parseSentence(command, dataofcommand.Substring(1));
            if (buffer.Length > 0) parseNMEASentences();
        }

        private int getUnknownCommand(string buffer, out string command)
        {
            command = "";
            // A match needs a terminator somewhere after the comma. The index reported is that of
            // the leading $ or !, not of the terminator.
            var regex = new System.Text.RegularExpressions.Regex("([$!][A-Z][A-Z][A-Z][A-Z][A-Z]),.*[\r\n$!]");
            var match = regex.Match(buffer);
            if (match.Success)
            {
                command = match.Groups[1].ToString();
                return match.Groups[1].Index;
            }
            return -1;
        }

        private string getSentence(string buffer, string command, out string dataofcommand)
        {
            dataofcommand = null;
            // At least one character must follow the command; otherwise the sentence is treated as
            // incomplete.
            if (buffer.Length <= command.Length) return null;

            dataofcommand = buffer.Substring(command.Length);

            // The terminator is not part of the sentence, so \r\n stays at the head of the buffer.
            // The next search then skips it, because it cuts the buffer at the next sentence
            // start.
            char[] array = new char[] { '\r', '\n', '$', '!' };
            int lineend = dataofcommand.IndexOfAny(array);

            if (lineend == -1) return null;

            dataofcommand = dataofcommand.Substring(0, lineend);

            return command + dataofcommand;
        }

        private void parseSentence(string command, string data)
        {
            if (command == "$GPGGA") parseGGA(data);
        }

        private void parseGGA(string data)
        {
            // The data starts at the time field. Index 1 is latitude, 2 is N/S, 3 is longitude, 4
            // is E/W, 5 is fix quality, 6 is satellites and 8 is altitude. A fix quality of "0"
            // drops the message with a warning.
            var buff = data.Split(',');
            var msg = new OzGPSData();

            if (buff.Length > 1 && !string.IsNullOrEmpty(buff[1])) msg.Latitude = convertLatLng(buff[1]);
            if (buff.Length > 2 && buff[2] == "S") msg.Latitude = msg.Latitude * -1;
            if (buff.Length > 3 && !string.IsNullOrEmpty(buff[3])) msg.Longitude = convertLatLng(buff[3]);
            if (buff.Length > 4 && buff[4] == "W") msg.Longitude = msg.Longitude * -1;
            if (buff.Length > 5 && buff[5] == "0")
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "GPS receiver says: invalid data (parameter 5 is '0'). It will not be forwarded to the system.");
                return;
            }
            if (buff.Length > 6) msg.NumberOfSats = int.Parse(buff[6]);
            if (buff.Length > 8) msg.Altitude = CyneTraStrings.ToDoubleInvariant(buff[8]);

            CallOnDataReceived(msg);
        }

        private double convertLatLng(string valueString)
        {
            // The two digits before the dot are minutes. For example, "4807.038" gives 48 +
            // 7.038/60 = 48.1173, and "01131.000" gives 11 + 31/60 = 11.5167. Without a dot, the
            // whole string is split before its last two digits.
            int posDot = valueString.IndexOf('.');
            if (posDot == -1) posDot = valueString.Length;

            double dd = CyneTraStrings.ToDoubleInvariant(valueString.Substring(0, posDot - 2));
            double dmm = CyneTraStrings.ToDoubleInvariant(valueString.Substring(posDot - 2));

            return dd + dmm / 60;
        }
    }
}
