/*
 * Takes NMEA sentences already split into a command such as "$GPGGA" and the comma-separated
 * fields after it, logs each one, and turns GGA sentences into OzGPSData readings. Each sentence
 * first goes to SendPosition as raw text, which is sent only in NMEA mode. A GGA reading that
 * passes the quality check is then stored through CallGPSDataReceived, which updates
 * CurrentPosition and raises the event. It is then sent again through SendPosition as parsed data,
 * which is sent in Ozeki or GPS mode. The protocol field ties the connection to its protocol
 * object, whose layer chain supplies the port label.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;

using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("GPS", ShortName = "GPS")]
    [OzA_Icon(GPSIcon, Mini16x16 = GPSIcon)]
    [DataContract(Name = "OzC_GPS", Namespace = nameof(Ozeki))]
    [OzA_FormHeader(DescriptionLabel = "Configure your GPS receiver. This can be an USB GPS or a serial/SPI/i2C GPS supporting the NMEA protocol.")]
    [OzA_Description("GPS receiver forwards GPS data containing coordinates and the number of satellites to OZEKI.\r\n                        For prompt GPS coordinates the GPS receiver must see at least 4 satellites.\r\n                        The receiver will send prompt information to OZEKI using GGA (Global Positioning System Fix Data) protocol.\r\n                        Example message using the GGA protocol:<br/>\r\n                        $GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47<br/>\r\n                        You can read more about GGA protocol on the internet.", Description100 = "GPS receiver forwards GPS data containing coordinates and satellite information to OZEKI.")]
    public class OzC_GPS : OzC_GPSBase
    {
        /// <summary>
        /// Assigned by OzP_GPS when it registers or reuses this connection; while it is null,
        /// PortInfo returns null.
        /// </summary>
        public OzP protocol;

        #region METHODS

        public void GPSCommandReceived(string command, string data)
        {
            OzLogger.Log(M.LogSource, LogLevel.Debug, command + "," + data);

            // A null data argument marks this call as the raw sentence, so only NMEA mode forwards
            // it.
            SendPosition(null, command + "," + data);

            if (command == "$GPGGA")
                parseGGA(data);
        }
        #endregion //METHODS

        #region PROPERTIES
        /// <summary>
        /// Casts the base config, so getting it throws InvalidCastException if a config that is not
        /// an OzConfigOfGPS was assigned.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfGPS Config
        {
            get
            {
                return (OzConfigOfGPS)base.Config;
            }

            set
            {
                base.Config = value;
            }
        }

        /// <summary>
        /// Creating OzConfigOfGPS here keeps the cast in Config valid and starts MsgType at Ozeki.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfGPS();
        }

        [OzA_Details_ControlTable(Name = "Port", Section = "Connection", Type = typeof(OzGPC_Container))]
        public OzGPC PortInfo
        {
            get
            {
                return getPortLink();
            }
        }

        private OzGPC getPortLink()
        {
            if (protocol == null) return null;

            // Shows the lowest layer under the protocol as text.
            return new OzGPC_Label(protocol.LayerBelowToTheBottom.ToString());
        }
        #endregion //PROPERTIES

        #region PRIVATE METHODS
        /// <summary>
        /// The command is already stripped, so values[0] is the time field. For
        /// "123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,..." this gives latitude 48.1173,
        /// longitude about 11.51667, 8 satellites and altitude 545.4.
        /// </summary>
        private void parseGGA(string data)
        {
            string[] values = data.Split(',');

            OzGPSData resultData = new OzGPSData();

            if (values.Length > 1 && !string.IsNullOrEmpty(values[1])) //Parameter[1]: Latitude 
                resultData.Latitude = convertLatLng(values[1]);

            if (values.Length > 2 && values[2] == "S")
                resultData.Latitude = resultData.Latitude * -1.0;

            if (values.Length > 3 && !string.IsNullOrEmpty(values[3])) //Parameter[3]: Longitude 
                resultData.Longitude = convertLatLng(values[3]);

            if (values.Length > 4 && values[4] == "W")
                resultData.Longitude = resultData.Longitude * -1.0;

            // This check runs after the coordinates are parsed, so a "0" discards the whole
            // reading. A sentence too short to carry field 5 is still accepted.
            if (values.Length > 5 && values[5] == "0") //Parameter[5]: Quality indicator 
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "GPS receiver says: invalid data (parameter 5 is '0'). It will not be forwarded to the system.");
                return;
            }

            if (values.Length > 6) //Parameter[6]: Number of satellites in view 
                resultData.NumberOfSats = int.Parse(values[6]);

            if (values.Length > 8) //Parameter[8]: Antenna Altitude above/below mean-sea-level (geoid) in meters
                resultData.Altitude = CyneTraStrings.ToDoubleInvariant(values[8]);

            CallGPSDataReceived(resultData);
            SendPosition(resultData, null);
        }

        /// <summary>
        /// Converts ddmm.mmmm or dddmm.mmmm to decimal degrees. The digits before the last two
        /// digits ahead of the dot are degrees, and the rest is minutes divided by 60. For
        /// "4807.038": 48 + 7.038/60 = 48.1173. With no dot, the whole string is used.
        /// </summary>
        private double convertLatLng(string valueString)
        {
            int dotIdx = valueString.IndexOf('.');
            if (dotIdx == -1) dotIdx = valueString.Length;

            // With fewer than two digits before the dot, Substring gets a negative length and
            // throws.
            double resultLng = CyneTraStrings.ToDoubleInvariant(valueString.Substring(0, dotIdx - 2));

            double resultSec = CyneTraStrings.ToDoubleInvariant(valueString.Substring(dotIdx - 2));

            return resultLng + resultSec / 60;
        }
        #endregion  //METHODS

    }
}
