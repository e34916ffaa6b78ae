namespace Ozeki
{
    /// <summary>
    /// Chooses among the powers registered under OzPowerMessaging.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the messaging power you wish to add.")]
    public class OzTypeSelector_PowerMessaging : OzTypeSelector_Reg<OzPowerMessaging>
    {
        public OzTypeSelector_PowerMessaging() { }
    }
}
