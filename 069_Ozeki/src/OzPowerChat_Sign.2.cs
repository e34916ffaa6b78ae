/*
 * Marks its account as a signer when started and offers a Signature tab in the web UI. Start reads
 * the account from OzPowerAccount, which GetDependencies lists, and sets IsSigner before the base
 * Start runs. Form_OnModify stores an edited certificate configuration on the account and saves
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Ext.P2P;
using Ozeki.WSA;

namespace Ozeki
{
    [OzA_NiceTypeName("Sign messages")]
    [OzA_Icon("OzIcon_business_and_people/041-security-1.svg")]
    [OzA_Description("Add a signature to every message you send through the chat network. Signatures allow the recipient to verify that the message was coming from you. Note that adding this power is only useful if you know the recipient is capable of verifying the signature.")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerChat_Sign", Namespace = "Ozeki")]
    public partial class OzPowerChat_Sign :OzPower
    {
        /// <summary>
        /// Set only in Start. Form_OnModify relies on Start having run first.
        /// </summary>
        private OzChatAccount _account;

        protected override void Start()
        {
            _account = PowerHost.GetPower<OzPowerAccount>().Account;
            _account.IsSigner = true;
            base.Start();
        }

        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount) };
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var ret = new List<OzProvidedTabPage>();
            createTab(r, ret);
            return ret;
        }
        public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs)
        {
            var gpc = createTab_ConfigureSignature();
            // The tab is visible from guest level up and uses the blue control-button style.
            var tabPage = new OzProvidedTabPage("Signature", gpc, "configure.svg", OzVisibility.Guest, "OzBlueControlButton OzControlButton", false);
            tabs.Add(tabPage);
        }

        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // An item that is not OzConf_Certificate becomes null through the as cast, and that
            // null is stored and saved.
            _account.CertificateConfig = e.Item as OzConf_Certificate;
            _account.SaveCertficiate();
        }
    }
}
