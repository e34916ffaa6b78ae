/*
 * Feature that registers the GPS protocol with port discovery when initialized.
 * OzP_GPS.IsGPSProtocol matches "$GP", three capitals and a comma, and OzP_GPS.Create builds the
 * handler. It exposes a lazily created singleton.
 */
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;

using Ozeki;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Gui;
using System.Web;

namespace Ozeki
{
    [OzA_NiceTypeName("GPS")]
    public class OzFeatureGPS : OzFeature
    {
        #region FEATURE

        protected override void DoInitialize()
        {
            registerSerialPortocol();
        }
        
        public static void registerSerialPortocol()
        {
            // Detection and creation are passed as delegates, so no OzP_GPS instance exists until
            // a port matches.
            OzP_PortDiscovery.RegisterProtocols(OzP_GPS.IsGPSProtocol, OzP_GPS.Create);
        }

        protected override void DoAddSitemapNodes()
        {
        }
        #endregion

        #region SINGLETON
        private static readonly object _sync = new object();
        private static OzFeatureGPS _instance;

        public static OzFeatureGPS Instance
        {
            get
            {
                // The lock-free check skips locking once created, and the second check inside the
                // lock stops two racing threads from each creating an instance.
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzFeatureGPS();
                    return _instance;
                }
            }
        }
        protected OzFeatureGPS()
        {

        }
        #endregion

    }
}
