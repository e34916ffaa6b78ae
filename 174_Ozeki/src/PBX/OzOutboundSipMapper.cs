/*
 * Supplies values for outgoing call SIP headers from a configured list of header mappings. The
 * caller sets the public fields before a call; each requested field is turned into a header part,
 * the first mapping for that part is found, and its source property picks either a fixed text, a
 * part of the dialed or caller address, or one of the stored account values.
 */
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzOutboundSipMapper : IOutboundCallHeaderMapping
    {
        /// <summary>
        /// When null, no header gets a mapped value.
        /// </summary>
        public OzSipMappingConfig Mappings;
        public string PbxAddress;
        public string UserName;
        public string AuthName;
        public string GatewayAddress;
        public string LineID;

        /// <summary>
        /// Only the first mapping for a header is used; a later mapping for the same header is
        /// never reached, even when the first gives null.
        /// </summary>
        public CallHeaderMappingResult GetValue(SIPMappingField field, InviteArgs args)
        {
            if (Mappings == null)
                return null;

            OzSipHeaderPart partfield = SIPHeaderPartEx.ToSipHeaderPart(field);
            foreach (OzSipMappingItem mapping in Mappings.Mappings)
            {
                if (mapping.Header == partfield)
                {
                    string value = getValue(mapping, args);
                    // A null value is reported as no mapping rather than an empty header value.
                    if (value == null)
                        return null;

                    return new CallHeaderMappingResult(value);
                }
            }
            return null;
        }

        private string getValue(OzSipMappingItem mapping, InviteArgs args)
        {
            // Dialed and CallerID come from the invite; the remaining cases return the fields set
            // on this mapper, which are null unless assigned.
            switch (mapping.Property)
            {
                case OzSipMappingProperty.Custom:
                    return mapping.CustomValue;
                case OzSipMappingProperty.DestinationDisplayName:
                    return args.Dialed.DisplayName;
                case OzSipMappingProperty.DestinationSIPAddress:
                    return args.Dialed.Address;
                case OzSipMappingProperty.DestinationSIPUsername:
                    return args.Dialed.UserName;
                case OzSipMappingProperty.SourceDisplayName:
                    return args.CallerID.DisplayName;
                case OzSipMappingProperty.SourceSIPAddress:
                    return args.CallerID.Address;
                case OzSipMappingProperty.SourceSIPUsername:
                    return args.CallerID.UserName;
                case OzSipMappingProperty.SIPAuthName:
                    return AuthName;
                case OzSipMappingProperty.SIPUser:
                    return UserName;
                case OzSipMappingProperty.SIPUserLineID:
                    return LineID;
                case OzSipMappingProperty.PROXYPBXAddress:
                    return GatewayAddress;
                case OzSipMappingProperty.PBXAddress:
                    return PbxAddress;
                // Unknown properties map to nothing.
                default:
                    return null;
            }
        }
    }
}
