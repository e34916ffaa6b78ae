/*
 * Message list of a conversation that also cleans up uploaded files. Removing a FILE_MESSAGE
 * system message deletes its stored file from the conversation's folder under the uploads
 * directory before the message itself is removed. It also raises update events that carry a
 * reason.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    using System.IO;

    public class OzConversationMessageManager : OzItemManagerOrderedByProperty<OzMessage>
    {
        private string _conversationID;

        public override bool MasterRemove(OzMessage item, bool raiseEvent, bool DisposeAfterRemove)
        {
            // StoredName is tried first and HASHFILENAME only when it is absent, so at most one
            // file is deleted; messages that are not file messages are removed unchanged.
            OzMessageSystem msgSystem = OzMessageSystem.Decode(item);
            
            if (msgSystem != null && msgSystem.Command == "FILE_MESSAGE")
            {
                string storedName;
                if (msgSystem.Params.TryGetValue("StoredName", out storedName))
                {
                    DeleteFile(storedName);
                    return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
                }
                string hashFilename;
                if (msgSystem.Params.TryGetValue("HASHFILENAME", out hashFilename))
                {
                    DeleteFile(hashFilename);
                    return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
                }
            }

            return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }

        private void DeleteFile(string fileName)
        {
            // Nothing is deleted without both a file name and a conversation ID, since the path is
            // built from the two.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(_conversationID))
                return;
            
            string path = Path.Combine(OzConversation.ConversationUploadsDir, _conversationID, fileName);

            // A missing file is skipped and any failure is logged rather than rethrown, so the
            // message is still removed when deletion fails.
            try
            {
                if (!File.Exists(path))
                    return;

                File.Delete(path);
                OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Information, "Removed expired file: " + fileName);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, "Error occurred while removing expired file: " + fileName + ". " + ex.Message);
            }
        }

        public event EventHandler<OzArgsMessageUpdate<OzMessage>> OnItemUpdateWithReason;
        public void CallOnItemUpdatedWithReason(List<OzMessage> items, OzMessageUpdateReason obj)
        {
            OzEventArgsExtension.Raise(OnItemUpdateWithReason, this, new OzArgsMessageUpdate<OzMessage>(items, obj), null);
        }

        /// <summary>
        /// Wraps one message in a list so that listeners receive the list form in both cases.
        /// </summary>
        public void CallOnItemUpdatedWithReason(OzMessage item, OzMessageUpdateReason obj)
        {
            List<OzMessage> items = new List<OzMessage>() { item };
            this.CallOnItemUpdatedWithReason(items, obj);
        }

        protected override void CallOnItemUpdated(OzMessage item, bool raiseEvent = true)
        {
            base.CallOnItemUpdated(item, raiseEvent);
        }
    }
}
