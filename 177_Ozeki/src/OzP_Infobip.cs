/*
 * Checks Infobip send responses. A failed HTTP status throws with the text and messageId from
 * requestError.serviceException, or with a generic message if that object is absent. On success,
 * messages must be an array. Each object entry needs a status object whose integer groupId is
 * read. Group 5 throws with the group name, id, name and description, and any other parseable
 * group passes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
	[DataContract(Name = "OzP_Infobip", Namespace = nameof(Ozeki))]
	internal class OzP_Infobip : OzP_HttpRestSMS
	{
		public OzP_Infobip() { }


		public OzP_Infobip(OzConf_P_Infobip conf) : base(conf) { }


		protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
		{
			// readErrorAndThrowException throws on every path, so a failed status never reaches
			// the message checks.
			if(!reqParams.IsSuccessResponseStatusCode)
			{
				readErrorAndThrowException(jsonRoot);
			}
			validateResponse_ThrowIfFailed(jsonRoot);
		}

		private void readErrorAndThrowException(JToken jsonRoot)
		{
			JToken exceptionToken = jsonRoot["requestError"]?["serviceException"];
			if (exceptionToken == null)
				throw new Exception($"Failed to read service exception.");
			string messageId = exceptionToken["messageId"]?.ToString() ?? "no message ID";
			string errorMessage = exceptionToken["text"]?.ToString() ?? "Failed to read error message";
			// Example: text "Invalid login." and messageId "X" give "Invalid login (X)."
			throw new Exception($"{errorMessage.TrimEnd('.')} ({messageId}).");
		}

		private void validateResponse_ThrowIfFailed(JToken jsonRoot)
		{
			JToken messagesToken = jsonRoot["messages"];
			if(messagesToken == null || messagesToken.Type != JTokenType.Array)
				throw new Exception("Failed to read messages.");
			// Non-object entries are skipped, and an empty messages array is accepted.
			foreach(JObject messageToken in messagesToken.Children<JObject>())
			{
				validateStatusResponse_ThrowIfFailed(messageToken);
			}
		}

		private void validateStatusResponse_ThrowIfFailed(JToken messageToken)
		{
			JToken statusToken = messageToken["status"];
			// Status must be a JSON object, and its groupId must be an integer; otherwise a read
			// failure is thrown.
			if(statusToken == null || statusToken.Type != JTokenType.Object)
				throw new Exception("Failed to read the response status.");
			JToken groupIdToken = statusToken["groupId"];
			if (groupIdToken == null || groupIdToken.Type != JTokenType.Integer)
				throw new Exception("Failed to read the group id.");
			int groupId;
			// TryParse fails for an integer token outside the int range, in which case groupId
			// stays 0 and the code falls through to the throw. Example: groupId 1 returns, while
			// groupId 5 is reported.
			if (int.TryParse(groupIdToken.ToString(), out groupId) && groupId != 5) //https://www.infobip.com/docs/essentials/response-status-and-error-codes#status-codes
				return;
			string groupName = statusToken["groupName"]?.ToString() ?? "no group name";
			string id = statusToken["id"]?.ToString() ?? "no ID";
			string name = statusToken["name"]?.ToString() ?? "no name";
			string desc = statusToken["description"]?.ToString() ?? "Failed to read error description";
			// Each missing field is replaced by a placeholder text, and a trailing period on the
			// description is trimmed before the fixed period is added.
			throw new Exception($"{desc.TrimEnd('.')}. Group name: {groupName} (Id {groupId}), Name: {name} (Id {id}).");
		}
	}
}
