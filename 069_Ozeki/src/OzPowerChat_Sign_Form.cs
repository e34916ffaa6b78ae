namespace Ozeki
{
    public partial class OzPowerChat_Sign
    {
        /// <summary>
        /// The form of the account's signing certificate; OK saves it into the account
        /// (Form_OnModify).
        /// </summary>
        OzGPC createTab_ConfigureSignature()
        {
            OzConf_Certificate config = _account.CertificateConfig ?? new OzConf_Certificate();
            OzGPC_GForm form = OzGFormAdmin.Admin(config, "Signature settings saved.");
            form.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            form.OnModify += Form_OnModify;
            return form;
        }
    }
}
