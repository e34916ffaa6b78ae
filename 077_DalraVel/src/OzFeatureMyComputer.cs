/*
 * Lazily builds and caches the local hardware description, and derives a station ID from its
 * endpoint identifier and the product name. The station ID is cached on its first read, so setting
 * ProductName afterwards does not change it.
 */
namespace DalraVel
{
    public class OzFeatureMyComputer
    {
        public OzHardwareDescription? _localHardwareDescription;

        public OzHardwareDescription LocalHardwareDescription => _localHardwareDescription ?? determineHardwareDescription();

        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once a value is cached, and
        /// the locked check keeps two threads from both calling Create.
        /// </summary>
        OzHardwareDescription? determineHardwareDescription()
        {
            if (_localHardwareDescription != null)
            {
                return _localHardwareDescription;
            }
            lock (this)
            {
                if (_localHardwareDescription != null)
                {
                    return _localHardwareDescription;
                }
                _localHardwareDescription = OzHardwareDescription.Create();
                return _localHardwareDescription;
            }
        }

        private string? _stationID = null;

        public string StationID
        {
            get
            {
                if (!string.IsNullOrEmpty(_stationID))
                {
                    return _stationID;
                }

                // Spaces become underscores; for example, endpoint "AB12" and product "MY APP"
                // give "AB12_MY_APP".
                string productName_friendly = ProductName.Replace(' ', '_');
                string stationid = LocalHardwareDescription.EndpointIDentifier + "_" + productName_friendly;
                _stationID = stationid;
                return _stationID;
            }
        }

        private string _productName = "OZEKI_10";
        public string ProductName
        {
            get => _productName;
            // The name is stored upper-cased with the invariant culture, so "my app" becomes "MY
            // APP"; null stays null.
            set => _productName = value?.ToUpperInvariant() ?? null;
        }
    }
}
