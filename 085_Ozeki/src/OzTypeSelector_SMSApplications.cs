namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of user or application to install among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the user or application you wish to create.")]
    public class OzTypeSelector_SMSApplications : OzTypeSelector_Reg<IOzSMSApplication>
    {
        public OzTypeSelector_SMSApplications() { }
    }
}
