/*
 * Makes the host's account sign its outgoing messages and offers an admin-only tab for configuring
 * the signature. Start marks the account as a signer, and edits from the form replace the
 * account's certificate configuration and save it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Sign messages")]
	[OzA_Icon("OzIcon_business_and_people/041-security-1.svg")]
	[OzA_Description("Add a signature to every message you send through the chat network. Signatures allow the recipient to verify that the message was coming from you. Note that adding this power is only useful if you know the recipient is capable of verifying the signature.")]
	[DataContract(Name = "OzPowerChat_Sign", Namespace = "Ozeki")]
	public partial class OzPowerChat_Sign : OzPower
	{
		OzChatAccount _account;

		protected override void Start()
		{
			// The account is looked up and flagged before base.Start runs.
			_account = base.PowerHost.GetPower<OzPowerAccount>().Account;
			_account.IsSigner = true;

			base.Start();
		}

		public override Type[] GetDependencies()
		{
			return new Type[] { typeof(OzPowerAccount) };
		}

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams R)
		{
			List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();
			createTab(R, tabs);

			return tabs;
		}

		public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs)
		{
			var gpc = createTab_ConfigureSignature();

			// A single admin-only "Signature" tab wraps the configuration control.
			OzProvidedTabPage tab = new OzProvidedTabPage("Signature", gpc, "configure.svg", OzVisibility.AdminOnly, "OzBlueControlButton OzControlButton", false);
			tabs.Add(tab);
		}

		void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			// The as cast turns an item that is not an OzConf_Certificate into null before it is
			// saved.
			_account.CertificateConfig = e.Item as OzConf_Certificate;
			_account.SaveCertficiate();
		}
	}
}
