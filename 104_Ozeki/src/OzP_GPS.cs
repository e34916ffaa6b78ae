using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml.Serialization;

using Ozeki.Media;
using Ozeki.Common;
using Ozeki.Media.MediaHandlerElements;
using System.Security.Cryptography;

namespace Ozeki
{
    [DataContract(Name = "OzP_GPS", Namespace = nameof(Ozeki))]
    public class OzP_GPS : OzP
    {
        #region data fields
        /// <summary>
        /// Matches a "$GP" talker plus a three-letter sentence name and a comma, e.g. "$GPGGA,".
        /// </summary>
        private static string pattern = "[$]GP[A-Z][A-Z][A-Z],";

        private StringBuilder inputBuffer;
        private bool firstSentence;
        private OzC_GPS GpsConnection;
        #endregion

        #region CREATION
        public static OzP_GPS Create()
        {
            return new OzP_GPS();
        }

        /// <summary>
        /// Detection is on a match anywhere in the input, so leading noise before the first
        /// sentence does not prevent recognition.
        /// </summary>
        public static bool IsGPSProtocol(List<object> inputPDUs, string inputAsString)
        {
            var regExPattern = "[$]GP[A-Z][A-Z][A-Z],"; //all sentences start with the char '$' followed bz two lettres depending on the querying satellite navigational system and 3 letters which refere to the the command's name 
            Regex reg = new Regex(regExPattern);
            Match match = reg.Match(inputAsString);
            return match.Success;
        }
        #endregion

        #region constructors
        /// <summary>
        /// Known sentence heads searched first in the buffer; sentences not listed here are found
        /// by getUnknownCommand instead.
        /// </summary>
        private Dictionary<string, string> known_NMEA_datatypes = new Dictionary<string, string>
        {
            {"$GPTXT", "Text information"},
            {"$GPAAM", "Waypoint Arrival Alarm"},
            {"$GPALM", "Almanac data"},
            {"$GPAPA", "Auto Pilot A sentence"},
            {"$GPAPB", "Auto Pilot B sentence"},
            {"$GPBOD", "Bearing Origin to Destination"},
            {"$GPBWC", "Bearing using Great Circle route"},
            {"$GPDTM", "Datum being used."},
            {"$GPGGA", "Fix information"},
            {"$GPGLL", "Lat/Lon data"},
            {"$GPGRS", "GPS Range Residuals"},
            {"$GPGSA", "Overall Satellite data"},
            {"$GPGST", "GPS Pseudorange Noise Statistics"},
            {"$GPGSV", "Detailed Satellite data"},
            {"$GPMSK", "send control for a beacon receiver"},
            {"$GPMSS", "Beacon receiver status information."},
            {"$GPRMA", "recommended Loran data"},
            {"$GPRMB", "recommended navigation data for gps"},
            {"$GPRMC", "recommended minimum data for gps"},
            {"$GPRTE", "route message"},
            {"$GPTRF", "Transit Fix Data"},
            {"$GPSTN", "Multiple Data ID"}, 
            {"$GPVBW", "dual Ground / Water Spped"},
            {"$GPVTG", "Vector track an Speed over the Ground"},
            {"$GPWCV", "Waypoint closure velocity (Velocity Made Good)"},
            {"$GPWPL", "Waypoint Location information"},
            {"$GPXTC", "cross track error"},
            {"$GPXTE", "measured cross track error"},
            {"$GPZTG", "Zulu(UTC) time and time to go(to destination)"},
            {"$GPZDA", "Date and Time"},
            {"$GPHCHDG", "Compass output"},
            {"$GPPSLIB", ""},

        };
        
        public OzP_GPS()
            : base("P:GPS")
        {

        }
        #endregion



        #region protocol communication initialization

        /// <summary>
        /// Each new connection starts with an empty buffer and will strip garbage again before
        /// parsing.
        /// </summary>
        protected override void CallOnConnected()
        {
            firstSentence = true;
            inputBuffer = new StringBuilder();
            base.CallOnConnected();
        }

        /// <summary>
        /// Lets the connection shown in the connection manager follow the port's disconnect; it is
        /// null if no sentence was ever recognised.
        /// </summary>
        protected override void CallOnDisconnected2()
        {
            if (GpsConnection != null)
                GpsConnection.CallOnDisconnected();
        }

        #endregion

        #region ProcessDataReceivedFromLayerBelow
        /// <summary>
        /// The lock on inputBuffer serialises arrivals so appends and sentence extraction do not
        /// interleave; inputBuffer is created in CallOnConnected, so data must not arrive before
        /// that.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            lock (inputBuffer)
            {
                OzPDUString ozPDUString = data as OzPDUString;
                if (ozPDUString == null)
                    return 0; //unhandled -> not chained

                //NMEA messages are always complie of a 5 letters command, followed by a comma, followed by one or more values separated with commas, ending with two bytes: a CR and an LF.
                //Example: $GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47CRLF
                //There is no predifined end character, so we try to read the command first, and get the associated data.

                inputBuffer.Append(ozPDUString.Str);

                // Both checks are needed: stripping can clear firstSentence, and then the same
                // chunk is parsed straight away.
                if (firstSentence)
                    stripLeadingGarbage();

                if (!firstSentence)
                    parseNMEASentences();

                return 0; //unhandled -> not chained
            }
        }

