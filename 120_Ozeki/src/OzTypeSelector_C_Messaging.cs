namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzC_Messaging to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the messaging connection you wish to create.")]
    public class OzTypeSelector_C_Messaging : OzTypeSelector_Reg<OzC_Messaging>
    {
        public OzTypeSelector_C_Messaging() { }
    }
}
