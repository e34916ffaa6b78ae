namespace Ozeki
{
    //-----------------------------------------------------------------------------------------//
	//  Selectors.
	//-----------------------------------------------------------------------------------------//

	/// <summary>
	/// Allows the user to choose from a drop down list the SMS service provider to 
	/// be applied to this brand new SMS service being created.
	/// </summary>
    [OzA_NiceTypeName("SMS network connections")]
    [OzA_FormHeader(DescriptionLabel = "Please select the SMS sending method you prefer.")]
    public class OzTypeSelector_SMSClients : OzTypeSelector_Reg<OzC_SMSClient>
	{
	}
}
