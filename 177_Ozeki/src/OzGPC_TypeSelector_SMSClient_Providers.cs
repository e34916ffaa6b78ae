namespace Ozeki
{
	/// <summary>
	/// Describes a type selector confiugration containter for <see cref="OzC_SMSClientProvider"/> instances.
	/// </summary>
	[OzA_NiceTypeName("Providers")]
	[OzA_FormHeader(DescriptionLabel = "Please select the SMS sending method you prefer.")]
	public class OzGPC_TypeSelector_SMSClient_Providers
		: OzTypeSelector_Reg<OzC_SMSClientProvider>
	{
	}
}
