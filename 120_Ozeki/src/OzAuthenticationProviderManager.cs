/*
 * Keeps the application's one set of authentication providers, built on first access of Instance
 * under a lock. The private constructor names the manager and registers it as the default manager
 * for OzAuthenticationProvider. It sets a security key when config encryption is on and then makes
 * the manager persistent. SelfInit runs once after that to pick or create the basic default
 * provider and to add the feature's default provider types as protected.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Users")]
    [OzA_Icon("TwoUsers_TypeIcon.svg")]
    [OzA_Description("Setup users and groups")]
    public class OzAuthenticationProviderManager : OzItemManager<OzAuthenticationProvider>
    {
        static readonly object _sync = new object();

        /// <summary>
        /// Indicates whether a Item with the specified type exists in the collection.
        /// </summary>
        public bool ItemExistsWithType(Type t)
        {
            // Compares exact runtime types, so asking for a base type does not match an item of a
            // derived class.
            return Select().Contains(x => x.GetType() == t);
        }

        /// <summary>
        /// Returns first OzAuthenticationProviders with the specified type.
        /// </summary>
        public OzAuthenticationProvider GetItemOfType(Type t)
        {
            return Select().Where(x => x.GetType() == t).First();
        }


        /// <summary>
        /// Set by SelfInit; a newly created OzConf_AuthProvider points at this provider.
        /// </summary>
        public OzAuthenticationProviderBasic DefaultAuthenticationProvider;




        private void SelfInit()
        {
            // With no items, a fresh basic provider becomes the default and the method returns
            // early, so the DefaultProviders loop below is skipped on this path.
            if (Count == 0)
            {
                //Added to the item manager by default 
                DefaultAuthenticationProvider = new OzAuthenticationProviderBasic();
                AddProtectedType(DefaultAuthenticationProvider);
                return;
            }


            // When items exist but no default is set yet, the first OzAuthenticationProviderBasic
            // among them is adopted as the default.
            if (DefaultAuthenticationProvider == null)
            {
                if (Count > 0)
                {
                    OzAuthenticationProviderBasic db = Select().Where(x => x is OzAuthenticationProviderBasic).First() as OzAuthenticationProviderBasic;
                    if (db != null)
                    {
                        DefaultAuthenticationProvider = db;
                        AddProtectedType(typeof(OzAuthenticationProviderBasic));
                    }
                }

            }

            // Each type from OzFeatureAuthentication.DefaultProviders is added only when the
            // lookup by exact type gives null.
            foreach (var prov in OzFeatureAuthentication.DefaultProviders.Invoke())
            {
                if (Select().Where(x => x.GetType() == prov).First() == null)
                {    //Added to the item manager by default                
                    AddProtectedType(prov);
                }
            }
        }




        /// <summary>
        /// Gets the only instance of the authentication provider manager
        /// </summary>
        public static OzAuthenticationProviderManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // Checked again inside the lock so that two threads passing the first
                        // check together create and initialize only one manager.
                        if (_instance == null)
                        {
                            _instance = new OzAuthenticationProviderManager();
                            _instance.SelfInit();
                        }
                    }
                }
                return _instance;
            }
        }

        #region Construction
        static OzAuthenticationProviderManager _instance;

        OzAuthenticationProviderManager()
        {
            ConstructorInit();
        }

        private void ConstructorInit()
        {
            Name = "Authnetication providers";

            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAuthenticationProvider), this,true);

            if (OzFeatureEncryption.EncryptConfigDirectory)
            {
                SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            }

            // Runs last in construction, after the security key has been set when encryption is
            // enabled.
            MakePersistent(new string[] { "Authentication", "Authentication providers", "Authprovider_" });
        }
        #endregion
    }

}
