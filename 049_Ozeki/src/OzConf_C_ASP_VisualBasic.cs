/*
 * Configuration for the Visual Basic script connection: the same storage as the C# configuration,
 * but with a VB sample and VB editor highlighting.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("ASP Visual Basic")]
	[DataContract(
		Name = "OzConf_C_ASP_VisualBasic",
		Namespace = "Ozeki")]
	public class OzConf_C_ASP_VisualBasic : OzConf_C_ASP_CSharp
	{
		private const string exampleCodeVB = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
            ' Log the message you received
            Log(""Received: "" & msg.Text)
            ' Reply to sender
            Reply(msg, ""Thank you for the message!"")
        End Sub
    End Class
End Namespace";

		/// <summary>
		/// Re-declared only to attach a form attribute that uses VB syntax; the value is still
		/// stored in the base property.
		/// </summary>
		[OzA_Form("Script",
			Label = "Source",
			LabelPosition = OzA.LabelPosition.Above,
			Type = typeof(OzGPC_CodeEditor),
			InitParameters = new object[]{
				SolvaVexSyntax.VB,
				false
				},
			TabPage = "General",
			GroupBox = "Script",
			CSSStyle = "width: 460px; height: 260px;",
			Description = "Please provide the source of your script you wish to execute.")]
		public override string Script
		{
			get { return base.Script; }
			set { base.Script = value; }
		}

		/// <summary>
		/// The base constructor runs first and stores the C# sample, which this line then replaces
		/// with the VB one.
		/// </summary>
		public OzConf_C_ASP_VisualBasic()
		{
			Script = exampleCodeVB;
		}
	}
}
