namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzUser to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the user you wish to create.")]
    public class OzTypeSelector_C_User : OzTypeSelector_Reg<OzUserGhost>
    {
        public OzTypeSelector_C_User() { }
    }
}
