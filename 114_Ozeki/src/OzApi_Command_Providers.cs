/*
 * Builds per-message send results for provider commands by copying a message's ID, addresses,
 * text, dates and a copy of its tags into an OzHttpSendMessageResult, optionally with a status
 * code and text, and parses JSON text into a token tree.
 */
using System;

namespace Ozeki
{
	public abstract class OzApi_Command_Providers : OzApi_Command
	{
		protected OzHttpSendMessageResult CreateSendMessageResult(OzMessage message, int statusCode, string statusMessage)
		{
			var result = CreateSendMessageResult(message);
			result.StatusCode = statusCode;
			result.StatusMessage = statusMessage;
			return result;
		}
		
		protected OzHttpSendMessageResult CreateSendMessageResult(OzMessage message)
		{
			return new OzHttpSendMessageResult
			{
				Message = message.Fork(),
				MessageID = message.ID,
				From = message.FromAddress,
				To = message.ToAddress,
				MessageData = message.Text,
				CreateDate = message.CreateDate,
				TimeToSend = message.TimeToSend,
				ValidUntil = message.ValidUntil,
				Tags = message.Tags.GetTagsCopy()
			};
		}

		protected static Newtonsoft.Json.Linq.JToken DeserializeNJSON(string json)
		{
			// Any failure while parsing gives null instead of an exception, so callers must check
			// for null before reading the token.
			try
			{
				var obj = OzSerialize.DeserializeNJSON<Newtonsoft.Json.Linq.JObject>(json);
				
				return obj.Root;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
