/*
 * Defines a selector over OzC_SMSClient types; its base supplies all behaviour, and the attributes
 * only add labels.
 */
using Ozeki.Common;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the SMS sending method you prefer.")]
    [OzA_NiceTypeName("SMS network connections")]
    public class OzGPC_TypeSelector_SMSClients : OzTypeSelector_Reg<OzC_SMSClient>
    {
    }
}
