namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzRoutingCondition to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the condition you wish to add.")]
    public class OzTypeSelector_RoutingCondition : OzTypeSelector_Reg<OzRoutingCondition>
    {
        public OzTypeSelector_RoutingCondition() { }
    }
}
