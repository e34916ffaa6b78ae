/*
 * Holds the login settings of a projected user: a username and a password, both persisted as
 * DataMembers and shown in one group box on an Authentication tab.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("User Projected", ShortName = "Projected")]
	[OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
	[DataContract(Name = "OzConfigOfUserProjected", Namespace = "Ozeki")]
	public class OzConfigOfUserProjected : OzConf_C
	{
        const String TABPAGE_AUTHENTICATION = "Authentication";
        const String GROUPBOX_LOGIN_INFORMATION = "Login information";

		/// <summary>
		/// Has no default value; it stays null until set.
		/// </summary>
		[DataMember]
        [OzA_Form("Username", TabPage = TABPAGE_AUTHENTICATION, GroupBox = GROUPBOX_LOGIN_INFORMATION, Description = "The projected user can view all the incoming and outgoing SMS messages of other users.")]
		public String Username { get; set; }

		/// <summary>
		/// Persisted like Username; only the form control differs.
		/// </summary>
		[DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = TABPAGE_AUTHENTICATION, GroupBox = GROUPBOX_LOGIN_INFORMATION)]
		public String Password { get; set; }
	}
}
