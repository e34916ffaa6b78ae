/*
 * Maps an incoming SIP client onto a registered SIP trunk extension when the client's transport
 * remote address equals the trunk's RemoteHost; only the address is compared, not the port. The
 * first matching trunk is returned. The client itself is returned when no trunk matches or no
 * container is set.
 */
using Ozeki.VoIP;

using System.Linq;

namespace Ozeki.PBX
{
    public class OzSipTrunkConverter : IOzExtensionConverter
    {
        private IExtensionContainer _extensionContainer;

        public OzSipTrunkConverter()
        {
            _extensionContainer = OzPbxExtensionManager.Instance;
        }

        public IPBXSIPClient ConvertExtension(IPBXSIPClient extension)
        {
            if (_extensionContainer == null)
            { return extension; }

            var sip_trunks = _extensionContainer.GetExtensions().Where(x => x is IOzSipTrunkExtension);

            foreach (IOzSipTrunkExtension sip_trunk in sip_trunks)
            {
                if (sip_trunk == null)
                { continue; }

                if (extension.InstanceInfo.Transport.RemoteEndPoint.Address.ToString() == sip_trunk.RemoteHost)
                {
                    return sip_trunk;
                }
            }

            return extension;
        }
    }
}
