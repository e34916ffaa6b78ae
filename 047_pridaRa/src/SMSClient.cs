/*
 * Declares an abstract remotable SMS client and a sink that relays its delivery, failure and
 * receipt events. SMSClient only declares members: login and logout, four sendMessage overloads
 * that return a string, the events, logging, keepAlive and a lease Renewal. ServerEventSink.wrap
 * turns a handler into a delegate bound to a new sink. An event invoked through that delegate
 * reaches the handler by way of a MarshalByRefObject sink.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Net.Sockets;

namespace pridaRa
{
	/// <summary>
	/// Derives from MarshalByRefObject so callers hold a proxy. It implements ISponsor so a
	/// subclass's Renewal sets how long the remoting leases it sponsors are extended.
	/// </summary>
	public abstract class SMSClient : MarshalByRefObject, ISponsor
	{
		public abstract bool login(string userName, string password);
		public abstract void logout();
		public abstract string getErrorMessage(int errorCode);
		public abstract string sendMessage(string receiver, string message);
		public abstract string sendMessage(string sender, string receiver, string message);
		public abstract string sendMessage(string sender, string receiver, string message, string messagetype);
		public abstract string sendMessage(string sender, string receiver, string message, string messagetype, string serviceProvider);
		public abstract event DeliveryEventHandler onMessageDeliveredToNetwork;
		public abstract event DeliveryEventHandler onMessageDeliveredToHandset;
		public abstract event FailureEventHandler onMessageDeliveryFailed;
		public abstract event ReceivedEventHandler onMessageReceived;
		public abstract void log(string logmessage);
		public abstract bool keepAlive();

		/*********************************/
		/* Required as part of ISponsor. */
		/*********************************/
      
		public abstract TimeSpan Renewal(ILease lease);
	} // SMSClient

	/****************************************************************/
	/* Required as an alternative to callbacks for client/services. */
	/****************************************************************/

	public class ServerEventSink : MarshalByRefObject, ISponsor
	{
		/// <summary>
		/// Each sink created by wrap gets one of these three fields set, and the other two stay
		/// null.
		/// </summary>
		DeliveryEventHandler deliveryTarget;
		FailureEventHandler failureTarget;
		ReceivedEventHandler receivedTarget;

		/// <summary>
		/// Private, so sinks are made only through the wrap overloads below.
		/// </summary>
		private ServerEventSink(){}

		/*********************************/
		/* Required as part of ISponsor. */
		/*********************************/
      
		public TimeSpan Renewal(ILease lease)
		{
			// Each renewal request extends the sponsored lease by 25 seconds.
			return TimeSpan.FromSeconds(25); 
		}

		public void DoInvokeDelivery(string param1, DateTime deliveryTime)
		{
			deliveryTarget(param1, deliveryTime);
		}
		public void DoInvokeFailure(string messageID, int errorCode, string errorMessage, DateTime errorTime)
		{
			failureTarget(messageID, errorCode, errorMessage, errorTime);
		}
		public void DoInvokeReceived(string sender, string receiver, string message, string messageType, DateTime sentTime, DateTime receivedTime, string serviceProvider)
		{
			receivedTarget(sender, receiver, message, messageType, sentTime, receivedTime, serviceProvider);
		}

		// Factory for creating a new sink, initializing it with the wrapped client's 
		// event handler, and returning the sink's wrapper delegate.
		public static DeliveryEventHandler wrap(DeliveryEventHandler handler)
		{
			// Example: wrap(h) returns a delegate whose invocation runs DoInvokeDelivery on the
			// new sink, which passes the same ID and time to h.
			return new DeliveryEventHandler(new ServerEventSink{deliveryTarget = handler}.DoInvokeDelivery);
		}
		public static FailureEventHandler wrap(FailureEventHandler handler)
		{
			return new FailureEventHandler(new ServerEventSink{failureTarget = handler}.DoInvokeFailure);
		}
		public static ReceivedEventHandler wrap(ReceivedEventHandler handler)
		{
			return new ReceivedEventHandler(new ServerEventSink{receivedTarget = handler}.DoInvokeReceived);
		}
	} // ServerEventSink
}
