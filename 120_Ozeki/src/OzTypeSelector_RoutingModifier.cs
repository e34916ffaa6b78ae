namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzRoutingModifier to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the modifier you wish to add.")]
    public class OzTypeSelector_RoutingModifier : OzTypeSelector_Reg<OzRoutingModifier>
    {
        public OzTypeSelector_RoutingModifier() { }
    }
}
