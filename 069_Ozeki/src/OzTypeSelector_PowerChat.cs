namespace Ozeki {
    /// <summary>
    /// Chooses among the powers registered under OzPowerChatBase.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the chat power you wish to add.")]
    public class OzTypeSelector_PowerChat : OzTypeSelector_Reg<OzPowerChatBase> {
        public OzTypeSelector_PowerChat() { }
    }
}
