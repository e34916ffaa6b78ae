namespace Ozeki
{
	/// <summary>
	/// Represents how we last made contact with a computer.
	/// </summary>
	/// <remarks>
	/// <para>
	///	There are three possible values:
	/// - By <see cref="OzKeepAliveErrorType.Ping"/> = 0
	/// - By <see cref="OzKeepAliveErrorType.HttpRequest"/> = 1
	/// - Intentional shutdown by <see cref="OzKeepAliveErrorType.Shutdown"/> = 2
	/// </para>
	/// </remarks>
	public enum OzKeepAliveErrorType : byte
	{
		/// <summary>
		/// We last got a reply to a ping packet.
		/// </summary>
		Ping = 0,

		/// <summary>
		/// We last got a successful reply to an HTTP GET request.
		/// </summary>
		HttpRequest = 1,

		/// <summary>
		/// The computer was shut down intentionally by <see cref="OzComputer.Shutdown(OzNodeRoleInfo, string, string, string)"/>.
		/// </summary>
		Shutdown = 2
	}
}
