/*
 * Turns a SIP trunk connection's outside-line configuration into a live trunk extension, and
 * removes it again. RegisterSipTrunk builds an extension configuration from the line ID, the SIP
 * account's domain host and port, and the local port. It has the factory create the trunk, wraps
 * it in OzSipTrunkOutsideLine, registers it with the factory and adds it to the extension
 * container. UnregisterSipTrunk finds the extension by line ID, unregisters it from the factory if
 * it is one of these wrappers, and removes it from the container.
 */
using Ozeki.VoIP;
using Ozeki;
using Ozeki.Network;
using System;

namespace Ozeki.PBX
{
    public class OzSipTrunkService
    {
        private IExtensionContainer _extensionContainer;
        private IExtensionFactory _extensionFactory;

        #region Singleton

        private static OzSipTrunkService _instance;
        private static readonly object _sync = new object();

        public void SetupDependencies()
        {
            _extensionContainer = OzPbxExtensionManager.Instance;
            _extensionFactory = OzPbxExtensionFactory.Instance;
        }

        public static OzSipTrunkService Instance
        {
            get
            {
                return CreateInstance();
            }
        }


        public static OzSipTrunkService CreateInstance()
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzSipTrunkService();
                    }

                    // Dependencies are fetched only on this path, while the outer check still saw
                    // null. Later calls return the cached instance without refreshing them.
                    _instance.SetupDependencies();
                }
            }

            return _instance;
        }

        #endregion

        public bool RegisterSipTrunk(IOzPbxSipTrunk item)
        {
            var config = item.GetOutsideLineConfig();

            if (config == null)
            { return false; }

            try
            {
                var sip_account = config.SipAccount;

                var extensionConfig = new SIPExtensionConfiguration(config.LineID);

                extensionConfig.RemoteAddress = sip_account.DomainServerHost;
                extensionConfig.RemotePort = sip_account.DomainServerPort;
                extensionConfig.LocalPort = config.LocalPort;

                var extension = _extensionFactory.CreateSIPTrunk(extensionConfig);

                // A null trunk from the factory counts as failure, and nothing is registered.
                if (extension == null)
                {
                    return false;
                }

                var outsideLine = new OzSipTrunkOutsideLine(config, extension);

                _extensionFactory.RegisterSIPTrunk(outsideLine);

                _extensionContainer.TryAddExtension(outsideLine);
                // True is returned whatever TryAddExtension reports.
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result instead of reaching the
                // caller.
                OzLoggerAdvanced.LogException(e, "An error occured while registering SIP trunk");
            }

            return false;
        }

        public bool UnregisterSipTrunk(IOzPbxSipTrunk item)
        {
            var config = item.GetOutsideLineConfig();

            if (config == null)
            { return false; }

            try
            {
                var sip_client = _extensionContainer.GetExtension(config.LineID);

                if (sip_client == null)
                { return false; }

                if (sip_client is OzSipTrunkOutsideLine exslot)
                {
                    _extensionFactory.UnregisterSIPTrunk(exslot);
                }

                // The result reflects only the container removal. An extension with this line ID
                // that is not a wrapper is still removed from the container, but not from the
                // factory.
                return _extensionContainer.TryRemoveExtension(sip_client);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured while unregistering SIP trunk");
            }

            return false;
        }
    }
}
