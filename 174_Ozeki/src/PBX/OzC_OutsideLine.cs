using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the outside line connections (VoIP providers, SIP trunks) of the phone system. The
    /// outside lines type selector lists the types registered under it.
    /// </summary>
    [OzA_NiceTypeName("Outside line")]
    [DataContract(Name = "OzC_OutsideLine", Namespace = "Ozeki")]
    public abstract class OzC_OutsideLine : OzC_TelephoneVoIP
    {
    }

    [OzA_NiceTypeName("Outside lines")]
    [OzA_FormHeader(DescriptionLabel = "Please select the type of outside line you wish to install.")]
    public class OzGPC_EntityTypeSelector_OutsideLines : OzTypeSelector_Reg<OzC_OutsideLine>
    {
    }
}
