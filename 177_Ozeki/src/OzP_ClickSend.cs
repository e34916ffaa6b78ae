/*
 * Checks ClickSend send responses. A non-success HTTP status always throws, with a message built
 * from http_code, response_code and response_msg. On success, data.messages must be an array, and
 * every object entry in it must carry the string status SUCCESS. Any other shape or value raises
 * an exception.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Ozeki.Common;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
	[DataContract(Name = "OzP_ClickSend", Namespace = nameof(Ozeki))]
	internal class OzP_ClickSend : OzP_HttpRestSMS
	{
		public OzP_ClickSend() { }


		public OzP_ClickSend(OzConf_P_ClickSend conf) : base(conf) { }


		protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
		{
			// readErrorAndThrowException always throws, so validateResponse_ThrowIfFailed runs
			// only for success status codes.
			if(!reqParams.IsSuccessResponseStatusCode)
			{
				readErrorAndThrowException(jsonRoot);
			}
			validateResponse_ThrowIfFailed(jsonRoot);
		}

		private void readErrorAndThrowException(JToken jsonRoot)
		{
			string statusCode = jsonRoot["http_code"]?.ToString() ?? "no http code";
			string responseCode = jsonRoot["response_code"]?.ToString() ?? "no response code";
			string responseMessage = jsonRoot["response_msg"]?.ToString() ?? "Failed to read response message";
			// TrimEnd avoids a doubled period. Example: response_msg "Bad key.", response_code
			// "AUTH" and http_code 401 give "Bad key. AUTH (401)."
			throw new Exception($"{responseMessage.TrimEnd('.')}. {responseCode} ({statusCode}).");
		}

		private void validateResponse_ThrowIfFailed(JToken jsonRoot)
		{
			JToken messagesToken = jsonRoot["data"]?["messages"];
			if(messagesToken == null || messagesToken.Type != JTokenType.Array)
				throw new Exception("Failed to read messages.");
			// Children<JObject> skips non-object entries, and an empty array passes without any
			// status check.
			foreach(JObject messageToken in messagesToken.Children<JObject>())
			{
				validateStatus_ThrowIfFailed(messageToken);
			}
		}

		private void validateStatus_ThrowIfFailed(JToken messageToken)
		{
			JToken statusToken = messageToken["status"];
			if(statusToken == null || statusToken.Type != JTokenType.String)
				throw new Exception("Failed to read the message status.");
			// The comparison is exact and case-sensitive, so "Success" is reported as an error.
			if(statusToken.ToString() == "SUCCESS")
				return;
			throw new Exception($"Application status code represents an error: {statusToken}.");
		}
	}
}
