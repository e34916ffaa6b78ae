/*
 * Wraps a SIP trunk extension so the PBX can treat it as an outside line of type "PSTNDevice",
 * whose ID is derived from the configured line ID. The constructor stores the config and the
 * wrapped extension. Then init copies the configured inbound call mapping onto the extension and
 * prepares an outbound mapper pointed at the trunk's domain server. RemoteHost exposes the wrapped
 * extension's remote address, which the trunk converter compares against incoming clients.
 */
using Ozeki.VoIP;
using System.Collections.Generic;

namespace Ozeki.PBX
{
    public class OzSipTrunkOutsideLine : SIPExtensionWrapper, IOzSipTrunkExtension
    {
        public OzLogSource LogSource;
        private OzOutboundSipMapper _outboundSipMapper;
        private OzPbxOutsideLineConfig _config;

        public ISIPExtension Extension;

        public string LineId { get; private set; }

        public override string ExtensionID => LineId;
        public bool AuthenticationRequired => false;

        public override string Type => "PSTNDevice";

        public string RemoteHost 
        {
            get
            {
                if (Extension == null)
                {
                    return string.Empty;
                }

                // This is the address only, without the port. It is empty when no extension was
                // supplied, and an empty value equals no real remote address.
                return Extension.InstanceInfo.Transport.RemoteEndPoint.Address.ToString();
            }
        }


        public IEnumerable<string> GetPhoneNumbers()
        {
            return new List<string>();
        }

        public OzSipTrunkOutsideLine(OzPbxOutsideLineConfig config, ISIPExtension extension) : base(extension)
        {
            _config = config;
            Extension = extension;

            LineId = CyneTraStrings.GetUsername(config.LineID);
            LogSource = config.LogSource;

            _config = config;
            init();
        }

        private void init()
        {
            // Without a config or an extension nothing is mapped, and the mapper stays null.
            if (_config == null || Extension == null)
            {
                return;
            }

            _outboundSipMapper = new OzOutboundSipMapper();
            _outboundSipMapper.Mappings = _config.OutboundMapping;
            // Host and port are joined with a colon, so host H with port 5060 gives "H:5060".
            _outboundSipMapper.GatewayAddress = $"{_config.SipAccount.DomainServerHost}:{_config.SipAccount.DomainServerPort}";
            _outboundSipMapper.LineID = _config.LineID;

            Extension.BaseConfig.InboundCallMapping = _config.InboundMapping.ToInboundCallMapping();
        }

        public AuthenticationResult CheckPassword(RequestAuthenticationInfo authInfo)
        {
            if (Extension == null)
            {
                return new AuthenticationResult(false, "Extension is not initialized!");
            }

            return new AuthenticationResult(true);
        }

        public override AuthenticationResult CheckPassword(string authName, string password, RequestAuthenticationInfo authInfo)
        {
            // Returns a successful result for any name, password and request.
            return new AuthenticationResult(true);
        }
    }
}
