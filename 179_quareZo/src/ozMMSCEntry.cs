/*
 * Holds one provider's country, URL, wapgw, gprsapn, gprslogin and gprspass values as public
 * fields, nothing more.
 */
using CyneTra;

namespace quareZo
    {
    public class ozMMSCEntry
        {
        public string country;
        public string serviceprovider;
        public string URL;
        public string wapgw;
        public string gprsapn;
        public string gprslogin;
        public string gprspass;
        public ozMMSCEntry()
            {
            }
        }
    }
