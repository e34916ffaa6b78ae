/*
 * Looks up an IPv4 address through the ip-api online service, which returns XML over HTTP.
 * GetCoordinates fetches the reply and parseGeoCoords reads lat and lon from it; parseAddress maps
 * the address fields into OzAddress as text. Both parsers go through loadFields, which rejects an
 * empty body or a status other than "success". The parsers turn any exception from bad XML or a
 * missing element into null. Instance is a lazily created singleton, and the private constructor
 * stops other code from making more.
 */
using System;
using System.Xml;

namespace Ozeki
{
    public partial class OzLocateIP_Ipapicom : OzLocateIP, IOzLocateIPAddress
    {
        #region Methods

        /// <summary>
        /// A missing element makes the indexer return null, which throws and ends as a null result;
        /// latitude and longitude stay as strings here.
        /// </summary>
        private OzAddress parseAddress(string xmlResponse)
        {
            try
            {
                XmlNode nodeFields = loadFields(xmlResponse);

                if (nodeFields == null)
                {
                    return null;
                }

                return new OzAddress
                {
                    CountryName = nodeFields["country"].InnerText,
                    CountryCode = nodeFields["countryCode"].InnerText,
                    RegionCode = nodeFields["region"].InnerText,
                    Region = nodeFields["regionName"].InnerText,
                    City = nodeFields["city"].InnerText,
                    ZipCode = nodeFields["zip"].InnerText,
                    Latitude = nodeFields["lat"].InnerText,
                    Longitude = nodeFields["lon"].InnerText,
                    TimeZone = nodeFields["timezone"].InnerText
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Differs from the coordinate URL only in the fields value.
        /// </summary>
        private string getPathAPI_ForAddress(string ipv4Address)
        {
            return $"http://ip-api.com/xml/{ipv4Address}?fields=49663";
        }

        /// <summary>
        /// Returns false with null coordinates when the HTTP request fails or the reply can't be
        /// used.
        /// </summary>
        public bool GetCoordinates(string ipv4Address, out OzGeoCoordinates geoCoordinates)
        {
            geoCoordinates = null;

            if (!OzHttpClient.HttpGET(getPathAPI_ForGeoCoords(ipv4Address), out string xmlResponse))
            {
                return false;
            }

            geoCoordinates = parseGeoCoords(xmlResponse);

            if (geoCoordinates == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Invariant culture reads the reply's dot decimals the same on any server culture, so
        /// "47.4984" gives 47.4984 even where ',' is the local separator.
        /// </summary>
        private OzGeoCoordinates parseGeoCoords(string xmlResponse)
        {
            try
            {
                XmlNode nodeFields = loadFields(xmlResponse);

                if (nodeFields == null)
                {
                    return null;
                }

                return new OzGeoCoordinates
                {
                    Latitude = double.Parse(nodeFields["lat"].InnerText, System.Globalization.CultureInfo.InvariantCulture),
                    Longitude = double.Parse(nodeFields["lon"].InnerText, System.Globalization.CultureInfo.InvariantCulture)
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private string getPathAPI_ForGeoCoords(string ipv4Address)
        {
            return $"http://ip-api.com/xml/{ipv4Address}?fields=49344";
        }

        /// <summary>
        /// Returns null for an empty reply or a non-success status. Malformed XML or a missing
        /// status element throws instead, and the calling parser catches it.
        /// </summary>
        private XmlNode loadFields(string xmlResponse)
        {
            if (string.IsNullOrEmpty(xmlResponse))
            {
                return null;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlResponse);

            XmlElement xmlFields = doc.DocumentElement;

            if (xmlFields["status"].InnerText != "success")
            {
                return null;
            }

            return xmlFields;
        }

        #endregion Methods

        #region Singleton

        private static readonly object _sync = new object();
        private static OzLocateIP_Ipapicom _instance;

        /// <summary>
        /// Double-checked locking as in the other lookup singletons.
        /// </summary>
        public static OzLocateIP_Ipapicom Instance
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

                    _instance = new OzLocateIP_Ipapicom();

                    return _instance;
                }
            }
        }

        private OzLocateIP_Ipapicom()
        {
        }

        #endregion Singleton
    }
}
