/*
 * Maps an incoming SIP client onto a registered VoIP provider extension whose identity has the
 * same host and the same port. Each candidate must be an IOzVoipProviderExtension and also an
 * ISIPClientExtension. The first match is returned; otherwise the client itself is returned,
 * including when no container is set.
 */
using Ozeki.VoIP;

using System.Linq;

namespace Ozeki.PBX
{
    public class OzVoipProviderConverter : IOzExtensionConverter
    {
        private IExtensionContainer _extensionContainer;

        public OzVoipProviderConverter()
        {
            _extensionContainer = OzPbxExtensionManager.Instance;
        }

        public IPBXSIPClient ConvertExtension(IPBXSIPClient extension)
        {
            if (_extensionContainer == null)
            { return extension; }

            var voip_providers = _extensionContainer.GetExtensions().Where(x => x is IOzVoipProviderExtension);

            foreach (var provider in voip_providers)
            {
                var voip_provider = provider as ISIPClientExtension;

                if (voip_provider == null)
                { continue; }

                if (extension.InstanceInfo.Identity.Host == voip_provider.InstanceInfo.Identity.Host && extension.InstanceInfo.Identity.Port == voip_provider.InstanceInfo.Identity.Port)
                {
                    return voip_provider;
                }
            }

            return extension;
        }
    }
}
