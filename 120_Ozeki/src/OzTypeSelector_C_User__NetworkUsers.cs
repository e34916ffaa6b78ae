namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzC_Application__NetworkUsers to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the network user you wish to create.")]
    public class OzTypeSelector_C_User__NetworkUsers : OzTypeSelector_Reg<OzC_Application__NetworkUsers>
    {
        public OzTypeSelector_C_User__NetworkUsers() { }
    }
}
