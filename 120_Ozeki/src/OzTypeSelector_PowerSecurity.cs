namespace Ozeki
{
    /// <summary>
    /// Chooses among the powers registered under OzPowerSecurity.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the security power you wish to add.")]
    public class OzTypeSelector_PowerSecurity : OzTypeSelector_Reg<OzPowerSecurity>
    {
        public OzTypeSelector_PowerSecurity() { }
    }
}
