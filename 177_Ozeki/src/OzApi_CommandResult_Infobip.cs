using System;
using System.IO;
using System.Text;

namespace Ozeki
{
	/// <summary>
	/// Represents the provider's response in an API command to a request whose handling requires
	/// querying the message status for one or more messages.
	/// </summary>
	internal class OzApi_CommandResult_Infobip : OzApi_CommandResult_Provider
	{
		#region Constants

		/// <summary>
		/// Error code for unexpected error.
		/// </summary>
		public const int ERR_CODE_UNEXPECTED_ERROR = 10;

		/// <summary>
		/// Error code for bad request.
		/// </summary>
		public const int ERR_CODE_BAD_REQUEST = 20;

		/// <summary>
		/// Error code for authorization errors.
		/// </summary>
		public const int ERR_CODE_UNAUTHORIZED = 30;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public OzApi_CommandResult_Infobip()
			: base()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="messages"></param>
		public OzApi_CommandResult_Infobip(OzHttpSendMessageResult[] messages)
			: base(messages)
		{
		}

		/// <summary>
		/// Constructor for error result.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="errorDetail"></param>
		public OzApi_CommandResult_Infobip(int errorCode, string errorDetail)
			: base(errorCode, errorDetail)
		{
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Gets HTTP status code for a case of successful processing.
		/// </summary>
		/// <returns></returns>
		protected override int GetHttpStatusCode_Success()
		{
			return HTTP_CODE_OK;
		}

		/// <summary>
		/// Gets the HTTP status code for an error.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <returns></returns>
		protected override int GetHttpStatusCode_Error(int errorCode)
		{
			switch (errorCode)
			{
				case ERR_CODE_BAD_REQUEST:
					return HTTP_CODE_BAD_REQUEST;
				case ERR_CODE_UNEXPECTED_ERROR:
				default:
				{
					// ERR_CODE_UNAUTHORIZED has no case label, so it is mapped here. Any other
					// code, known or not, gets the internal server error status.
					if (errorCode == ERR_CODE_UNAUTHORIZED)
						return HTTP_CODE_UNAUTHORIZED;
					
					// else
					return HTTP_CODE_INTERNAL_SERVER_ERROR;
				}
			} // switch
		}

		/// <summary>
		/// Gets the populated response for a request that failed (after validation) initially.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="errorDetail"></param>
		/// <returns></returns>
		protected override string CreateResponse_Error(int errorCode, string errorDetail)
		{
			switch (errorCode)
			{
				case ERR_CODE_BAD_REQUEST:
					return CreateErrorResponse("BAD_REQUEST", errorDetail);
				case ERR_CODE_UNAUTHORIZED:
					return CreateErrorResponse("UNAUTHORIZED", errorDetail);
				// Unexpected and unknown codes also reply with the BAD_REQUEST messageId, although
				// GetHttpStatusCode_Error gives them the internal server error status.
				case ERR_CODE_UNEXPECTED_ERROR:
				default:
					return CreateErrorResponse("BAD_REQUEST", errorDetail);
			} // switch
		}

		/// <summary>
		/// Creates and returns error response in correct format for this request.
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		static string CreateErrorResponse(string messageId, string text)
		{
			StringBuilder sb = new StringBuilder();
			using (StringWriter sw = new StringWriter(sb))
			{
				sw.NewLine = "\r\n";
				sw.WriteLine("{");
				sw.WriteLine("  \"requestError\": {");
				sw.WriteLine("    \"serviceException\": {");
				sw.WriteLine("      \"messageId\": " + JsonEncode(messageId, true) + ",");
				sw.WriteLine("      \"text\": " + JsonEncode(text, true));
				sw.WriteLine("    }");
				sw.Write("  }");
				// The last line is written without a line break, so the reply ends at the closing
				// brace.
				sw.Write("\r\n}");
				sw.Flush();
			} // using

			return sb.ToString();
		}

		/// <summary>
		/// Creates and returns response for a request that validated successfully initially, including
		/// querying the gateway that queued the messages(s) for message status.
		/// </summary>
		/// <param name="messages"></param>
		/// <param name="httpStatusCode">Receives the HTTP status code for the response.</param>
		/// <returns></returns>
		protected override string CreateResponse_SmsSent(OzHttpSendMessageResult[] messages, out int httpStatusCode)
		{
			// Only the first result is reported, and an empty array throws
			// IndexOutOfRangeException.
			OzHttpSendMessageResult message = messages[0];
			if (message.StatusCode != 0)
			{
				// Example: a null StatusMessage with StatusCode 5 gives "No status message. Status
				// code: 5".
				string errorDetail = (message.StatusMessage ?? "No status message.") + " Status code: " + message.StatusCode.ToString();
				return CreateResponse_Error(ERR_CODE_UNEXPECTED_ERROR, errorDetail, out httpStatusCode);
			}

			// else
			httpStatusCode = GetHttpStatusCode_Success();
			return CreateResponse_SmsSent(message);
		}

		/// <summary>
		/// Creates a response for successful processing of an HTTP request.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		static string CreateResponse_SmsSent(OzHttpSendMessageResult message)
		{
			StringBuilder sb = new StringBuilder();
			using (StringWriter sw = new StringWriter(sb))
			{
				// Every WriteLine ends in "\n\t", so each following line is indented one tab more
				// than its literal shows.
				sw.NewLine = "\n\t";
				sw.WriteLine("{\n\t\"messages\": [");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\t\"to\": " + JsonEncode(message.To, true) + ",");
				sw.WriteLine("\t\t\"status\": {");
				// The status block is constant; only the recipient and the message ID vary between
				// replies.
				sw.WriteLine("\t\t\t\"groupId\": 1,");
				sw.WriteLine("\t\t\t\"groupName\": \"PENDING\",");
				sw.WriteLine("\t\t\t\"id\": 26,");
				sw.WriteLine("\t\t\t\"name\": \"PENDING_ACCEPTED\",");
				sw.WriteLine("\t\t\t\"description\": \"Message sent to next instance\"");
				sw.WriteLine("\t\t},");
				sw.WriteLine("\t\t\"messageId\": " + JsonEncode(message.MessageID, true));
				// Write rather than WriteLine, so the closing brackets keep their own indent and
				// the reply ends without a line break.
				sw.Write("\t}");
				sw.Write("\n\t]\n}");
				sw.Flush();
			} // using

			// Each tab becomes two spaces. "groupId" has three literal tabs plus one from NewLine,
			// so it ends up indented 8 spaces.
			return sb.ToString().Replace("\t", "  ");
		}

		#endregion
	}
}
