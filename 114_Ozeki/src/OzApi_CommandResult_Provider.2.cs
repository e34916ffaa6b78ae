/*
 * Turns a command's outcome into an HTTP response body and status code, leaving the wire format to
 * subclasses through four abstract hooks. One constructor stores sent-message results and another
 * stores an error code and detail. ToJson takes the error path whenever the message array is null
 * or empty, so an object built with no messages reports an error with code 0 and a null detail.
 * The static helpers encode strings, booleans and times for subclasses.
 */
using System;
using Newtonsoft.Json;

namespace Ozeki
{
    public abstract class OzApi_CommandResult_Provider : OzApi_CommandResult
    {
		protected readonly OzHttpSendMessageResult[] Messages;
		protected readonly int ErrorCode;
		protected readonly string ErrorDetail;

		protected abstract string CreateResponse_Error(int errorCode, string errorDetail);
		protected abstract string CreateResponse_SmsSent(OzHttpSendMessageResult[] messages, out int httpStatusCode);

		protected abstract int GetHttpStatusCode_Error(int errorCode);
		protected abstract int GetHttpStatusCode_Success();

		public OzApi_CommandResult_Provider()
		{

		}

		public OzApi_CommandResult_Provider(OzHttpSendMessageResult[] messages)
		{
			this.Messages = messages;
		}

		public OzApi_CommandResult_Provider(int errorCode, string errorDetail)
		{
			this.ErrorCode = errorCode;
			this.ErrorDetail = errorDetail;
		}

		/// <summary>
		/// Returns the status through the out parameter alongside the body, so ToJson can hand both
		/// back from one call on either path.
		/// </summary>
		protected string CreateResponse_Error(int errorCode, string errorDetail, out int httpStatusCode)
		{
			httpStatusCode = GetHttpStatusCode_Error(errorCode);
			return CreateResponse_Error(errorCode, errorDetail);
		}

		protected static string JsonEncode(string value, bool addDoubleQuotes = true)
		{
			string jsonEncodedValue = JsonConvert.ToString(value, '"');
			// With addDoubleQuotes false the first and last characters, the delimiters JsonConvert
			// adds, are cut off: a"b becomes "a\"b" and then a\"b.
			return addDoubleQuotes ? jsonEncodedValue : jsonEncodedValue.Substring(1, jsonEncodedValue.Length - 1 - 1);
		}

		protected static string JsonEncode(bool value)
		{
			return JsonConvert.ToString(value);
		}

		protected static int DateTimeToUnixTimestamp(DateTime dateTime)
		{
			// Converts to UTC first, so an Unspecified DateTime is treated as local time;
			// Convert.ToInt32 rounds fractional seconds and throws OverflowException past the
			// Int32 range, around 2038.
			return Convert.ToInt32((dateTime.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
		}

		public override string ToJson(out int httpStatusCode)
		{
			if (Messages == null || Messages.Length == 0)
			{
				return CreateResponse_Error(ErrorCode, ErrorDetail, out httpStatusCode);
			}

			return CreateResponse_SmsSent(Messages, out httpStatusCode);
		}
	}
}
