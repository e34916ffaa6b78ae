using System;
using System.Collections.Generic;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// The settings an outside line connection hands to the PBX: its ID, the SIP account of the
    /// other end, the local port, the registration period and the SIP header mappings.
    /// </summary>
    public class OzPbxOutsideLineConfig
    {
        public string LineID { get; set; }
        public SIPAccount SipAccount { get; set; }
        public int LocalPort { get; set; }
        public int ExpirationTime { get; set; }
        public OzLogSource LogSource { get; set; }
        public OzSipMappingConfig InboundMapping { get; set; }
        public OzSipMappingConfig OutboundMapping { get; set; }
    }

    /// <summary>
    /// The SIP header mappings of an outside line.
    /// </summary>
    public class OzSipMappingConfig
    {
        public List<OzSipMappingItem> Mappings { get; set; } = new List<OzSipMappingItem>();

        /// <summary>
        /// Inbound: a custom mapping names the header of an incoming INVITE (CustomValue) that gives
        /// the value of its field (Header).
        /// </summary>
        public InboundCallHeaderMapping ToInboundCallMapping()
        {
            var result = new InboundCallHeaderMapping();
            foreach (var mapping in Mappings)
            {
                if (mapping.Property == OzSipMappingProperty.Custom && !string.IsNullOrEmpty(mapping.CustomValue))
                    result.Headers[mapping.CustomValue] = SIPHeaderPartEx.ToSIPMappingField(mapping.Header);
            }
            return result;
        }
    }

    /// <summary>
    /// One header mapping: the header part it sets and where its value comes from.
    /// </summary>
    public class OzSipMappingItem
    {
        public OzSipHeaderPart Header { get; set; }
        public OzSipMappingProperty Property { get; set; }
        public string CustomValue { get; set; }
    }

    /// <summary>The parts of the SIP headers a mapping can set (the SIP stack's mapping fields).</summary>
    public enum OzSipHeaderPart { FromDisplayName, FromUser, FromHost, ToDisplayName, ToUser, ToHost, ContactUser, AuthName }

    /// <summary>Where the value of a mapped header part comes from.</summary>
    public enum OzSipMappingProperty
    {
        Custom,
        DestinationDisplayName,
        DestinationSIPAddress,
        DestinationSIPUsername,
        SourceDisplayName,
        SourceSIPAddress,
        SourceSIPUsername,
        SIPAuthName,
        SIPUser,
        SIPUserLineID,
        PROXYPBXAddress,
        PBXAddress
    }

    public static class SIPHeaderPartEx
    {
        public static OzSipHeaderPart ToSipHeaderPart(SIPMappingField field)
        {
            return (OzSipHeaderPart)Enum.Parse(typeof(OzSipHeaderPart), field.ToString());
        }

        public static SIPMappingField ToSIPMappingField(OzSipHeaderPart part)
        {
            return (SIPMappingField)Enum.Parse(typeof(SIPMappingField), part.ToString());
        }
    }
}
