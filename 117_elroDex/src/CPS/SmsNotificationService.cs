/*
 * Routes SOAP notifications that arrive on one endpoint to the attached connections. Notify reads
 * the root element of the body to learn the operation, deserializes the body into the matching
 * type, and hands it to the connection chosen by correlator. Attach and Detach change the shared
 * list under its lock.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace elroDex.CPS
{
	/// <summary>
	/// Takes the notifications arriving on one local endpoint. Several connections may share the
	/// endpoint: a pushed message goes to the connection whose correlator it carries, a receipt
	/// to the connection that sent the message.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class SmsNotificationService : ISmsNotification
	{
		private const string Local = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local";
		/// <summary>
		/// Shared by all calls, because the service runs as a single instance that takes calls
		/// concurrently. Every access therefore locks this list.
		/// </summary>
		private readonly List<Main> _connections = new List<Main>();

		public int ConnectionCount
		{
			get { lock (_connections) return _connections.Count; }
		}

		public void Attach(Main connection)
		{
			// Attaching a connection twice keeps a single entry, so one Detach removes it.
			lock (_connections)
				if (!_connections.Contains(connection))
					_connections.Add(connection);
		}

		public void Detach(Main connection)
		{
			lock (_connections)
				_connections.Remove(connection);
		}

		public Message Notify(Message request)
		{
			// A Message can be read only once, so it is buffered. One copy is read to find the
			// operation, and fresh copies are made for deserializing.
			MessageBuffer buffer = request.CreateBufferedCopy(int.MaxValue);
			string operation;
			using (XmlDictionaryReader reader = buffer.CreateMessage().GetReaderAtBodyContents())
			{
				reader.MoveToContent();
				// The first element of the body names the operation, for example
				// notifySmsReception.
				operation = reader.LocalName;
			}

			if (operation == "notifySmsReception")
			{
				var notification = (notifySmsReception)Converter(typeof(notifySmsReception)).FromMessage(buffer.CreateMessage());
				Main target = Find(m => m.CorrelatorInTDC == notification.correlator);
				// A notification whose correlator matches no attached connection is dropped but
				// still answered.
				if (target != null)
					target.notifySmsReceptionFromTDC(notification);
			}
			else if (operation == "notifySmsDeliveryReceipt")
			{
				var receipt = (notifySmsDeliveryReceipt)Converter(typeof(notifySmsDeliveryReceipt)).FromMessage(buffer.CreateMessage());
				Main target = Find(m => m.IsInSentMessageCorrelators(receipt.correlator));
				if (target != null)
					target.notifySmsDeliveryReceiptFromTDC(receipt);
			}
			else
			{
				// An unknown body becomes a SOAP fault instead of an empty reply.
				throw new FaultException("Unknown operation: " + operation);
			}

			// The reply is an empty element named after the operation plus Response, for example
			// notifySmsDeliveryReceiptResponse.
			return Message.CreateMessage(request.Version, null, new EmptyResponse(operation + "Response"));
		}

		private static TypedMessageConverter Converter(Type type)
		{
			// Builds a new XmlSerializer-based converter for the type on every call.
			return TypedMessageConverter.Create(type, null, new XmlSerializerFormatAttribute());
		}

		private Main Find(Predicate<Main> match)
		{
			lock (_connections)
				return _connections.Find(match);
		}

		private class EmptyResponse : BodyWriter
		{
			private readonly string _name;

			/// <summary>
			/// Passing true marks the body as buffered, so it can be written more than once.
			/// </summary>
			public EmptyResponse(string name)
				: base(true)
			{
				_name = name;
			}

			protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
			{
				writer.WriteStartElement("ns1", _name, Local);
				writer.WriteEndElement();
			}
		}
	}
}
