/*
 * Holds one GPS reading and the event arguments that carry it. ToString produces
 * "lat;lng;alt;sats" with invariant-formatted doubles, the text used for the Ozeki and GPS message
 * formats.
 */
using System;
using System.Xml.Serialization;
using System.Web;

using Ozeki.Common;

namespace Ozeki
{
    public class OzGPSData
    {
        public DateTime TimeOfMesaurement;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public int NumberOfSats;

        public override string ToString()
        {
            // For latitude 48.1173, longitude 11.5, altitude 545.4 and 8 satellites, the invariant
            // formatting keeps '.' as the decimal separator, so the semicolons stay unambiguous.
            return
                CyneTraStrings.FromDoubleInvariant(Latitude) + ";" +
                CyneTraStrings.FromDoubleInvariant(Longitude) + ";" +
                CyneTraStrings.FromDoubleInvariant(Altitude) + ";" +
                NumberOfSats.ToString();
        }
    }

    public class OzGPSDataArgs : EventArgs
    {
        public OzGPSData Data { get; private set; }

        public OzGPSDataArgs(OzGPSData data)
        {
            Data = data;
        }
    } 
}
