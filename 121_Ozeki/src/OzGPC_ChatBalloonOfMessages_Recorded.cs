/*
 * A recorded chat balloon whose messages can be decrypted in place, highlighted, modified or
 * deleted by message ID. Each action looks up the message control by ID and does nothing when it
 * is missing. Decryption rewrites the message text and remembers, per message, both the source
 * text and its result. Because of this, decrypting again with another key starts from the source
 * text.
 */
using System;
using System.Collections.Generic;
using Ozeki.Web;

namespace Ozeki
{
	public class OzGPC_ChatBalloonOfMessages_Recorded : OzGPC_ChatBalloonOfMessages
	{
		private string _privateKey;
		private readonly Dictionary<OzMessage, KeyValuePair<string, string>> _sourceTexts = new Dictionary<OzMessage, KeyValuePair<string, string>>();

		public OzGPC_ChatBalloonOfMessages_Recorded(
			OzMessage message, OzGPC_ChatBalloon.ArrowDirection arrow, bool addHeader, bool isGroup)
			: base(message, arrow, addHeader, isGroup, true)
		{
		}

		public void DecryptChatMessage(string messageID, string privateKey)
		{
			// Decryption is only attempted when the balloon's content is a list of message
			// controls.
			if (!(ChatBalloon.Content is OzGPC_List))
				return;

			if (_privateKey != privateKey)
				_privateKey = privateKey;

			OzGPC_ChatMessageWithContextMenu cm = GetMessageGPCWithContextMenu(messageID);

			if (null != cm)
				DecryptMessage(_privateKey, cm);
		}

		public void DecryptMessage(string privateKey, OzGPC_ChatMessageWithContextMenu cm)
		{
			string decryptedMessage = string.Empty;
			string signer = string.Empty;

			string cryptedMessage = cm.Message.Text;
			KeyValuePair<string, string> source;
			// If the current text still equals the last decrypted result, work restarts from the
			// remembered source text; if the text was changed since, the new text is used instead.
			if (_sourceTexts.TryGetValue(cm.Message, out source) && source.Value == cryptedMessage)
				cryptedMessage = source.Key;
			string originalText = cryptedMessage;
			// A leading _ENC_ marker is removed before decryption, e.g. "_ENC_abc" becomes "abc",
			// while the marked text is what gets remembered.
			if (cryptedMessage.StartsWith("_ENC_"))
				cryptedMessage = cryptedMessage.Substring(5);

			// With no key, or for a deleted message, the text is shown without the marker and is
			// not decrypted.
			if (string.IsNullOrEmpty(privateKey) || cm.Message.IsDeleted) {
				decryptedMessage = cryptedMessage;
			}
			else {
				try {
					// A false result and any exception from decoding or decryption both show the
					// same invalid-key text.
					if (false == OzRSAEncrypt.DecryptLarge(new OzRSAKeys(privateKey), cryptedMessage, out decryptedMessage, out signer, Convert.FromBase64String)) {
						decryptedMessage = "The private key you entered is invalid!";
					}
				}
				catch {
					decryptedMessage = "The private key you entered is invalid!";
				}

			}
			// The message text is overwritten; the original text is kept so later calls start from
			// the ciphertext again.
			cm.Message.Text = decryptedMessage;
			_sourceTexts[cm.Message] = new KeyValuePair<string, string>(originalText, decryptedMessage);
			cm.Update_ModifiedOrDeleted();
		}

		private OzMessage getMessageOfContext(string messageID)
		{
			OzGPC_ChatMessageWithContextMenu cm = GetMessageGPCWithContextMenu(messageID);

			if (null == cm)
				return null;

			return cm.Message;
		}

		public void Highlight(string messageID)
		{
			OzMessage message = getMessageOfContext(messageID);

			if (null != message) {
				message.IsHighlighted = true;
				Update_Highlighted(message);
			}
		}

		public void UnHighlight(string messageID)
		{
			OzMessage message = getMessageOfContext(messageID);

			if (null != message) {
				message.IsHighlighted = false;
				Update_Highlighted(message);
			}
		}

		public void Modify(string messageID, string content)
		{
			OzMessage message = getMessageOfContext(messageID);

			if (null != message) {
				message.Text = content;
				message.IsModified = true;
				Update_Modified(message);
			}
		}

		public void Delete(string messageID)
		{
			OzMessage message = getMessageOfContext(messageID);

			if (null != message) {
				message.IsDeleted = true;
				Update_Deleted(message);
			}
		}

	}
}
