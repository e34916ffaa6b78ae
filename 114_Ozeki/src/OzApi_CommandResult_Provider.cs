using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ozeki
{
	/// <summary>
	/// Represents the return value from the execution of an Ozeki API command.
	/// </summary>
	public abstract class OzApi_CommandResult_Provider : OzApi_CommandResult
	{
		/// <summary>
		/// HTTP status codes the providers' answers use.
		/// </summary>
		protected const int HTTP_CODE_OK = 200;
		protected const int HTTP_CODE_BAD_REQUEST = 400;
		protected const int HTTP_CODE_UNAUTHORIZED = 401;
		protected const int HTTP_CODE_INTERNAL_SERVER_ERROR = 500;

		/// <summary>
		/// In case of success:<br/>
		/// contains the messages that were send successfully.
		/// </summary>
		protected readonly OzHttpSendMessageResult[] Messages;
		
		/// <summary>
		/// In case of an error:<br/>
		/// the equivalent of the positive return value of<br/>
		/// HTTP_STATUS_BAD_REQUEST or HTTP_STATUS_TOO_MANY_REQUESTS or ApiErrorCode.Internal in negative.
		/// </summary>
		protected readonly int ErrorCode;
		
		/// <summary>
		/// In case of an error:<br/>
		/// an error message describing the error.
		/// </summary>
		protected readonly string ErrorDetail;
		
		/// <summary>
		/// Leaves Messages null, so ToJson takes the error path with ErrorCode 0 and a null detail.
		/// </summary>
		public OzApi_CommandResult_Provider() { }
		
		/// <summary>
		/// Return with the sending results of 1 or more messages.
		/// </summary>
		public OzApi_CommandResult_Provider(OzHttpSendMessageResult[] messages) 
		{
			Messages = messages;
		}
		
		/// <summary>
		/// Return with an error.
		/// </summary>
		public OzApi_CommandResult_Provider(int errorCode, string errorDetail)
		{
			ErrorCode = errorCode;
			ErrorDetail = errorDetail;
		}

		
		/// <summary>
		/// In case of an error, creates a technology-specific response that can be turned into a string with <b>ToString()</b> or <b>ToJson()</b>.
		/// </summary>
		protected abstract string CreateResponse_Error(int errorCode, string errorDetail);
		
		/// <summary>
		/// In case of success, creates a technology-specific response that can be turned into a string with <b>ToString()</b> or <b>ToJson()</b>.
		/// </summary>
		protected abstract string CreateResponse_SmsSent(OzHttpSendMessageResult[] messages, out int httpStatusCode);
		
		/// <summary>
		/// Takes an error code (as an int) and returns the relevant HTTP numerical error code (as an int).
		/// </summary>
		/// <param name="errorCode">Error code as an int.</param>
		/// <returns>Error code as an HTTP numerical error code int.</returns>
		protected abstract int GetHttpStatusCode_Error(int errorCode);
		
		/// <summary>
		/// Gets the HTTP numerical success code (probably "200 OK", but could be something else).
		/// </summary>
		/// <returns>HTTP numerical success code.</returns>
		protected abstract int GetHttpStatusCode_Success();

		/// <summary>
		/// In case of an error, creates a technology-specific response that can be turned into a string with <b>ToString()</b> or <b>ToJson()</b>.
		/// </summary>
		/// <param name="errorCode">Error code as an int.</param>
		/// <param name="errorDetail">Error message text (human-readable).</param>
		/// <param name="httpStatusCode">HTTP numerical error code as an int.</param>
		/// <returns>Technology-specific response as a string.</returns>
		protected string CreateResponse_Error(int errorCode, string errorDetail, out int httpStatusCode)
		{
			// The HTTP status code is resolved first, then the derived class builds the body.
			httpStatusCode = GetHttpStatusCode_Error(errorCode);
			return this.CreateResponse_Error(errorCode, errorDetail);
		}
		
		#region Utilities

		/// <summary>
		/// Without quotes, the first and last characters of the encoded form are cut. For example,
		/// a"b encodes to "a\"b" and is returned as a\"b.
		/// </summary>
		protected static string JsonEncode(string value, bool addDoubleQuotes = true)
		{
			var jsonString = JsonConvert.ToString(value, '"');
			
			if (addDoubleQuotes) { return jsonString; }
			
			return jsonString.Substring(1, jsonString.Length - 1 - 1);
		}
		
		protected static string JsonEncode(bool value)
		{
			return JsonConvert.ToString(value);
		}
		
        protected static int DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // Local and unspecified times are converted to UTC first. Convert.ToInt32 rounds
            // fractional seconds, and values past the Int32 range throw OverflowException. One day
            // after the epoch gives 86400.
            return Convert.ToInt32((dateTime.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
        }
		
		#endregion Utilities

		#region Misc

        public override string ToJson(out int httpStatusCode)
        {
        	// A null or empty message array is treated as failure, even when it came through the
        	// success constructor.
        	if (Messages == null || Messages.Length == 0) {
        		return this.CreateResponse_Error(ErrorCode, ErrorDetail, out httpStatusCode);
        	}
        	
        	return this.CreateResponse_SmsSent(Messages, out httpStatusCode);
        }
        #endregion Misc
	}
	
	/// <summary>
	/// Send result for one message. CreateSendMessageResult fills it with a fork of the message and
	/// its tags.
	/// </summary>
	public class OzHttpSendMessageResult
	{
		public int StatusCode;
		public string StatusMessage;
		public OzMessage Message;
		public string MessageID;
		public string From;
		public string To;
		public string MessageData;
		public DateTime CreateDate;
		public DateTime TimeToSend;
		public DateTime ValidUntil;
		public Dictionary<string, string> Tags;
		public string CustomString;
	}
}
