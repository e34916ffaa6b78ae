/*
 * Creates and removes the SIP client lines for VoIP provider connections. RegisterVoipProvider
 * builds a phone-line configuration from the SIP account, local port, expiration time and NAT
 * settings. It wraps the created client in OzVoipProviderOutsideLine and registers it with the
 * factory, but the line is added to the PBX extension manager only when it reports a registered
 * state. Until then it is remembered in _outsideLines under its line ID, so UnregisterVoipProvider
 * can still tear down a line that never registered.
 */
using Ozeki.VoIP;
using System;
using System.Collections.Generic;

namespace Ozeki.PBX
{
    internal class OzVoipProviderService
    {
        private IExtensionContainer _extensionContainer;
        private IExtensionFactory _extensionFactory;
        /// <summary>
        /// Lines keyed by their configured line ID, with the dictionary used as its own lock. An
        /// entry stays after the line registers and is removed only by UnregisterVoipProvider.
        /// Registering the same line ID again replaces the stored line.
        /// </summary>
        private readonly Dictionary<object, OzVoipProviderOutsideLine> _outsideLines = new Dictionary<object, OzVoipProviderOutsideLine>();

        #region Singleton

        private static OzVoipProviderService _instance;
        private static readonly object _sync = new object();

        private void SetupDependencies()
        {
            _extensionFactory = OzPbxExtensionFactory.Instance;
        }

        /// <summary>
        /// CreateInstance returns an instance set here without running SetupDependencies on it.
        /// </summary>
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
                var lineConfig = new PhoneLineConfiguration(config.SipAccount);
                lineConfig.LocalPort = config.LocalPort;
                lineConfig.ExpirationTime = config.ExpirationTime;
                lineConfig.NatConfig = item.GetNatConfiguration();

                var extension = _extensionFactory.CreateSIPClientExtension(config.SipAccount.UserName, lineConfig);
                var phone_line = new OzVoipProviderOutsideLine(config, extension);
                
                // Subscribed before the factory registers the line, so every state change the line
                // raises from then on reaches the handler.
                phone_line.RegistrationStateChanged += VoipProviderOutsideLine_RegistrationStateChanged;
                
                _extensionFactory.RegisterSIPClientExtension(phone_line);

                // A null line ID skips the map, so such a line can be found again only through the
                // extension manager, once it has registered.
                if (config.LineID != null)
                {
                    lock (_outsideLines) { _outsideLines[config.LineID] = phone_line; }
                }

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

            // Only registered states add the line to the extension manager; other states do
            // nothing here.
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
                // The pending map entry is removed whether or not the manager holds the line, so a
                // later call finds nothing there.
                var sip_client = OzPbxExtensionManager.Instance.GetExtension(config.LineID);

                OzVoipProviderOutsideLine pending = null;
                if (config.LineID != null)
                {
                    lock (_outsideLines)
                    {
                        if (_outsideLines.TryGetValue(config.LineID, out pending))
                        { _outsideLines.Remove(config.LineID); }
                    }
                }

                // If the manager does not hold the line, only the pending line is detached and
                // unregistered from the factory. Without a pending line the call reports false.
                if (sip_client == null)
                {
                    if (pending == null)
                    { return false; }

                    pending.RegistrationStateChanged -= VoipProviderOutsideLine_RegistrationStateChanged;
                    _extensionFactory.UnregisterSIPClientExtension(pending);
                    return true;
                }

                if (sip_client is OzVoipProviderOutsideLine exslot)
                {
                    exslot.RegistrationStateChanged -= VoipProviderOutsideLine_RegistrationStateChanged;
                    _extensionFactory.UnregisterSIPClientExtension(exslot);
                }

                // The result is the manager's removal result, even after the factory
                // unregistration above.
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
