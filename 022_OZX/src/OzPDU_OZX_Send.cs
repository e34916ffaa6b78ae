using System;

namespace OZX
{
	/// <summary>
	/// Reports that a message was submitted successfully
	/// </summary>
	public class OzPDU_OZX_Send_SubmitSuccess : OzPDU_OZX
	{
		/// <summary>
		/// Each report in this file pairs with a response packet whose command ID is one higher and
		/// which echoes only the message ID, so the receiver can match an acknowledgement to its
		/// report.
		/// </summary>
		public String MessageID;
		public DateTime SendDate;

		/// <summary>
		/// Command IDs 7 to 16 are taken by the five reports and their acknowledgements; changing
		/// one breaks decoding on the other side.
		/// </summary>
		public override Byte GetCommandID()
		{
			return 7;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );
			Byte[] sendDateBuffer = CyneTraBytes.DateToBytes( SendDate );

			// The payload is the encoded message ID followed directly by the encoded date, with no
			// separator, so DecodeData must read the fields in this same order.
			Byte[] dataBuffer = new Byte[msgIDbuffer.Length + sendDateBuffer.Length];
			Buffer.BlockCopy( msgIDbuffer, 0, dataBuffer, 0, msgIDbuffer.Length );
			Buffer.BlockCopy( sendDateBuffer, 0, dataBuffer, msgIDbuffer.Length, sendDateBuffer.Length );
			return dataBuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			// The fields are read in the order EncodeData wrote them, and each call moves offset
			// past the bytes it consumed, so the next field starts where the previous one ended.
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
			SendDate = CyneTraBytes.BytesToDate( src, ref offset );
		}
	}

	/// <summary>
	/// Acknowledges a submit success report
	/// </summary>
	public class OzPDU_OZX_Send_SubmitSuccess_Resp : OzPDU_OZX
	{
		public String MessageID;

		public override Byte GetCommandID()
		{
			return 8;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			// The acknowledgement body is only the encoded message ID, so no extra buffer or copy
			// is needed.
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );

			return msgIDbuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
		}
	}

	/// <summary>
	/// Reports that submitting a message failed
	/// </summary>
	public class OzPDU_OZX_Send_SubmitFailed : OzPDU_OZX
	{
		/// <summary>
		/// The field declaration order does not set the wire order; EncodeData writes the message
		/// ID, then the reason, then the date.
		/// </summary>
		public DateTime SendFailedDate;
		public String MessageID;
		public String Reason;

		public override Byte GetCommandID()
		{
			return 9;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );
			Byte[] reasonBuffer = CyneTraBytes.StringToBytes( Reason );
			Byte[] sendFailedDateBuffer = CyneTraBytes.DateToBytes( SendFailedDate );

			// Layout: message ID, reason, failure date. Each offset is the sum of the lengths
			// before it, so the date starts at msgIDbuffer.Length + reasonBuffer.Length.
			Byte[] dataBuffer = new Byte[msgIDbuffer.Length + reasonBuffer.Length + sendFailedDateBuffer.Length];
			Buffer.BlockCopy( msgIDbuffer, 0, dataBuffer, 0, msgIDbuffer.Length );
			Buffer.BlockCopy( reasonBuffer, 0, dataBuffer, msgIDbuffer.Length, reasonBuffer.Length );
			Buffer.BlockCopy( sendFailedDateBuffer, 0, dataBuffer, msgIDbuffer.Length + reasonBuffer.Length, sendFailedDateBuffer.Length );
			return dataBuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			// The reason is read before the date to mirror EncodeData; swapping these two lines
			// would misread every field after the message ID.
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
			Reason = CyneTraBytes.BytesToString( src, ref offset );
			SendFailedDate = CyneTraBytes.BytesToDate( src, ref offset );
		}
	}

	/// <summary>
	/// Acknowledges a submit failed report
	/// </summary>
	public class OzPDU_OZX_Send_SubmitFailed_Resp : OzPDU_OZX
	{
		public String MessageID;

		public override Byte GetCommandID()
		{
			return 10;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );

			return msgIDbuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
		}
	}

	/// <summary>
	/// Reports that a message was delivered
	/// </summary>
	public class OzPDU_OZX_Send_DeliverySuccess : OzPDU_OZX
	{
		public String MessageID;
		public DateTime DeliveryDate;

		public override Byte GetCommandID()
		{
			return 11;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );
			Byte[] deliveryDateBuffer = CyneTraBytes.DateToBytes( DeliveryDate );

			Byte[] dataBuffer = new Byte[msgIDbuffer.Length + deliveryDateBuffer.Length];
			Buffer.BlockCopy( msgIDbuffer, 0, dataBuffer, 0, msgIDbuffer.Length );
			Buffer.BlockCopy( deliveryDateBuffer, 0, dataBuffer, msgIDbuffer.Length, deliveryDateBuffer.Length );
			return dataBuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
			DeliveryDate = CyneTraBytes.BytesToDate( src, ref offset );
		}
	}

	/// <summary>
	/// Acknowledges a delivery success report
	/// </summary>
	public class OzPDU_OZX_Send_DeliverySuccess_Resp : OzPDU_OZX
	{
		public String MessageID;

		public override Byte GetCommandID()
		{
			return 12;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );

			return msgIDbuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
		}
	}

	/// <summary>
	/// Reports that delivering a message failed
	/// </summary>
	public class OzPDU_OZX_Send_DeliveryFailed : OzPDU_OZX
	{
		public String MessageID;
		public DateTime DeliveryFailedDate;
		public String Reason;

		public override Byte GetCommandID()
		{
			return 13;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );
			Byte[] reasonBuffer = CyneTraBytes.StringToBytes( Reason );
			Byte[] failedDateBuffer = CyneTraBytes.DateToBytes( DeliveryFailedDate );

			// Same layout as the submit-failed report: message ID, then reason, then the failure
			// date at the combined length of the first two buffers.
			Byte[] dataBuffer = new Byte[msgIDbuffer.Length + reasonBuffer.Length + failedDateBuffer.Length];
			Buffer.BlockCopy( msgIDbuffer, 0, dataBuffer, 0, msgIDbuffer.Length );
			Buffer.BlockCopy( reasonBuffer, 0, dataBuffer, msgIDbuffer.Length, reasonBuffer.Length );
			Buffer.BlockCopy( failedDateBuffer, 0, dataBuffer, msgIDbuffer.Length + reasonBuffer.Length, failedDateBuffer.Length );
			return dataBuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			// The order must match EncodeData above: message ID, reason, date.
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
			Reason = CyneTraBytes.BytesToString( src, ref offset );
			DeliveryFailedDate = CyneTraBytes.BytesToDate( src, ref offset );
		}
	}

	/// <summary>
	/// Acknowledges a delivery failed report
	/// </summary>
	public class OzPDU_OZX_Send_DeliveryFailed_Resp : OzPDU_OZX
	{
		public String MessageID;

		public override Byte GetCommandID()
		{
			return 14;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );

			return msgIDbuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
		}
	}

	/// <summary>
	/// Reports that a message was viewed
	/// </summary>
	public class OzPDU_OZX_Send_Viewed : OzPDU_OZX
	{
		public String MessageID;
		public DateTime ViewDate;

		public override Byte GetCommandID()
		{
			return 15;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );
			Byte[] viewDateBuffer = CyneTraBytes.DateToBytes( ViewDate );

			// The viewed report uses the same ID-then-date layout as the submit and delivery
			// success reports.
			Byte[] dataBuffer = new Byte[msgIDbuffer.Length + viewDateBuffer.Length];
			Buffer.BlockCopy( msgIDbuffer, 0, dataBuffer, 0, msgIDbuffer.Length );
			Buffer.BlockCopy( viewDateBuffer, 0, dataBuffer, msgIDbuffer.Length, viewDateBuffer.Length );
			return dataBuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
			ViewDate = CyneTraBytes.BytesToDate( src, ref offset );
		}
	}

	/// <summary>
	/// Acknowledges a viewed report
	/// </summary>
	public class OzPDU_OZX_Send_Viewed_Resp : OzPDU_OZX
	{
		public String MessageID;

		public override Byte GetCommandID()
		{
			return 16;
		}
		
		/// <summary>
		/// Encode the packet
		/// FROM class attributes TO bytes
		/// </summary>
		protected override Byte[] EncodeData()
		{
			Byte[] msgIDbuffer = CyneTraBytes.StringToBytes( MessageID );

			return msgIDbuffer;
		}

		/// <summary>
		/// Decode the packet
		/// FROM bytes TO class attributes
		/// </summary>
		protected override void DecodeData( Byte[] src, ref Int32 offset )
		{
			MessageID = CyneTraBytes.BytesToString( src, ref offset );
		}
	}
}
