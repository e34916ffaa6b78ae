/*
 * Lets the user pick an automated extension type; all behavior comes from the base selector.
 */
using Ozeki.Api.Http;


namespace Ozeki.PBX
{
    [Ozeki.OzA_NiceTypeName("Services")]
    [Ozeki.OzA_FormHeader(DescriptionLabel = "Please select the automated pbx extension you wish to use.")]
    public class OzGPC_TypeSelector_PbxExtensionApp : OzTypeSelector_Reg<OzC_PbxExtensionApp>
	{
	}
}
