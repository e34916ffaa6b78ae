using System;

namespace pridaRa
{
	/// <summary>
	/// Event raised when a message is successfully delivered.
	/// </summary>
	public delegate void DeliveryEventHandler(string messageID, DateTime deliveryTime);
	/// <summary>
	/// Event raised when a message delivery fails.
	/// </summary>
	public delegate void FailureEventHandler(string messageID, int errorCode, string errorMessage, DateTime errorTime);
	/// <summary>
	/// Event raised when a message is successfully received.
	/// </summary>
	public delegate void ReceivedEventHandler(string sender, string receiver, string message, string messageType, DateTime sentTime, DateTime receivedTime, string serviceProvider);
	/// <summary>
	/// A handler returns true when the connection is still considered alive.
	/// </summary>
	public delegate bool KeepAliveEventHandler();
}
