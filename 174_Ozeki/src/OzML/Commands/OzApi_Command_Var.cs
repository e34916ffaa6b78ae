/*
 * Implements the OzML Var command, which stores a named string in the command context so that
 * later commands can use it as $ID. All the work happens synchronously in OnStarted, so the
 * command ends as soon as it starts.
 */
using System.Collections.Generic;

namespace Ozeki.OzML.Commands
{
	[OzA_NiceTypeName("Var")]
	[OzA_Description("The Var is an implicit type variable, means the compiler determines the variable's type.", 
		Description1000 = "You can use this command to reach the content of it and add to an other command as a parameter value. For example one of your Var types contains the path of a file and you would like to add this to the MoveFile command, you can do this easily with this functionality.")]
	[OzA_Example(Title="Simple example", 
		Description="If you would like to make an implicit type variable you need to use the &lt;Var&gt;&lt;/Var&gt; command and you must add an ID for it. For example, the ID of the example is 'exampleID' and 'Hello' is the content of it. If you would like the use this exampleID var simply add the ID of it to an other command. If you use the &lt;Speak&gt;&lt;/Speak&gt; command, the 'Hello' line will be said by the speak engine.", 
		ExampleCode = simpleExample)]
	class OzApi_Command_Var : OzApi_Command_Abstract
	{
		#region Parameters
		/// <summary>
		/// Used as the variable name for SetVar; other commands refer to the value as $ followed by
		/// this ID.
		/// </summary>
		[OzA_Api_Param("ID", "This ID will clearly identify the var type variable and you can reach it for other commands with this ID.", "exampleID", true, false)]
		public string ID { get; set; }
		[OzA_Api_Param("Value", "The content of the variable.", "Hello", true, true)]
		public string Value { get; set; } 
		#endregion

		#region Examples

		/// <summary>
		/// The Speak line reads "Hello" because $exampleID is replaced by the stored value.
		/// </summary>
		const string simpleExample = @"<?xml version=""1.0""?>
<Response>
    <var id=""exampleID"">Hello</var>
    <speak>$exampleID</speak>
</Response>";
		#endregion

		#region System informations

		public override string Name
		{
			get { return "Var"; }
		}

		public override string Description
		{
			get { return "The Var is an implicit type variable, means the compiler determines the variable's type."; }
		}

		public override bool RequestSupported
		{
			get { return false; }
		}

		public override bool ResponseSupported
		{
			get { return false; }
		}

		public override bool NeedCall
		{
			// Needs no call, because it only writes to the context.
			get { return false; }
		}

		public override List<OzApi_ResponseCodes> Responses
		{
			get
			{
				return new List<OzApi_ResponseCodes>
				{
                    
				};
			}
		}

		public override OzApi_CommandCategory Category
		{
			get
			{
				return OzApi_CommandCategory.Misc;
			}
		}

		#endregion

		const string usedInNotify = "Var command is used in OzML responses to these Api Extension Control notifications: Call, Hangup, SendSMS, Play, Speak, BlindTransfer, Reject.";
		#region Code

		/// <summary>
		/// Stores the value and completes at once, with nothing left to wait for. Example: ID
		/// exampleID and Value Hello make a following $exampleID read Hello.
		/// </summary>
		public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
		{
			context.SetVar(ID, Value);
			OnCompleted(false);
			// Ok is returned after completion, since no asynchronous work remains.
			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
		} 
		#endregion
	}
}
