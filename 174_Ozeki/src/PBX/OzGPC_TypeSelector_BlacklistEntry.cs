/*
 * Form type selector offering the blacklist entry types that can be created.
 */
using Ozeki;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Blacklist entries")]
    [OzA_FormHeader(DescriptionLabel = "Please select a type of blacklist entry you wish to install.")]
    public class OzGPC_TypeSelector_BlacklistEntry : OzTypeSelector_Reg<OzBlacklistEntry>
    {
    }
}