        //the first bytes might not complete a sentence, or might contain garbage after a notable modem configuration change. we try to remove them before parsing starts only.
        private void stripLeadingGarbage()
        {
            var content = inputBuffer.ToString();
            var regEx = new Regex(pattern); // "[$]GP[A-Z][A-Z][A-Z],"
            var match = regEx.Match(content);
            if(!match.Success) return;

            //if on hardware initialisation we received corrupt, unfinished garbage 
            var garbageFreeStr = content.Substring(match.Index);
            inputBuffer.Clear();
            inputBuffer.Append(garbageFreeStr);

            firstSentence = false;

            //Register here on Ozeki connection list
            GpsConnection = RegisterInConnectionManager();
        }

        //try get all sentences from begining to end from buffer
        private void parseNMEASentences()
        {
            var bufferText = inputBuffer.ToString();
            string command;

            //first, we try to retrieve a known commend.
            //some new device might not comply specifications
            //so in this case we try to get back a new word of 5 caps, where a comma is followed by data.
            int position = CyneTraStrings.IndexOfAny(bufferText, known_NMEA_datatypes.Keys.ToArray(), out command);
            // The regex fallback needs a terminator after the comma, so an unknown head with no
            // ending yet is not taken.
            if (position == -1)
                position = getUnknownCommand(bufferText, out command);

            //if none of the known command has been found yet
            //wait until data arrives to check prebios keypharse
            if (position == -1)
                return;

            //if there is grabage before comand given, we stipp it.
            if (position > 0)
                bufferText = bufferText.Substring(position);

            //after position cut, we get the data of that command
            string dataofcommand;
            string sentence = getSentence(bufferText, command, out dataofcommand);
            // No terminator yet: the buffer, including any garbage before the command, is left as
            // is until more data arrives.
            if (sentence == null)
                return;

            //if the command has a null termination
            //which is declared using the cariage return+new line chars
            //we can presume the buffer larger then the sentence string
            //so we stepp it 
            bufferText = bufferText.Substring(sentence.Length);
            inputBuffer.Clear();
            if (bufferText.Length > 0)
                inputBuffer.Append(bufferText);

            // dataofcommand starts with the comma after the command; it is removed here, and a
            // bare "$GPXXX," with nothing after it is dropped.
            if (dataofcommand.Length > 1)
                parseSentence(command, dataofcommand.Substring(1));

            //execute the remaining data with recursion calling for hurry up back when complete stuffs are in,
            //(to extract more sentences if they exist)
            if (bufferText.Length > 0)
                parseNMEASentences();
        }

        //find a 5 letter command which is followed by a comma
        private int getUnknownCommand(string buffer, out string command)
        {
            command = "";
            // Matches "$" or "!" plus five capitals and a comma, with a terminator later in the
            // buffer; the greedy ".*" only checks that one exists.
            var regEx = new Regex(@"([$!][A-Z][A-Z][A-Z][A-Z][A-Z]),.*[\r\n$!]");    //%$PGRMV,10,42,2D,0,200,600,14,1638.54,-2.798,34.505,19.0,002,2,2254.31,}'B
            var match = regEx.Match(buffer);

            if (match.Success)
            {
                command = match.Groups[1].ToString();
                return match.Groups[1].Index;
            }
            return -1;
        }

        //get a single sentece by an datapackage
        private string getSentence(string buffer, string command, out string dataofcommand)
        {
            dataofcommand = null;

            //if the command is the only part of the stream recieved
            if (buffer.Length <= command.Length)
                return null;

            // The terminators include '$' and '!', so the start of the next sentence also ends
            // this one; the checksum "*hh" stays in the data.
            dataofcommand = buffer.Substring(command.Length);

            //try to omit from data left with the first terminatior char it could be
            var terminators = new char[] { '\r', '\n', '$', '!' };
            var restCut = dataofcommand.IndexOfAny(terminators);

            //if non of the terminator words are inside the sentece
            //to be parsed, return null instead of sentece
            if (restCut == -1)
                return null;

            dataofcommand = dataofcommand.Substring(0, restCut);

            // when all tests are done, return command + values without null terminator
            return command + dataofcommand;
        }
        #endregion


        #region parseSentence

        private void parseSentence(string command, string data)
        {
            GpsConnection.GPSCommandReceived(command, data);
        }
        #endregion

        #region connection for Ozeki connection manager
        private OzC_GPS RegisterInConnectionManager()
        {
            string nicename = "GPS_" + LayerBelowToTheBottom.Name;
            OzC_GPS result = OzConnectionManager.Instance.FirstOrDefault(x => x is OzC_GPS && x.ID == nicename + "@localhost") as OzC_GPS;
            if (result != null)
            {
                result.protocol = this;
                result.CallOnConnected();
                return result;
            }

            result = new OzC_GPS();
            result.protocol = this;
            result.Name = nicename;
            result.InitLogging(true);
            OzConnectionManager.Instance.Add(result);

            result.CallOnConnected();

            return result;
        }
        #endregion

        public override string ToString()
        {
            return "GPS protocol";
        }

    }
}
