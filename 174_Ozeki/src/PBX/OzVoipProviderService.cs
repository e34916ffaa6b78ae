using Ozeki.VoIP;
using System;

namespace Ozeki.PBX
{
    internal class OzVoipProviderService
    {
        private IExtensionContainer _extensionContainer;
        private IExtensionFactory _extensionFactory;

        #region Singleton

        private static OzVoipProviderService _instance;
        private static readonly object _sync = new object();

        private void SetupDependencies()
        {
            _extensionFactory = OzPbxExtensionFactory.Instance;
        }

        public static void SetInstance(OzVoipProviderService instance)
        {
            _instance = instance;
        }

        public static OzVoipProviderService Instance
        {
            get
            {
                return CreateInstance();
            }
        }

        public static OzVoipProviderService CreateInstance()
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzVoipProviderService();
                    }

                    _instance.SetupDependencies();
                }
            }

            return _instance;
        }

        #endregion

        public bool RegisterVoipProvider(IOzPbxVoipProvider item)
        {
            var config = item.GetOutsideLineConfig();

            if (config == null)
            { return false; }

            try
            {
                var config2 = new PhoneLineConfiguration(config.SipAccount);
                config2.LocalPort = config.LocalPort;
                config2.ExpirationTime = config.ExpirationTime;
                config2.NatConfig = item.GetNatConfiguration();

                var extension = _extensionFactory.CreateSIPClientExtension(config.SipAccount.UserName, config2);
                var phone_line = new OzVoipProviderOutsideLine(config, extension);
                
                phone_line.RegistrationStateChanged += VoipProviderOutsideLine_RegistrationStateChanged;
                
                _extensionFactory.RegisterSIPClientExtension(phone_line);

                return true;
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured while registering VoIP provider");
            }

            return false;
        }

        private void VoipProviderOutsideLine_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            if (!(sender is OzVoipProviderOutsideLine voipProviderOutsideLine))
            {
                return;
            }

            if (RegStateEx.IsRegistered(e.State))
            {
                OzPbxExtensionManager.Instance.TryAddExtension(voipProviderOutsideLine);
                OzLogger.Log(voipProviderOutsideLine.LogSource, LogLevel.Info, "VoIP provider registration successful!");
            }
        }

        public bool UnregisterVoipProvider(IOzPbxVoipProvider item)
        {
            var config = item.GetOutsideLineConfig();

            if (config == null)
            { return false; }

            try
            {
                var sip_client = OzPbxExtensionManager.Instance.GetExtension(config.LineID);

                if (sip_client == null)
                { return false; }

                if (sip_client is OzVoipProviderOutsideLine exslot)
                {
                    exslot.RegistrationStateChanged -= VoipProviderOutsideLine_RegistrationStateChanged;
                    _extensionFactory.UnregisterSIPClientExtension(exslot);
                }

                return OzPbxExtensionManager.Instance.TryRemoveExtension(sip_client);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occuerd while unregistering VoIP provider");
            }

            return false;
        }
    }
}
