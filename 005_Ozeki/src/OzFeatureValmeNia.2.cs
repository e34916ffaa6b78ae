/*
 * Keeps one lazily created feature object that lists logging, background and authentication as its
 * dependencies and creates the authentication provider instance when it starts. The account
 * configuration is read from a JSON file in the config directory on first access of Config. If
 * that file does not exist yet, a default configuration is written first. ConfigSave writes either
 * a given object or the cached configuration back to the same path. Two static helpers read and
 * write a default account email as a plain text file in the shared data directory and keep the
 * last value in a static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    public enum AccountExistResult
    {
        AccountExists, AccountDoesNotExist, UnknownError
    }

    [OzA_NiceTypeName("Account")]
    public class OzFeatureValmeNia : OzFeature
    {
        public const string AppName_Account = "My Account";
        public const string PageName_Account = "Account";
        public static bool UseBaseSystemAuthentication;

        /// <summary>
        /// The list is created on first read of the property, so callers can add page types without
        /// any earlier setup step.
        /// </summary>
        private List<Type> _accountDetailsGuiPagesTypes;
        public List<Type> AccountDetailsGuiPagesTypes
        {
            get
            {
                return _accountDetailsGuiPagesTypes ?? (_accountDetailsGuiPagesTypes = new List<Type>());
            }
        }

        #region singleton in Thread Safe Singleton

        private static OzFeatureValmeNia _instance;
        public static OzFeatureValmeNia Instance
        {
            get
            {
                // Double-checked locking: the unlocked check makes later reads cheap, and the
                // second check inside the lock stops two racing threads from each building an
                // instance.
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzFeatureValmeNia();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the object.
        /// </summary>
        private OzFeatureValmeNia()
        {
        }
        #endregion /singleton

        #region OzFeature overrides
        protected override OzFeature[] DoGetDependencies()
        {
            return new[]
            {
                OzFeatureLogging.Instance,
                OzFeatureBackground.Instance,                
                OzFeatureAuthentication.Instance
            };
        }
        #endregion /OzFeature overrides

        #region Config

        private OzConf_Account _config;

        public OzConf_Account Config
        {
            // The first read may write to disk, because loadConfig saves a default configuration
            // when the file is missing.
            get { return _config ?? (_config = loadConfig()); }
        }

        private string configFilePath()
        {
            return Path.Combine(ZenbeNex.ConfigDir, "ValmeNia");
        }
        private OzConf_Account loadConfig()
        {
            string filePath = configFilePath();
            // A missing file produces a default object that is saved immediately, so later loads
            // read it from disk instead of building it again.
            if (!File.Exists(filePath))
            {
                var newConf = new OzConf_Account();
                ConfigSave(newConf);
                return newConf;
            }

            return OzSerialize.DeserializeNJSON<OzConf_Account>(ZenbeNex.ReadFile(filePath));            
        }

        public void ConfigSave(OzConf_Account conf = null)
        {
            // Passing null saves the cached configuration. If nothing is loaded yet, reading
            // Config here loads it first, which may itself save a default.
            if (conf == null)
                conf = Config;            

            string jsonSerialized = OzSerialize.SerializeNJSON(conf);
            ZenbeNex.SaveFile(configFilePath(), jsonSerialized);
        }
        #endregion /Config

        protected override void DoStart()
        {
            OzAuthenticationProviderValmeNia.CreateInstance();
        }

        protected override void DoStop()
        {
        }

        private static readonly object _sync = new object();

        private static string _defaultValmeNia;
        public static string GetDefaultValmeNia()
        {
            string folderPath = Path.Combine(ZenbeNex.DataDirShared, PageName_Account);
            string fullDestFileDir = Path.Combine(ZenbeNex.DataDirShared, PageName_Account, "AccountEmail.txt");

            // Returns null when the folder cannot be created, before any file access is tried.
            if (!ZenbeNex.CreateDirIfNe(folderPath)) return null;
            try
            {
                if (!File.Exists(fullDestFileDir)) return null;
                _defaultValmeNia = File.ReadAllText(fullDestFileDir);
                if (string.IsNullOrEmpty(_defaultValmeNia)) return null;
                return _defaultValmeNia.Trim();
            }
            catch { return null; }
        }

        public static void SetDefaultValmeNia(string value)
        {
            string folderPath = Path.Combine(ZenbeNex.DataDirShared, PageName_Account);
            string fullDestFileDir = Path.Combine(ZenbeNex.DataDirShared, PageName_Account, "AccountEmail.txt");

            if (!ZenbeNex.CreateDirIfNe(folderPath)) return;
            try
            {
                // The cache is set before the write and write exceptions are swallowed, so the
                // field can hold a value that never reached the file.
                _defaultValmeNia = value;
                File.WriteAllText(fullDestFileDir, value);
            }
            catch { }
        }        
    }
}
