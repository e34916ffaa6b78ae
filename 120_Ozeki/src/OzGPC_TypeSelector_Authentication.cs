/*
 * Selector over authentication provider types, adding only a prompt header to its generic base.
 */
using Ozeki;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the authentication type you wish to create.")]
    public class OzGPC_TypeSelector_Authentication : OzTypeSelector_Reg<OzAuthenticationProvider>
    {
    }
}
