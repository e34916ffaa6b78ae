/*
 * Looks up IPv4 addresses through the ipstack online service in the same shape as the ip-api
 * lookup. Each request asks for XML and carries the access key in the query. The element names
 * differ (latitude, longitude, country_code and so on), and an error reply is recognised by a
 * "code" element rather than a status value. loadFields does not check for empty input, so an
 * empty body makes LoadXml throw, which the parse methods catch and turn into null. Instance is a
 * lazily created singleton.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Ozeki
{
    public partial class OzLocateIP_Ipstackcom : OzLocateIP, IOzLocateIPAddress
    {
        #region Fields

        /// <summary>
        /// Sent as the access_key query parameter with every request.
        /// </summary>
        private const string ACCESS_KEY = "YOUR_IPSTACK_ACCESS_KEY";

        #endregion Fields

        #region Methods

        /// <summary>
        /// Unlike the ip-api mapping, no time zone is read, so OzAddress.TimeZone keeps its
        /// default.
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
                    CountryCode = nodeFields["country_code"].InnerText,
                    CountryName = nodeFields["country_name"].InnerText,
                    RegionCode = nodeFields["region_code"].InnerText,
                    Region = nodeFields["region_name"].InnerText,
                    City = nodeFields["city"].InnerText,
                    ZipCode = nodeFields["zip"].InnerText,
                    Latitude = nodeFields["latitude"].InnerText,
                    Longitude = nodeFields["longitude"].InnerText
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the same URL as getPathAPI_ForGeoCoords; the two differ only in which parser
        /// reads the reply.
        /// </summary>
        private static string getPathAPI_ForAddress(string ipv4Address)
        {
            return "http://api.ipstack.com/" + ipv4Address + "?access_key=" + ACCESS_KEY + "&fields=main&output=xml";
        }

        /// <summary>
        /// Returns false with null coordinates when the HTTP request fails or the reply can't be
        /// parsed.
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
        /// A missing latitude or longitude element throws and becomes null; the values are parsed
        /// with the invariant culture.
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
                    Latitude = double.Parse(nodeFields["latitude"].InnerText, CultureInfo.InvariantCulture),
                    Longitude = double.Parse(nodeFields["longitude"].InnerText, CultureInfo.InvariantCulture)
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private static string getPathAPI_ForGeoCoords(string ipv4Address)
        {
            return "http://api.ipstack.com/" + ipv4Address + "?access_key=" + ACCESS_KEY + "&fields=main&output=xml";
        }

        /// <summary>
        /// A reply that has a "code" element is treated as an error and gives null.
        /// </summary>
        private XmlNode loadFields(string xmlResponse)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlResponse);

            XmlElement xmlFields = doc.DocumentElement;

            if (xmlFields["code"] != null)
            {
                return null;
            }

            return xmlFields;
        }

        #endregion Methods

        #region Singleton

        private static readonly object _sync = new object();
        private static OzLocateIP_Ipstackcom _instance;

        /// <summary>
        /// Double-checked locking as in the other lookup singletons.
        /// </summary>
        public static OzLocateIP_Ipstackcom Instance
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

                    _instance = new OzLocateIP_Ipstackcom();

                    return _instance;
                }
            }
        }

        private OzLocateIP_Ipstackcom()
        {
        }

        #endregion Singleton
    }
}
