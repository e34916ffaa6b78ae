using System.Collections.Generic;

namespace Ozeki
{
	/// <summary>
	/// This interface provides the script with the library functions. 
	/// Connections implementing a script run have to implement this interface.
	/// </summary>
	public interface ISolvaVexExecutor
	{
		/// <summary>
		/// Send a message to the specified Connection, Thread, Contact or Address.
		/// Additional <see cref="OzMessage.Tags">Tags</see> can optionally be specified.
		/// </summary>
		/// <param name="connection">The connection to send the message with.</param>
		/// <param name="message">The text of the message.</param>
		/// <param name="tags">Tags to send with the message to the connection.</param>
		/// <returns>The id of the message send.</returns>
		string Send(string connection, string message, Dictionary<string, string> tags = null);

		/// <summary>
		/// Tries to send an SMS message to the given destination. It may return with a
		/// <see cref="OzError">message delivery error</see>.
		/// </summary>
		/// <param name="msg"> The message to send out.
		///	The <see cref="OzMessage.ToConnection">ToConnection</see>,
		/// <see cref="OzMessage.ToAddress">ToAddress</see>,
		/// and <see cref="OzMessage.Text">Text</see> properties must be set.</param>
		/// <returns> The ID of the message. It can be used later, for instance to cancel the message.</returns>
		/// <exception cref="OzEInvalidArg">Invalid argument.</exception>
		string SendMessage(OzMessage msg);

		/// <summary>
		/// Write messages to the systemlog of Ozeki SMS Gateway.
		/// </summary>
		/// <param name="message">Log message.</param>
		void Log(string message);
	}
}
