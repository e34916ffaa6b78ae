/*
 * Holds the C# script configuration of a scripting connection, seeded with a sample that logs each
 * received message and replies to its sender.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("ASP C#")]
	[DataContract(
		Name = "OzConf_C_ASP_CSharp",
		Namespace = "Ozeki")]
	public class OzConf_C_ASP_CSharp : OzConf_C_Chat
	{
		private const string exampleCodeCS = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
            //Log the message you received
            Log(""Received: "" + msg.Text);
            //Reply to sender
            Reply(msg, ""Thank you for the message!"");
        }
    }
}";

		/// <summary>
		/// Virtual so the VB configuration can override it just to swap the form attribute's editor
		/// syntax; a blank value fails the not-empty validator.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Script",
			Label = "Source",
			LabelPosition = OzA.LabelPosition.Above,
			Type = typeof(OzGPC_CodeEditor),
			InitParameters = new object[]{
				SolvaVexSyntax.CSHARP,
				false
				},
			TabPage = "General",
			GroupBox = "Script",
			CSSStyle = "width: 460px; height: 260px;",
			Description = "Please provide the source of your script you wish to execute.")]
		public virtual string Script { get; set; }

		public OzConf_C_ASP_CSharp()
		{
			Script = exampleCodeCS;
		}
	}
}
