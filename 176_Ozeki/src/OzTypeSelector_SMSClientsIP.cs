/*
 * Defines a selector of registered OzC_SMSClientIP types, with its own display name and header.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("SMS network connections")]
    [OzA_FormHeader(DescriptionLabel = "Please select the SMS sending method you prefer.")]
    public class OzTypeSelector_SMSClientsIP : OzTypeSelector_Reg<OzC_SMSClientIP>
    {
    }
}
