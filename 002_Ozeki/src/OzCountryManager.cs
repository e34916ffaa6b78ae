/*
 * Keeps one process-wide manager for countries, filled from a built-in table. The private
 * constructor registers it as the default OzCountry manager, attaches a unique-name and a lock
 * constraint, loads the table into the base collection and into two dictionaries keyed by name and
 * by ID, and then creates an empty lookup cache. Cache resolves a string that may be an ID, a
 * two-letter or a three-letter code, and remembers each resolved country under all three keys, so
 * later lookups by any of them skip the query. Instance is the only way to construct it, so these
 * steps have finished before Cache can be reached.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzCountryManager : OzItemManager<OzCountry>
    {
        /// <summary>
        /// Guards only the creation of the singleton; nothing else locks on it.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Maps ID, Code2 and Code3 strings to the same country object. It starts empty, is filled
        /// lazily by Cache, and is null until createIDCache runs as the last constructor step.
        /// </summary>
        private ConcurrentDictionary<string, OzCountry> CacheData;

        /// <summary>
        /// Set once by Instance under _sync and never cleared.
        /// </summary>
        private static OzCountryManager _instance;

        /// <summary>
        /// GetCountryList fills it from the built-in table only; nothing in this class updates it
        /// when the manager's items change later.
        /// </summary>
        public Dictionary<string, OzCountry> CountryByName;

        /// <summary>
        /// Keyed by the numeric code string with leading zeros kept, for example 004 for
        /// Afghanistan.
        /// </summary>
        public Dictionary<string, OzCountry> CountryByID;

        /// <summary>
        /// Replaces any existing cache with an empty one, so every earlier Cache result would be
        /// forgotten.
        /// </summary>
        private void createIDCache()
        {
            CacheData = new ConcurrentDictionary<string, OzCountry>();
        }

        /// <summary>
        /// Lookup runs in three steps: the cache, then the manager indexer treating the key as an
        /// ID, then a query matching Code3 or Code2. For HUN on a cold cache, if the indexer finds
        /// no item with that ID, the query finds Hungary, which is then cached under 348, HUN and
        /// HU, so a later call with HU returns from the first step. A null key throws from
        /// TryGetValue.
        /// </summary>
        public OzCountry Cache(string id)
        {
            OzCountry country;
            // Fast path; a hit here skips both the indexer and the query.
            if (CacheData.TryGetValue(id, out country)) return country;

            // IDs are tried before codes, so a key that is both an ID and a code resolves by ID.
            OzCountry country2 = this[id];
            // A non-null indexer result is cached under all its keys before returning, so the next
            // lookup by either of its codes is a cache hit too.
            if (country2 != null)
            {
                addCountryToCache(country2);
                return country2;
            }

            // The Channel Islands entry carries GB_ and GBR_, so GB or GBR can only match the
            // United Kingdom here.
            List<OzCountry> list = Select().Where(x => x.Code3 == id || x.Code2 == id).Query();
            // Misses are not cached, so an unknown key runs the indexer and the query again on
            // every call.
            if (list.Count == 0)
            {
                return null;
            }
            // Only the first match is taken and cached; any other matches stay uncached.
            OzCountry result2 = list[0];
            addCountryToCache(result2);
            return result2;
        }

        /// <summary>
        /// Adds the country under its ID, Code3 and Code2. TryAdd leaves an existing entry
        /// untouched, so if a key string already maps to another country, that earlier mapping
        /// stays; a null code makes TryAdd throw.
        /// </summary>
        private void addCountryToCache(OzCountry c)
        {
            CacheData.TryAdd(c.ID, c);
            CacheData.TryAdd(c.Code3, c);
            CacheData.TryAdd(c.Code2, c);

        }
        /// <summary>
        /// Double-checked creation: the first access builds the manager, loads the whole built-in
        /// table and registers it; later accesses return the same object.
        /// </summary>
        public static OzCountryManager Instance
        {
            get
            {
                // Skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // Re-checked inside the lock so a thread that waited while another built
                        // the manager does not build a second one.
                        if (_instance == null)
                        {
                            _instance = new OzCountryManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Constraints are attached before any country is added, and the cache is created last,
        /// after the table has been loaded.
        /// </summary>
        private OzCountryManager()
        {
            // Registers this object as the default item manager for OzCountry while it is still
            // being constructed.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCountry), this, true);
            AddConstraint_UniqueName();
            AddConstraint(new OzConstraint_LockCountry());
            // GetCountryList does not touch CacheData, so loading the table before the cache
            // exists carries no dependency on it.
            GetCountryList();
            // Cache dereferences CacheData without a null check, so it relies on this step having
            // run.
            createIDCache();

        }

        private void GetCountryList()
        {
            // Empties the base collection first so loading again does not add each country a
            // second time.
            Clear();
            // Both dictionaries are recreated, dropping any earlier entries.
            CountryByName = new Dictionary<string, OzCountry>();
            CountryByID = new Dictionary<string, OzCountry>();
            // Dictionary.Add throws ArgumentException on a repeated key, so a duplicate name or ID
            // in the table stops construction.
            foreach (OzCountry item in List())
            {
                // Names are the short form, for example Korea, South rather than the full name
                // Republic of Korea.
                CountryByName.Add(item.Name, item);
                CountryByID.Add(item.ID, item);
                Add(item);
            }
        }

        /// <summary>
        /// Builds a new array on every call. Each entry gives the name, an optional full name, the
        /// two-letter code, the three-letter code and the numeric code used as ID, kept as a string
        /// with leading zeros, for example Afghanistan with AF, AFG and 004.
        /// </summary>
        private OzCountry[] List()
        {
            // Entries with a full name use the five-argument constructor; the rest reuse the name
            // as full name. World uses 01 and 001, and Channel Islands (UK) takes the United
            // Kingdom codes with a trailing underscore, giving it keys distinct from GB, GBR and
            // 826 in the dictionaries and the cache.
            return new OzCountry[]
            {
            new OzCountry("World", "01", "001", "001"),
            new OzCountry("Afghanistan", "AF", "AFG", "004"),
            new OzCountry("Albania", "AL", "ALB", "008"),
            new OzCountry("Algeria", "DZ", "DZA", "012"),
            new OzCountry("American Samoa", "AS", "ASM", "016"),
            new OzCountry("Andorra", "AD", "AND", "020"),
            new OzCountry("Angola", "AO", "AGO", "024"),
            new OzCountry("Anguilla", "AI", "AIA", "660"),
            new OzCountry("Antarctica", "AQ", "ATA", "010"),
            new OzCountry("Antigua and Barbuda", "AG", "ATG", "028"),
            new OzCountry("Argentina", "AR", "ARG", "032"),
            new OzCountry("Armenia", "AM", "ARM", "051"),
            new OzCountry("Aruba", "AW", "ABW", "533"),
            new OzCountry("Australia", "AU", "AUS", "036"),
            new OzCountry("Austria", "AT", "AUT", "040"),
            new OzCountry("Azerbaijan", "AZ", "AZE", "031"),
            new OzCountry("Bahamas", "BS", "BHS", "044"),
            new OzCountry("Bahrain", "BH", "BHR", "048"),
            new OzCountry("Bangladesh", "BD", "BGD", "050"),
            new OzCountry("Barbados", "BB", "BRB", "052"),
            new OzCountry("Belarus", "BY", "BLR", "112"),
            new OzCountry("Belgium", "BE", "BEL", "056"),
            new OzCountry("Belize", "BZ", "BLZ", "084"),
            new OzCountry("Benin", "BJ", "BEN", "204"),
            new OzCountry("Bermuda", "BM", "BMU", "060"),
            new OzCountry("Bhutan", "BT", "BTN", "064"),
            new OzCountry("Bolivia", "Plurinational State of Bolivia", "BO", "BOL", "068"),
            new OzCountry("Bonaire", "Sint Eustatius and Saba Bonaire", "BQ", "BES", "535"),
            new OzCountry("Bosnia and Herzegovina", "BA", "BIH", "070"),
            new OzCountry("Botswana", "BW", "BWA", "072"),
            new OzCountry("Bouvet Island", "BV", "BVT", "074"),
            new OzCountry("Brazil", "BR", "BRA", "076"),
            new OzCountry("British Indian Ocean Territory", "IO", "IOT", "086"),
            new OzCountry("Brunei Darussalam", "BN", "BRN", "096"),
            new OzCountry("Bulgaria", "BG", "BGR", "100"),
            new OzCountry("Burkina Faso", "BF", "BFA", "854"),
            new OzCountry("Burundi", "BI", "BDI", "108"),
            new OzCountry("Cabo Verde", "CV", "CPV", "132"),
            new OzCountry("Cambodia", "KH", "KHM", "116"),
            new OzCountry("Cameroon", "CM", "CMR", "120"),
            new OzCountry("Canada", "CA", "CAN", "124"),
            new OzCountry("Cayman Islands", "KY", "CYM", "136"),
            new OzCountry("Central African Republic", "CF", "CAF", "140"),
            new OzCountry("Chad", "TD", "TCD", "148"),
            new OzCountry("Channel Islands (UK)", "GB_", "GBR_", "826_"),
            new OzCountry("Chile", "CL", "CHL", "152"),
            new OzCountry("China", "CN", "CHN", "156"),
            new OzCountry("Christmas Island", "CX", "CXR", "162"),
            new OzCountry("Cocos", "Cocos (Keeling) Islands", "CC", "CCK", "166"),
            new OzCountry("Colombia", "CO", "COL", "170"),
            new OzCountry("Comoros", "KM", "COM", "174"),
            new OzCountry("Congo", "CG", "COG", "178"),
            new OzCountry("Congo, Democratic Republic", "The Democratic Republic of the Congo", "CD", "COD", "180"),
            new OzCountry("Cook Islands", "CK", "COK", "184"),
            new OzCountry("Costa Rica", "CR", "CRI", "188"),
            new OzCountry("Côte d'Ivoire", "CI", "CIV", "384"),
            new OzCountry("Croatia", "HR", "HRV", "191"),
            new OzCountry("Cuba", "CU", "CUB", "192"),
            new OzCountry("Curaçao", "CW", "CUW", "531"),
            new OzCountry("Cyprus", "CY", "CYP", "196"),
            new OzCountry("Czech Republic", "Czechia", "CZ", "CZE", "203"),
            new OzCountry("Denmark", "DK", "DNK", "208"),
            new OzCountry("Djibouti", "DJ", "DJI", "262"),
            new OzCountry("Dominica", "DM", "DMA", "212"),
            new OzCountry("Dominican Republic", "DO", "DOM", "214"),
            new OzCountry("Ecuador", "EC", "ECU", "218"),
            new OzCountry("Egypt", "EG", "EGY", "818"),
            new OzCountry("El Salvador", "SV", "SLV", "222"),
            new OzCountry("Equatorial Guinea", "GQ", "GNQ", "226"),
            new OzCountry("Eritrea", "ER", "ERI", "232"),
            new OzCountry("Estonia", "EE", "EST", "233"),
            new OzCountry("Eswatini", "Swaziland", "SZ", "SWZ", "748"),
            new OzCountry("Ethiopia", "ET", "ETH", "231"),
            new OzCountry("Falkland Islands (Malvinas)", "FK", "FLK", "238"),
            new OzCountry("Faroe Islands", "FO", "FRO", "234"),
            new OzCountry("Fiji", "FJ", "FJI", "242"),
            new OzCountry("Finland", "FI", "FIN", "246"),
            new OzCountry("France", "FR", "FRA", "250"),
            new OzCountry("French Guiana", "GF", "GUF", "254"),
            new OzCountry("French Polynesia", "PF", "PYF", "258"),
            new OzCountry("French Southern Territories", "TF", "ATF", "260"),
            new OzCountry("Gabon", "GA", "GAB", "266"),
            new OzCountry("Gambia", "GM", "GMB", "270"),
            new OzCountry("Georgia", "GE", "GEO", "268"),
            new OzCountry("Germany", "DE", "DEU", "276"),
            new OzCountry("Ghana", "GH", "GHA", "288"),
            new OzCountry("Gibraltar", "GI", "GIB", "292"),
            new OzCountry("Greece", "GR", "GRC", "300"),
            new OzCountry("Greenland", "GL", "GRL", "304"),
            new OzCountry("Grenada", "GD", "GRD", "308"),
            new OzCountry("Guadeloupe", "GP", "GLP", "312"),
            new OzCountry("Guam", "GU", "GUM", "316"),
            new OzCountry("Guatemala", "GT", "GTM", "320"),
            new OzCountry("Guernsey", "GG", "GGY", "831"),
            new OzCountry("Guinea", "GN", "GIN", "324"),
            new OzCountry("Guinea-Bissau", "GW", "GNB", "624"),
            new OzCountry("Guyana", "GY", "GUY", "328"),
            new OzCountry("Haiti", "HT", "HTI", "332"),
            new OzCountry("Heard Island and McDonald Islands", "HM", "HMD", "334"),
            new OzCountry("Holy See", "VA", "VAT", "336"),
            new OzCountry("Honduras", "HN", "HND", "340"),
            new OzCountry("Hong Kong", "HK", "HKG", "344"),
            new OzCountry("Hungary", "HU", "HUN", "348"),
            new OzCountry("Iceland", "IS", "ISL", "352"),
            new OzCountry("India", "IN", "IND", "356"),
            new OzCountry("Indonesia", "ID", "IDN", "360"),
            new OzCountry("Iran", "Islamic Republic of Iran", "IR", "IRN", "364"),
            new OzCountry("Iraq", "IQ", "IRQ", "368"),
            new OzCountry("Ireland", "IE", "IRL", "372"),
            new OzCountry("Isle of Man", "IM", "IMN", "833"),
            new OzCountry("Israel", "IL", "ISR", "376"),
            new OzCountry("Italy", "IT", "ITA", "380"),
            new OzCountry("Jamaica", "JM", "JAM", "388"),
            new OzCountry("Japan", "JP", "JPN", "392"),
            new OzCountry("Jersey", "JE", "JEY", "832"),
            new OzCountry("Jordan", "JO", "JOR", "400"),
            new OzCountry("Kazakhstan", "KZ", "KAZ", "398"),
            new OzCountry("Kenya", "KE", "KEN", "404"),
            new OzCountry("Kiribati", "KI", "KIR", "296"),
            new OzCountry("Korea, North", "Democratic People's Republic of Korea", "KP", "PRK", "408"),
            new OzCountry("Korea, South", "Republic of Korea", "KR", "KOR", "410"),
            new OzCountry("Kosovo", "XK", "XXK", "926"),
            new OzCountry("Kuwait", "KW", "KWT", "414"),
            new OzCountry("Kyrgyzstan", "KG", "KGZ", "417"),
            new OzCountry("Laos", "Lao People's Democratic Republic", "LA", "LAO", "418"),
            new OzCountry("Latvia", "LV", "LVA", "428"),
            new OzCountry("Lebanon", "LB", "LBN", "422"),
            new OzCountry("Lesotho", "LS", "LSO", "426"),
            new OzCountry("Liberia", "LR", "LBR", "430"),
            new OzCountry("Libya", "LY", "LBY", "434"),
            new OzCountry("Liechtenstein", "LI", "LIE", "438"),
            new OzCountry("Lithuania", "LT", "LTU", "440"),
            new OzCountry("Luxembourg", "LU", "LUX", "442"),
            new OzCountry("Macao", "MO", "MAC", "446"),
            new OzCountry("Madagascar", "MG", "MDG", "450"),
            new OzCountry("Malawi", "MW", "MWI", "454"),
            new OzCountry("Malaysia", "MY", "MYS", "458"),
            new OzCountry("Maldives", "MV", "MDV", "462"),
            new OzCountry("Mali", "ML", "MLI", "466"),
            new OzCountry("Malta", "MT", "MLT", "470"),
            new OzCountry("Marshall Islands", "MH", "MHL", "584"),
            new OzCountry("Martinique", "MQ", "MTQ", "474"),
            new OzCountry("Mauritania", "MR", "MRT", "478"),
            new OzCountry("Mauritius", "MU", "MUS", "480"),
            new OzCountry("Mayotte", "YT", "MYT", "175"),
            new OzCountry("Mexico", "MX", "MEX", "484"),
            new OzCountry("Micronesia", "Federated States of Micronesia", "FM", "FSM", "583"),
            new OzCountry("Moldova", "Moldova, Republic of", "MD", "MDA", "498"),
            new OzCountry("Monaco", "MC", "MCO", "492"),
            new OzCountry("Mongolia", "MN", "MNG", "496"),
            new OzCountry("Montenegro", "ME", "MNE", "499"),
            new OzCountry("Montserrat", "MS", "MSR", "500"),
            new OzCountry("Morocco", "MA", "MAR", "504"),
            new OzCountry("Mozambique", "MZ", "MOZ", "508"),
            new OzCountry("Myanmar", "MM", "MMR", "104"),
            new OzCountry("Namibia", "NA", "NAM", "516"),
            new OzCountry("Nauru", "NR", "NRU", "520"),
            new OzCountry("Nepal", "NP", "NPL", "524"),
            new OzCountry("Netherlands", "NL", "NLD", "528"),
            new OzCountry("Netherlands, Antilles", "AN", "ANT", "530"),
            new OzCountry("New Caledonia", "NC", "NCL", "540"),
            new OzCountry("New Zealand", "NZ", "NZL", "554"),
            new OzCountry("Nicaragua", "NI", "NIC", "558"),
            new OzCountry("Niger", "NE", "NER", "562"),
            new OzCountry("Nigeria", "NG", "NGA", "566"),
            new OzCountry("Niue", "NU", "NIU", "570"),
            new OzCountry("Norfolk Island", "NF", "NFK", "574"),
            new OzCountry("Northern Mariana Islands", "MP", "MNP", "580"),
            new OzCountry("Macedonia", "North Macedonia", "MK", "MKD", "807"),
            new OzCountry("Norway", "NO", "NOR", "578"),
            new OzCountry("Oman", "OM", "OMN", "512"),
            new OzCountry("Pakistan", "PK", "PAK", "586"),
            new OzCountry("Palau", "PW", "PLW", "585"),
            new OzCountry("Palestine", "PS", "PSE", "275"),
            new OzCountry("Panama", "PA", "PAN", "591"),
            new OzCountry("Papua New Guinea", "PG", "PNG", "598"),
            new OzCountry("Paraguay", "PY", "PRY", "600"),
            new OzCountry("Peru", "PE", "PER", "604"),
            new OzCountry("Philippines", "PH", "PHL", "608"),
            new OzCountry("Pitcairn", "PN", "PCN", "612"),
            new OzCountry("Poland", "PL", "POL", "616"),
            new OzCountry("Portugal", "PT", "PRT", "620"),
            new OzCountry("Puerto Rico", "PR", "PRI", "630"),
            new OzCountry("Qatar", "QA", "QAT", "634"),
            new OzCountry("Réunion", "RE", "REU", "638"),
            new OzCountry("Romania", "RO", "ROU", "642"),
            new OzCountry("Russian Federation", "RU", "RUS", "643"),
            new OzCountry("Rwanda", "RW", "RWA", "646"),
            new OzCountry("Saint Barthélemy", "BL", "BLM", "652"),
            new OzCountry("Saint Helena", "Ascension and Tristan da Cunha Saint Helena", "SH", "SHN", "654"),
            new OzCountry("Saint Kitts and Nevis", "KN", "KNA", "659"),
            new OzCountry("Saint Lucia", "LC", "LCA", "662"),
            new OzCountry("Saint Martin (French part)", "MF", "MAF", "663"),
            new OzCountry("Saint Pierre and Miquelon", "PM", "SPM", "666"),
            new OzCountry("Saint Vincent and the Grenadines", "VC", "VCT", "670"),
            new OzCountry("Samoa", "WS", "WSM", "882"),
            new OzCountry("San Marino", "SM", "SMR", "674"),
            new OzCountry("Sao Tome and Principe", "ST", "STP", "678"),
            new OzCountry("Saudi Arabia", "SA", "SAU", "682"),
            new OzCountry("Senegal", "SN", "SEN", "686"),
            new OzCountry("Serbia", "RS", "SRB", "688"),
            new OzCountry("Seychelles", "SC", "SYC", "690"),
            new OzCountry("Sierra Leone", "SL", "SLE", "694"),
            new OzCountry("Singapore", "SG", "SGP", "702"),
            new OzCountry("Sint Maarten (Dutch part)", "SX", "SXM", "534"),
            new OzCountry("Slovakia", "SK", "SVK", "703"),
            new OzCountry("Slovenia", "SI", "SVN", "705"),
            new OzCountry("Solomon Islands", "SB", "SLB", "090"),
            new OzCountry("Somalia", "SO", "SOM", "706"),
            new OzCountry("South Africa", "ZA", "ZAF", "710"),
            new OzCountry("South Georgia and the South Sandwich Islands", "GS", "SGS", "239"),
            new OzCountry("South Sudan", "SS", "SSD", "728"),
            new OzCountry("Spain", "ES", "ESP", "724"),
            new OzCountry("Sri Lanka", "LK", "LKA", "144"),
            new OzCountry("Sudan", "SD", "SDN", "729"),
            new OzCountry("Suriname", "SR", "SUR", "740"),
            new OzCountry("Svalbard and Jan Mayen", "SJ", "SJM", "744"),
            new OzCountry("Sweden", "SE", "SWE", "752"),
            new OzCountry("Switzerland", "CH", "CHE", "756"),
            new OzCountry("Syria", "Syrian Arab Republic", "SY", "SYR", "760"),
            new OzCountry("Taiwan", "TW", "TWN", "158"),
            new OzCountry("Tajikistan", "TJ", "TJK", "762"),
            new OzCountry("Tanzania", "Tanzania, United Republic of", "TZ", "TZA", "834"),
            new OzCountry("Thailand", "TH", "THA", "764"),
            new OzCountry("Timor-Leste", "TL", "TLS", "626"),
            new OzCountry("Togo", "TG", "TGO", "768"),
            new OzCountry("Tokelau", "TK", "TKL", "772"),
            new OzCountry("Tonga", "TO", "TON", "776"),
            new OzCountry("Trinidad and Tobago", "TT", "TTO", "780"),
            new OzCountry("Tunisia", "TN", "TUN", "788"),
            new OzCountry("Turkey", "TR", "TUR", "792"),
            new OzCountry("Turkmenistan", "TM", "TKM", "795"),
            new OzCountry("Turks and Caicos Islands", "TC", "TCA", "796"),
            new OzCountry("Tuvalu", "TV", "TUV", "798"),
            new OzCountry("Uganda", "UG", "UGA", "800"),
            new OzCountry("Ukraine", "UA", "UKR", "804"),
            new OzCountry("United Arab Emirates", "AE", "ARE", "784"),
            new OzCountry("United Kingdom", "United Kingdom of Great Britain and Northern Ireland", "GB", "GBR", "826"),
            new OzCountry("United States of America", "US", "USA", "840"),
            new OzCountry("United States Minor Outlying Islands", "UM", "UMI", "581"),
            new OzCountry("Uruguay", "UY", "URY", "858"),
            new OzCountry("Uzbekistan", "UZ", "UZB", "860"),
            new OzCountry("Vanuatu", "VU", "VUT", "548"),
            new OzCountry("Venezuela", "Bolivarian Republic of Venezuela", "VE", "VEN", "862"),
            new OzCountry("Viet Nam", "VN", "VNM", "704"),
            new OzCountry("Virgin Islands, British", "VG", "VGB", "092"),
            new OzCountry("Virgin Islands, U.S.", "VI", "VIR", "850"),
            new OzCountry("Wallis and Futuna", "WF", "WLF", "876"),
            new OzCountry("Western Sahara", "EH", "ESH", "732"),
            new OzCountry("Yemen", "YE", "YEM", "887"),
            new OzCountry("Zambia", "ZM", "ZMB", "894"),
            new OzCountry("Zimbabwe", "ZW", "ZWE", "716"),
            new OzCountry("Åland Islands", "AX", "ALA", "248")
            };
        }
    }
}
