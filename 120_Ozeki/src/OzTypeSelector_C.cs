namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzC to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the connection you wish to create.")]
    public class OzTypeSelector_C : OzTypeSelector_Reg<OzC>
    {
        public OzTypeSelector_C() { }
    }
}
