/*
 * Finds where this machine is from its public IP address and keeps the last position reported by a
 * user's browser. Address and coordinate lookups each try ip-api, then ipstack, then the offline
 * MaxMind database, and stop at the first success. The user position is shared state guarded by
 * the static _sync lock. GetUserPosition returns a copy, so a caller's object does not change on
 * later updates. The class is a lazily created singleton that uses the same lock.
 */
namespace Ozeki
{
    public class OzFeatureGeo : OzFeature
    {
        #region Fields

        /// <summary>
        /// Last position reported by a browser; null until UpdateUserPosition is first called.
        /// </summary>
        private OzGeoCoordinates _userGeoCoords;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Uses only IP lookup; when it returns false, the out value ends up null.
        /// </summary>
        public bool GetMyCoordinates(out OzGeoCoordinates geoCoordinates)
        {
            if (GetMyCoordinates_LookupIP(out geoCoordinates))
            {
                return true;
            }

            return false;
        }

        public bool GetMyAddress(out OzAddress address)
        {
            if (GetMyAddress_LookupIP(out address))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the holder on the first call, then writes all three values under the lock.
        /// Because GetUserPosition reads under the same lock, a reader never sees a mix of old and
        /// new values.
        /// </summary>
        public void UpdateUserPosition(double latitude, double longitude, double accuracy)
        {
            lock (_sync)
            {
                if (_userGeoCoords == null)
                {
                    _userGeoCoords = new OzGeoCoordinates();
                }

                _userGeoCoords.Latitude = latitude;
                _userGeoCoords.Longitude = longitude;
                _userGeoCoords.Accuracy = accuracy;                
            }
        }

        /// <summary>
        /// Returns null before any update, and otherwise a new object copied under the lock.
        /// </summary>
        public OzGeoCoordinates GetUserPosition()
        {
            lock (_sync)
            {
                if (_userGeoCoords == null)
                {
                    return null;
                }

                return new OzGeoCoordinates
                {
                    Latitude = _userGeoCoords.Latitude,
                    Longitude = _userGeoCoords.Longitude,
                    Accuracy = _userGeoCoords.Accuracy
                };
            }
        }

        /// <summary>
        /// Without a known public IP the lookup fails at once with a null address. Otherwise the
        /// online services are tried before the offline database.
        /// </summary>
        private bool GetMyAddress_LookupIP(out OzAddress address)
        {
            string publicAddress = OzFeatureMyComputer.Instance.PublicIPAddress;

            if (string.IsNullOrEmpty(publicAddress))
            {
                address = null;
                return false;
            }

            if (LocateIP_GetAddress_Online(publicAddress, out address))
            {
                return true;
            }

            if (LocateIP_GetAddress_Offline(publicAddress, out address))
            {
                return true;
            }

            address = null;

            return false;
        }

        /// <summary>
        /// The ipstack service is asked only when ip-api fails.
        /// </summary>
        public bool LocateIP_GetAddress_Online(string ipv4Address, out OzAddress address)
        {
            if (OzLocateIP_Ipapicom.Instance.GetAddress(ipv4Address, out address))
            {
                return true;
            }

            if (OzLocateIP_Ipstackcom.Instance.GetAddress(ipv4Address, out address))
            {
                return true;
            }

            return false;
        }

        public bool LocateIP_GetAddress_Offline(string ipv4Address, out OzAddress address)
        {
            if (OzLocateIP_Offline_Maxmindcom.Instance.GetAddress(ipv4Address, out address))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same order as the address lookup; every failing path leaves geoCoordinates null.
        /// </summary>
        private bool GetMyCoordinates_LookupIP(out OzGeoCoordinates geoCoordinates)
        {
            string publicAddress = OzFeatureMyComputer.Instance.PublicIPAddress;

            if (string.IsNullOrEmpty(publicAddress))
            {
                geoCoordinates = null;
                return false;
            }

            if (LocateIP_GetCoords_Online(publicAddress, out geoCoordinates))
            {
                return true;
            }

            if (LocateIP_GetCoords_Offline(publicAddress, out geoCoordinates))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The ipstack service is asked only when ip-api fails.
        /// </summary>
        public bool LocateIP_GetCoords_Online(string ipv4Address, out OzGeoCoordinates geoCoordinates)
        {
            if (OzLocateIP_Ipapicom.Instance.GetCoordinates(ipv4Address, out geoCoordinates))
            {               
                return true;
            }

            if (OzLocateIP_Ipstackcom.Instance.GetCoordinates(ipv4Address, out geoCoordinates))
            {
                return true;
            }

            return false;
        }

        public bool LocateIP_GetCoords_Offline(string ipv4Address, out OzGeoCoordinates geoCoordinates)
        {
            if (OzLocateIP_Offline_Maxmindcom.Instance.GetCoordinates(ipv4Address, out geoCoordinates))
            {
                return true;
            }

            return false;
        }

        #endregion Methods

        #region Singleton

        /// <summary>
        /// Protected, so instances come only from Instance or a subclass.
        /// </summary>
        protected OzFeatureGeo()
        {
        }

        private static readonly object _sync = new object();
        private static OzFeatureGeo _instance;

        /// <summary>
        /// Double-checked locking: the fast path skips the lock once the instance exists, and the
        /// second check inside the lock stops two threads from both creating one.
        /// </summary>
        public static OzFeatureGeo Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureGeo();

                    return _instance;
                }
            }
        }

        #endregion Singleton
    }
}
