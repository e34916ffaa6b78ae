using System;
using System.Collections.Generic;

namespace OZX
{
	public interface IOzxMessage
	{
		/// <summary>
		/// The identifier that the report and acknowledgement packets carry as MessageID.
		/// </summary>
		String ID
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message from Origination Info that indicates the Connection originating from the message.
		/// </summary>
		String FromConnection
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message from Origination Info that indicates the address originating from the message.
		/// </summary>
		String FromAddress
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message from Origination Info that indicates the Station originating from the message.
		/// </summary>
		String FromStation
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message to the recipient specified by this property
		/// </summary>
		String ToConnection
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message to the recipient specified by this property
		/// </summary>
		String ToAddress
		{
			set;
			get;
		}

		/// <summary>
		/// A messaging Service Center (SC) can send a message to the recipient specified by this property
		/// </summary>
		String ToStation
		{
			set;
			get;
		}

		/// <summary>
		/// Specifies the body of the message.
		/// </summary>
		String Text
		{
			set;
			get;
		}
        
		DateTime CreateDate
		{
			set;
			get;
		}

		DateTime ValidUntil
		{
			set;
			get;
		}

		DateTime TimeToSend
		{
			set;
			get;
		}

		/// <summary>
		/// These three flags choose which of the submit, delivery and view report packets the
		/// sender asks for.
		/// </summary>
		Boolean IsSubmitReportRequested
		{
			set;
			get;
		}

		Boolean IsDeliveryReportRequested
		{
			set;
			get;
		}

		Boolean IsViewReportRequested
		{
			set;
			get;
		}

		/// <summary>
		/// Tags are free-form key and value strings attached to the message.
		/// </summary>
		Dictionary<String, String> GetTags();

		void AddTag( String key, String value );
	}

	/// <summary>
	/// Creates empty messages so that code receiving messages does not depend on a concrete message
	/// class.
	/// </summary>
	public interface IOzxMessageFactory
	{
		IOzxMessage Create();
	}
}
