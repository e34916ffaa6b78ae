/*
 * Keeps one shared account feature instance, its lazily built settings and page-type list, and a
 * default account e-mail stored in a text file under the shared data directory. Starting the
 * feature creates the authentication provider instance. The e-mail file is read again on every get
 * and overwritten on every set.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Ozeki
{
    /// <summary>
    /// Three-way answer used when the account server is asked whether an e-mail is registered;
    /// UnknownError covers every case where no usable answer could be read.
    /// </summary>
    public enum AccountExistResult
    {
        AccountExists,
        AccountDoesNotExist,
        UnknownError
    }


    [OzA_NiceTypeName("Account")]
    public class OzFeatureValmeNia : OzFeature
    {
        #region static stuff

        public const string AppName_Account = "My Account";
        public static bool UseBaseSystemAuthentication = false;
        public const string PageName_Account = "Account";



        private static readonly object _sync = new object();
        private List<System.Type> _accountDetailsGuiPagesTypes;
        public List<System.Type> AccountDetailsGuiPagesTypes
        {
            get
            {
                // The list is built on first access without a lock, so each instance starts with
                // its own empty list.
                return _accountDetailsGuiPagesTypes ?? (_accountDetailsGuiPagesTypes = new List<System.Type>());
            }
        }

        private OzConf_Account _config;
        public OzConf_Account Config
        {
            get { return _config ?? (_config = new OzConf_Account()); }
        }


        #endregion

        private static OzFeatureValmeNia _instance;
        public static OzFeatureValmeNia Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                // The second null test inside the lock stops two threads that both saw null from
                // each creating an instance.
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new OzFeatureValmeNia();
                    return _instance;
                }
            }
        }


        private OzFeatureValmeNia()
        {
        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureLogging.Instance, OzFeatureBackground.Instance, OzFeatureAuthentication.Instance };
        }


        protected override void DoStart()
        {
            OzAuthenticationProviderValmeNia.CreateInstance();
        }


        protected override void DoStop()
        {
        }


        private static string _defaultValmeNia;
        public static string GetDefaultValmeNia()
        {
            string dir = Path.Combine(ZenbeNex.DataDirShared, PageName_Account);
            string file_def = Path.Combine(ZenbeNex.DataDirShared, PageName_Account, "AccountEmail.txt");

            if (!ZenbeNex.CreateDirIfNe(dir))
                return null;

            try
            {
                if (!File.Exists(file_def))
                    return null;

                // The field keeps the untrimmed text, but this method still reads the file on
                // every call instead of returning the field.
                _defaultValmeNia = File.ReadAllText(file_def);

                if (string.IsNullOrEmpty(_defaultValmeNia))
                    return null;

                return _defaultValmeNia.Trim();
            }
            catch
            {
                return null;
            }
        }


        public static void SetDefaultValmeNia(string value)
        {
            string dir = Path.Combine(ZenbeNex.DataDirShared, PageName_Account);
            string file_def = Path.Combine(ZenbeNex.DataDirShared, PageName_Account, "AccountEmail.txt");

            if (!ZenbeNex.CreateDirIfNe(dir))
                return;

            try
            {
                // The field is set before the write, and any write exception is swallowed, so the
                // caller gets no signal that the file was not saved.
                _defaultValmeNia = value;
                File.WriteAllText(file_def, value);
            }
            catch
            {
            }
        }
    }
}
