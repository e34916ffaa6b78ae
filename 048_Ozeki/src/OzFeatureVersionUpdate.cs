/*
 * Holds the constants the version-update check depends on: the query endpoint, the password used
 * to derive the access code, and the RSA public key that verifies server signatures. It also
 * exposes the feature as a lazily built singleton with no dependencies. GetReleaseDate reads a
 * release date embedded as a resource in a given assembly and falls back to DateTime.MinValue on
 * any failure.
 */
using System;
using System.IO;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("VersionUpdate")]
    public class OzFeatureVersionUpdate : OzFeature
    { // OzFeatureVersionUpdate
        /// <summary>
        /// PW is the key that EncryptAES uses to build the access code in GenerateRequest.
        /// PublicKey is the PEM key that processVersionUpdateActivationResponse checks response
        /// signatures against, so it must pair with the key the server signs with.
        /// </summary>
        public const string
        MYOZEKI_VERSIONUPDATEAPI_URL = "https://activation.example/index.php?srv=versionupdate&api=vuquery",
        PW = "YOUR_VERSION_UPDATE_PASSWORD",
        PublicKey = "-----BEGIN PUBLIC KEY-----\r\n" +
                    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA6GbwxNBs+zSQI5OSaWxp\r\n" +
                    "GuxYZe1EapnJ9t3V/zbrll0pD7DxU7lslXbYSAZpPMoOd5lgWLBtDd6L84ZgYwAt\r\n" +
                    "lVxmAQZO1tTWWmIs/rb/LQ9mfZ9+5/8QX6REWezr8j/cj1fjl1FERNVsGXrkFDLT\r\n" +
                    "w1MJcvq7HyDT+0cWusx9OphAJhP2iQHQz/QqEwcG1mnkszOzs2IO0ReqrYWX634m\r\n" +
                    "E+H0Fr/KMDoDdJrmMT6cdzQMsaKsqYBqlsHQ3qkrfTYa087Ygqpe3u3Y1qp5/xFz\r\n" +
                    "Xv7U6XcRGPxxUe9Q+Vs/xeH2QzjzrsICoTAS3S5VH6eJEivHsZoGGGJ3WzBLGtwm\r\n" +
                    "1QIDAQAB\r\n" +
                    "-----END PUBLIC KEY-----";

        static OzFeatureVersionUpdate _instance = null;
        public static OzFeatureVersionUpdate Instance
        {
            get
            { // get
                // Double-checked locking: the first test skips the lock once the instance exists,
                // and the second test inside the lock stops two racing threads from each creating
                // an instance.
                if (_instance != null)
                    return _instance;
                lock (_sync)
                { // lock
                    if (_instance != null)
                        return _instance;
                    _instance = new OzFeatureVersionUpdate();
                    return _instance;
                } // lock
            } // get
        } //Instance

        public static DateTime GetReleaseDate(string VersionDllPath)
        {
            try
            {
                // Each of these failures lands in the catch and yields DateTime.MinValue: an
                // assembly that cannot be loaded, a missing resource (the StreamReader then gets a
                // null stream), or text DateTime.Parse rejects.
                using (Stream s = System.Reflection.Assembly.LoadFrom(VersionDllPath).GetManifestResourceStream("Ozeki.Ext.Version.ReleaseDate.txt"))
                using (StreamReader sr = new StreamReader(s))
                {
                    return DateTime.Parse(sr.ReadToEnd());
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        protected OzFeatureVersionUpdate()
        { // OzFeatureVersionUpdate
        } //OzFeatureVersionUpdate

        static readonly object _sync = new object();

        protected override OzFeature[] DoGetDependencies()
        { // DoGetDependencies
            return new OzFeature[] { };
        } //DoGetDependencies
    } //OzFeatureVersionUpdate
} // Ozeki
