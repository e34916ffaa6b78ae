/*
 * Resolves IPv4 addresses offline with the MaxMind GeoIP2 city database, which ships as a gzip
 * embedded resource. Each lookup calls unzipDatabase. Under a lock, it checks the file in the data
 * directory against an MD5 hash and extracts it again from the resource when the file is missing
 * or the hash doesn't match. A DatabaseReader is then opened for that one query. Any exception
 * from extraction, the reader or parsing becomes false with a null out value.
 */
using System;
using System.IO;
using MaxMind.Db;
using MaxMind.GeoIP2;
using MaxMind.GeoIP2.Responses;
using Ozeki;

namespace Ozeki
{
    internal class OzLocateIP_Offline_Maxmindcom : IOzLocateIPAddress
    {
        #region Fields

        /// <summary>
        /// Shared by singleton creation and extraction, so two threads never extract the file at
        /// the same time.
        /// </summary>
        private static readonly object _sync = new object();

        private const string FILE_NAME_DATABASE = "GeoLite2-City.mmdb";
        private const string FILE_NAME_DATABASE_COMPRESSED = FILE_NAME_DATABASE + ".gz";
        /// <summary>
        /// Compared as an exact string with the OzMD5 result for the extracted file.
        /// </summary>
        private const string FILE_HASH_MD5_DATABASE = "7B77B35B99069D79DA8E85ACBC4FC57A";

        /// <summary>
        /// Set once the file has been verified or freshly extracted; after that, checkDatabase only
        /// tests that the file exists.
        /// </summary>
        private bool _checked;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Returns the database path and extracts the file first when needed. A fresh extraction is
        /// marked as checked without hashing it.
        /// </summary>
        private string unzipDatabase()
        {
            lock (_sync)
            {
                string dbPath = Path.Combine(ZenbeNex.DataDir, "Maps", "Databases", FILE_NAME_DATABASE);

                if (checkDatabase(dbPath, FILE_HASH_MD5_DATABASE))
                {
                    return dbPath;
                }

                Stream stream;
                OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream(FILE_NAME_DATABASE_COMPRESSED, out stream);

                OzGZIP.DecompressToFile(stream, dbPath);

                _checked = true;

                return dbPath;
            }
        }

        /// <summary>
        /// A missing file returns false even when _checked is set, so a deleted database is
        /// extracted again.
        /// </summary>
        private bool checkDatabase(string path, string md5)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            if (_checked)
            {
                return true;
            }

            string md5FromFile = OzMD5.CalculateMD5HashOfAFile(path);

            if (md5FromFile != md5)
            {
                return false;
            }

            _checked = true;

            return true;
        }

        public bool GetAddress(string ipv4Address, out OzAddress address)
        {
            try
            {
                // The reader is opened and disposed for each call, so the database file is
                // reopened on every lookup.
                using (var reader = new DatabaseReader(unzipDatabase()))
                {
                    // The library's City lookup throws when the address is not in the database;
                    // the catch turns that into false.
                    CityResponse response = reader.City(ipv4Address);
                    address = parseAddress(response);
                }

                return true;
            }
            catch (Exception ex)
            {
                address = null;

                return false;
            }
        }

        /// <summary>
        /// Nullable latitude, longitude and accuracy become strings through ToString, which gives
        /// an empty string when a value is missing.
        /// </summary>
        private OzAddress parseAddress(CityResponse response)
        {
            return new OzAddress
            {
                CountryName = response.Country.Name,
                CountryCode = response.Country.IsoCode,
                Region = response.MostSpecificSubdivision.Name,
                RegionCode = response.MostSpecificSubdivision.IsoCode,
                City = response.City.Name,
                ZipCode = response.Postal.Code,
                Latitude = response.Location.Latitude.ToString(),
                Longitude = response.Location.Longitude.ToString(),
                TimeZone = response.Location.TimeZone,
                Accuracy = response.Location.AccuracyRadius.ToString()
            };
        }

        public bool GetCoordinates(string ipv4Address, out OzGeoCoordinates geoCoordinates)
        {
            try
            {
                using (var reader = new DatabaseReader(unzipDatabase()))
                {
                    CityResponse response = reader.City(ipv4Address);
                    geoCoordinates = parseGeoCoords(response);
                }

                return true;
            }
            catch (Exception ex)
            {
                geoCoordinates = null;

                return false;
            }
        }

        /// <summary>
        /// A missing latitude or longitude throws, so GetCoordinates returns false; a missing
        /// accuracy radius becomes 0.
        /// </summary>
        private OzGeoCoordinates parseGeoCoords(CityResponse response)
        {
            OzGeoCoordinates result = new OzGeoCoordinates();
            result.Latitude = response.Location.Latitude ?? throw new Exception("Latitude is null");
            result.Longitude = response.Location.Longitude ?? throw new Exception("Longitude is null");
            result.Accuracy = response.Location.AccuracyRadius ?? 0;

            return result;
        }

        #endregion Methods

        #region Singleton

        private static OzLocateIP_Offline_Maxmindcom _instance;

        /// <summary>
        /// Double-checked locking on the same _sync used for extraction.
        /// </summary>
        public static OzLocateIP_Offline_Maxmindcom Instance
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

                    _instance = new OzLocateIP_Offline_Maxmindcom();

                    return _instance;
                }
            }
        }

        private OzLocateIP_Offline_Maxmindcom()
        {
        }

        #endregion Singleton
    }
}
