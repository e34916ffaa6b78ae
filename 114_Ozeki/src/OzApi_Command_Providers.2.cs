/*
 * Helps API command subclasses build per-message send results and parse NJSON request bodies. A
 * result is a snapshot of the message taken when it is built, optionally with a status code and
 * text.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ozeki
{
    public abstract class OzApi_Command_Providers : OzApi_Command
    {
		protected OzHttpSendMessageResult CreateSendMessageResult(OzMessage message, int statusCode, string statusMessage)
        {
            // Builds the snapshot first, then adds the status, so both overloads fill the message
            // fields in the same way.
            OzHttpSendMessageResult result = CreateSendMessageResult(message);
            result.StatusCode = statusCode;
            result.StatusMessage = statusMessage;
            return result;
        }

        protected OzHttpSendMessageResult CreateSendMessageResult(OzMessage message)
        {
            // The result holds message.Fork() and tags from GetTagsCopy, and the other fields are
            // read once here, so later reassignment of those message properties is not seen in the
            // result.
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

        /// <summary>
        /// Any parse failure yields null instead of an exception, so callers must check for null;
        /// on success the root of the parsed JObject is returned.
        /// </summary>
        protected static JToken DeserializeNJSON(string json)
        {
            try
            {
				return OzSerialize.DeserializeNJSON<Newtonsoft.Json.Linq.JObject>(json).Root;
            }
            catch (Exception)
            {
                return null;
            }
        }
	}
}
