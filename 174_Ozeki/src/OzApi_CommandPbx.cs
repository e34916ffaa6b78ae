using System.Collections.Generic;

namespace Ozeki
{
	/// <summary> 
	/// OzApi command that contains PBX related command information. 
	/// </summary>
	public abstract class OzApi_CommandPbx : OzApi_Command
	{ 
		/// <summary> 
		/// Returns the description of this command. 
		/// </summary>
		public virtual string Description { get; }
		/// <summary> 
		/// Indicates whether a command with message type request 
		/// is supported. 
		/// </summary>
		public virtual bool RequestSupported { get; }
		/// <summary> 
		/// Indicates whether a command of message type response 
		/// is supported. 
		/// </summary>
		public virtual bool ResponseSupported { get; }
		/// <summary> 
		/// The command's category. 
		/// </summary>
		public virtual OzApi_CommandCategory Category { get; }
		/// <summary> 
		/// A list of expected responses. 
		/// </summary>
		public virtual List<OzApi_ResponseCodes> Responses { get; }
		/// <summary> 
		/// Indicates whether an active call is needed to execute this command. 
		/// </summary>
		public virtual bool NeedCall { get; }
	}
}
