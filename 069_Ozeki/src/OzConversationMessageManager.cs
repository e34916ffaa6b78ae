/*
 * Holds one conversation's messages in order and removes the attachment file on disk when a file
 * message is removed. MasterRemove decodes the message as a system message. For FILE_MESSAGE it
 * takes the stored name, or else the hash name, and deletes that file before the message is
 * removed. DeleteFile only deletes inside the conversation's upload folder and logs the outcome.
 * The update helpers raise an event that carries the reason for the change.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class OzConversationMessageManager : OzItemManagerOrdered<OzMessage>
    {

        /// <summary>
        /// Names the subfolder of the uploads directory where this conversation's files are kept.
        /// </summary>
        String _conversationID;

        public OzConversationMessageManager(string conversationID)
        {
            _conversationID = conversationID;
        }

        public override bool MasterRemove(OzMessage item, bool raiseEvent, bool DisposeAfterRemove)
        {
            OzMessageSystem messageSystem = OzMessageSystem.Decode(item);
            if (messageSystem != null)
            {
                if (messageSystem.Command == "FILE_MESSAGE")
                {
                    // StoredName takes precedence, and HASHFILENAME is used only when StoredName
                    // is absent.
                    if (messageSystem.Params.TryGetValue("StoredName", out string key))
                    {
                        DeleteFile(key);
                        return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
                    }
                    else if (messageSystem.Params.TryGetValue("HASHFILENAME", out string hashKey ))
                    {
                        DeleteFile(hashKey);
                        return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
                    }
                }
            }
            // Messages that are not file messages, or that name no file, are still removed.
            return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }

        private void DeleteFile(string fileName)
        {
            // With an empty name or ID the path would fall back to a parent folder, so nothing is
            // deleted.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(_conversationID))
            {
                return;
            }

            string conversationDir = Path.Combine(OzConversation.ConversationUploadsDir, _conversationID);
            string FilePath = Path.Combine(conversationDir, fileName);

            try
            {
                // The trailing separator makes the prefix test exact: with ID "c1", a resolved
                // path under "uploads/c10/" does not match "uploads/c1/" and is skipped.
                string basePath = Path.GetFullPath(conversationDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(FilePath);
                // Names containing ".." that resolve outside the folder are ignored; the check
                // ignores case.
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                    OzFeatureBackground.Instance.LogSource.Log(LogLevel.Info, "Removed expired file: " + fileName);
                }
            }
            catch(Exception e)
            {
                OzFeatureBackground.Instance.LogSource.Log(LogLevel.Error, "Error occurred while removing expired file: " + fileName + ". " + e.Message);
            }


        }

        public event EventHandler<OzArgsMessageUpdate<OzMessage>> OnItemUpdateWithReason;
        public void CallOnItemUpdatedWithReason(List<OzMessage> items, OzMessageUpdateReason obj)
        {
            OnItemUpdateWithReason.Raise(this, new OzArgsMessageUpdate<OzMessage>(items, obj), null);
        }
        /// <summary>
        /// A single item is wrapped in a one-element list so subscribers always receive a list.
        /// </summary>
        public void CallOnItemUpdatedWithReason(OzMessage item, OzMessageUpdateReason obj)
        {
            List<OzMessage> items = new List<OzMessage>() { item };
            CallOnItemUpdatedWithReason(items, obj);
        }
        protected override void CallOnItemUpdated(OzMessage item, bool raiseEvent = true)
        {
            base.CallOnItemUpdated(item, raiseEvent);
        }
    }
}
