using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the VoIP connections (PBX extensions, telephones). The VoIP type selector lists the
    /// types registered under it.
    /// </summary>
    [OzA_NiceTypeName("VoIP")]
    [DataContract(Name = "OzC_VoIP", Namespace = "Ozeki")]
    public abstract class OzC_VoIP : OzC
    {
    }

    /// <summary>
    /// Base of the VoIP telephone connections; the PBX finds one by its name as a phone number.
    /// </summary>
    [OzA_NiceTypeName("VoIP telephone")]
    [DataContract(Name = "OzC_TelephoneVoIP", Namespace = "Ozeki")]
    public abstract class OzC_TelephoneVoIP : OzC_VoIP
    {
    }
}
