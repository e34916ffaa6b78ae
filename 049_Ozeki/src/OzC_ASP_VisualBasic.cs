/*
 * Runs the user's script as Visual Basic instead of C#, reusing all connection, messaging and
 * executor handling of the C# connection class. Only the compiler choice and the default
 * configuration differ.
 */
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Visual Basic script", ShortName = "ASP VB")]
	[OzA_Icon("ASPNetVBTypeIcon.svg", Mini16x16 = "ASPNetVBMiniIcon.svg")]
	[OzA_Description(
		DescriptionTitle = "Incoming SMS message processing and autoresponding services",
		Description = "You may write a script, that allows you to run Visual Basic .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.",
		Order = 91)]
	[OzA_FormHeader(
		DescriptionLabel = "You may write a script, that allows you to run Visual Basic .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzC_ASP_VisualBasic",
		Namespace = "Ozeki")]
	public class OzC_ASP_VisualBasic : OzC_ASP_CSharp
	{
		private const string Desc = "You may write a script, that allows you to run Visual Basic .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.";

		/// <summary>
		/// The base class reads this when it creates its executor and when it builds the help
		/// panel, so both compile and show VB code.
		/// </summary>
		public override OzCompilerType GetCompilerType()
		{
			return OzCompilerType.VisualBasic;
		}

		/// <summary>
		/// The VB config still derives from the C# one, so the base ConnectionConfig cast keeps
		/// working.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			Config = new OzConf_C_ASP_VisualBasic();
		}
	}
}
