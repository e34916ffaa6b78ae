// Stand-in for the absent VoIP SDK: the factory of the PBX's outside line extensions. A SIP trunk
// is an extension at the trunk's address (no registration). A VoIP provider line is a SIP client
// that would register to the provider; outgoing registration is not part of this stand-in, so
// such a client stays unregistered (its registration state never changes).
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface IExtensionFactory
    {
        ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config);
        void RegisterSIPTrunk(ISIPExtension trunk);
        void UnregisterSIPTrunk(ISIPExtension trunk);
        ISIPClientExtension CreateSIPClientExtension(string userName, PhoneLineConfiguration config);
        void RegisterSIPClientExtension(ISIPClientExtension client);
        void UnregisterSIPClientExtension(ISIPClientExtension client);
    }

    /// <summary>Makes the outside line extensions and keeps the ones registered.</summary>
    public class ExtensionManager : IExtensionFactory
    {
        private readonly List<IExtensionBase> _registered = new List<IExtensionBase>();

        protected DependencyContainer Container { get; private set; }

        public ExtensionManager(DependencyContainer container)
        {
            Container = container;
        }

        public ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config)
        {
            var remote = new SIPAddress(config.ExtensionID, config.RemoteAddress + ":" + config.RemotePort);
            var trunk = new SIPExtension(config.ExtensionID, null, new SIPUAInstanceInfo(remote, remote));
            trunk.BaseConfig.InboundCallMapping = config.InboundCallMapping ?? trunk.BaseConfig.InboundCallMapping;
            return trunk;
        }

        public void RegisterSIPTrunk(ISIPExtension trunk) { lock (_registered) _registered.Add(trunk); }

        public void UnregisterSIPTrunk(ISIPExtension trunk) { lock (_registered) _registered.Remove(trunk); }

        public ISIPClientExtension CreateSIPClientExtension(string userName, PhoneLineConfiguration config)
        {
            return new SIPClientExtension(userName, config);
        }

        public void RegisterSIPClientExtension(ISIPClientExtension client) { lock (_registered) _registered.Add(client); }

        public void UnregisterSIPClientExtension(ISIPClientExtension client) { lock (_registered) _registered.Remove(client); }
    }

    /// <summary>
    /// The SIP client of a VoIP provider line: its account's address and settings. It does not
    /// register (see the header), so RegistrationStateChanged is not raised.
    /// </summary>
    public class SIPClientExtension : SIPExtension, ISIPClientExtension
    {
        public PhoneLineConfiguration Config { get; private set; }

        public SIPClientExtension(string userName, PhoneLineConfiguration config)
            : base(userName, config.SIPAccount.RegisterName,
                   new SIPUAInstanceInfo(new SIPAddress(userName, config.SIPAccount.DomainServerHost + ":" + config.SIPAccount.DomainServerPort), null))
        {
            Config = config;
        }

        public OzLogSource GetLogsource() { return null; }

#pragma warning disable CS0067 // raised by an outgoing registration, which this stand-in does not make
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
#pragma warning restore CS0067
    }
}
