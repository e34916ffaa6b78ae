/*
 * Holds the configuration of the chat account that the worktime server uses: a serialized login in
 * user@domain form and its password, both shown on the admin form.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[OzA_Icon("OzDatabaseConnection_MySQL.svg")]
	[OzA_FormHeader(DescriptionLabel="Setup the chat account used by the worktime server.")]
	[OzA_NiceTypeName("Chat account")]
	[DataContract(Name="OzConf_ChatAccount", Namespace="Ozeki")]
	public class OzConf_ChatAccount: OzConf, IOzUpdateNotification {
		
		[DataMember]
		[OzA_Form("NameAtDomain", GroupBox="Account", Description="Please specify the account to use to communicate with users. Set the name in user@domain format.", Label="Login")]
		public string NameAndDomain {get; set;} = null;
		[DataMember]
		[OzA_Form("Password", GroupBox="Account", Type=typeof(OzGPC_PasswordBoxSimple), Label="Password")]
		public string Password {get; set;} = null;
		
		/// <summary>
		/// The base gets the display name "Chat account". The login starts as the literal
		/// placeholder "user@domain", which replaces the property's null initializer.
		/// </summary>
		public OzConf_ChatAccount() : base("Chat account") {
			NameAndDomain = "user@domain";
		}
	}
	
	
}
