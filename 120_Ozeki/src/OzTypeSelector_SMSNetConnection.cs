namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of service provider connection to install among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the service provider connection you wish to create.")]
    public class OzTypeSelector_SMSNetConnection : OzTypeSelector_Reg<IOzSMSNetConnection>
    {
        public OzTypeSelector_SMSNetConnection() { }
    }
}
