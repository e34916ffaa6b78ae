using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// An outside line connection (VoIP provider or SIP trunk): the PBX registers it from its
    /// outside line settings.
    /// </summary>
    public interface IOzPbxOutsideLine
    {
        OzLogSource LogSource { get; }

        OzPbxOutsideLineConfig GetOutsideLineConfig();
    }

    /// <summary>
    /// A VoIP provider line: the PBX registers to the provider as a SIP client.
    /// </summary>
    public interface IOzPbxVoipProvider : IOzPbxOutsideLine
    {
        INatConfiguration GetNatConfiguration();
    }

    /// <summary>
    /// A SIP trunk line: the other end sends and takes calls without registration.
    /// </summary>
    public interface IOzPbxSipTrunk : IOzPbxOutsideLine
    {
    }

    /// <summary>
    /// The registered SIP client extension of a VoIP provider line.
    /// </summary>
    public interface IOzVoipProviderExtension : ISIPClientExtension, IOzSipOutsideLine
    {
    }

    /// <summary>
    /// A ring group extension: a call to it rings its members.
    /// </summary>
    public interface IOzRingingGroupExtension : IExtension
    {
    }
}
