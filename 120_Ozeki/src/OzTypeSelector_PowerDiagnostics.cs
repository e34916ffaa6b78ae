namespace Ozeki
{
    /// <summary>
    /// Chooses among the powers registered under OzPowerDiagnostics.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the diagnostic power you wish to add.")]
    public class OzTypeSelector_PowerDiagnostics : OzTypeSelector_Reg<OzPowerDiagnostics>
    {
        public OzTypeSelector_PowerDiagnostics() { }
    }
}
