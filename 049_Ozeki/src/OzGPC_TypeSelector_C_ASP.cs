/*
 * Lets the user pick among connection types based on OzC_ASP_Net.
 */
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("ASP .NET")]
	[OzA_FormHeader(
		DescriptionLabel = "Please select the ASP connection you wish to install.")]
	public class OzGPC_TypeSelector_C_ASP : OzTypeSelector_Auto<OzC_ASP_Net>
	{
	}
}
