namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzPower to add among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the power you wish to add.")]
    public class OzTypeSelector_Power : OzTypeSelector_Reg<OzPower>
    {
        public OzTypeSelector_Power() { }
    }
}
