// Stand-in for the absent VoIP SDK: the SIP client side of an extension (the settings and
// header mappings of a line, the client interface of a registered phone). Outgoing registration
// to providers and trunks (the SDK's user agent client) is not part of this stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface INatConfiguration
    {
        NatTraversalMethod TraversalMethodType { get; }
        bool AutoDetect { get; }
    }

    public class NatConfiguration : INatConfiguration
    {
        public NatTraversalMethod TraversalMethodType { get; set; }
        public bool AutoDetect { get; set; }
        public string StaticPublicAddress { get; set; }
        public string StunServerAddress { get; set; }

        public NatConfiguration() { }

        public NatConfiguration(NatTraversalMethod method) { TraversalMethodType = method; }
    }

    /// <summary>Which SIP header value an outgoing INVITE asks a mapping for.</summary>
    public enum SIPMappingField { FromDisplayName, FromUser, FromHost, ToDisplayName, ToUser, ToHost, ContactUser, AuthName }

    public class InviteArgs
    {
        public SIPAddress Dialed { get; set; }
        public SIPAddress CallerID { get; set; }
    }

    public class CallHeaderMappingResult
    {
        public string Value { get; private set; }
        public CallHeaderMappingResult(string value) { Value = value; }
    }

    public interface IOutboundCallHeaderMapping
    {
        CallHeaderMappingResult GetValue(SIPMappingField field, InviteArgs args);
    }

    /// <summary>Which headers of an incoming INVITE give the caller and the dialed number.</summary>
    public class InboundCallHeaderMapping
    {
        public Dictionary<string, SIPMappingField> Headers { get; private set; }
        public InboundCallHeaderMapping() { Headers = new Dictionary<string, SIPMappingField>(); }

        public InboundCallHeaderMapping Clone()
        {
            var copy = new InboundCallHeaderMapping();
            foreach (var header in Headers)
                copy.Headers.Add(header.Key, header.Value);
            return copy;
        }
    }

    /// <summary>Outbound mapping of a line with no header mapped: each field keeps its default.</summary>
    public class OutboundCallHeaderMapping : IOutboundCallHeaderMapping
    {
        public CallHeaderMappingResult GetValue(SIPMappingField field, InviteArgs args) { return null; }
    }

    public class OutboundCallHeaderMapper
    {
        public IOutboundCallHeaderMapping Mapping { get; set; }

        public string Map(SIPMappingField field, InviteArgs args, string defaultValue)
        {
            var result = Mapping == null ? null : Mapping.GetValue(field, args);
            return result == null ? defaultValue : result.Value;
        }
    }

    public class InboundCallHeaderMapper
    {
        public InboundCallHeaderMapping Mapping { get; set; }
    }

    public interface ISIPConfiguration
    {
        TransportType TransportType { get; set; }
        SRTPMode SRTPMode { get; set; }
        InboundCallHeaderMapping InboundCallMapping { get; set; }
        IOutboundCallHeaderMapping OutboundCallMapping { get; set; }
        bool UseOutboundProxyAddress { get; }
        bool ExplicitIdentity { get; }
    }

    public interface ISIPClientConfiguration : ISIPConfiguration
    {
        SIPAccount SIPAccount { get; set; }
        string LocalAddress { get; set; }
        int LocalPort { get; set; }
        int ExpirationTime { get; set; }
        int RegisterBeforeExpires { get; set; }
        INatConfiguration NatConfig { get; set; }
        KeepAliveMode KeepAliveMode { get; set; }
        int KeepAliveInterval { get; set; }
    }

    /// <summary>The settings of a phone registered at the PBX.</summary>
    public class SIPExtensionConfiguration : ISIPConfiguration
    {
        public SIPExtensionConfiguration() { }

        /// <summary>The settings of a SIP trunk line of the given ID.</summary>
        public SIPExtensionConfiguration(string extensionID) { ExtensionID = extensionID; }

        public string ExtensionID { get; private set; }
        public string RemoteAddress { get; set; }
        public int RemotePort { get; set; }
        public int LocalPort { get; set; }
        public TransportType TransportType { get; set; }
        public SRTPMode SRTPMode { get; set; }
        public InboundCallHeaderMapping InboundCallMapping { get; set; }
        public IOutboundCallHeaderMapping OutboundCallMapping { get; set; }
        public bool UseOutboundProxyAddress { get { return false; } }
        public bool ExplicitIdentity { get { return false; } }
    }

    /// <summary>OPTIONS requests of a client (keep-alive); nothing is sent by this stand-in.</summary>
    public interface IOptionsManager
    {
    }

    /// <summary>The SIP client side of an extension the PBX calls and recognises requests of.</summary>
    public interface IPBXSIPClient : IExtensionBase, ISIPClientCommon
    {
        IOptionsManager Options { get; }
        ISIPConfiguration BaseConfig { get; }
        OutboundCallHeaderMapper OutboundCallHeaderMapper { get; }
        InboundCallHeaderMapper InboundCallHeaderMapper { get; }
        SIPAddress GetDialInfoSIPAddress(string userID);
        T GetManager<T>() where T : class;
        int GetNextCSeq();
        SIPAddress GetRequestURI(InternalDialInfo dialedInfo);
        void OnCalled(ISessionCall call, ISessionCall caller);
        bool Recognize(Request req);
    }
}
