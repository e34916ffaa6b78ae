/*
 * Holds one pending upload: the message, its system message, the creation time, an unsignalled
 * wait event, and the success and error fields for the result. On construction it copies five
 * named values from the system message's parameters into fields. readyToUpload is true only if all
 * five are present and a CONTENT parameter exists as well.
 */
using System;
using System.Threading;

namespace Ozeki
{
    public class OzUploadRequest
    {
        public readonly Version TargetOzeki10Version;
        public readonly ManualResetEvent Uploaded;
        public readonly DateTime Created;
        public string ErrorMessage;
        public bool Success;

        public readonly OzMessage Message;
        public readonly OzMessageSystem SystemMessage;

        public string ConversationID;
        public string FileNameStored;
        public string FileNameHash;
        public string FileNameNice;
        public string SymmetricKey;

        public bool readyToUpload = false;

        public OzUploadRequest(Version targetOzeki10Verison, OzMessage message, OzMessageSystem systemMessage)
        {
            TargetOzeki10Version = targetOzeki10Verison;
            Uploaded = new ManualResetEvent(false);
            Created = OzDateTime.Now;
            // A new request starts with empty error text and Success false.
            ErrorMessage = "";
            SystemMessage = systemMessage;
            Message = message;

            // systemMessage must be non-null, because setupCacheFields reads its Params directly.
            readyToUpload = setupCacheFields(systemMessage);
        }

        private bool setupCacheFields(OzMessageSystem sysMsg)
        {
            // The checks stop at the first missing key, so fields for later keys stay null. For
            // example, without AESKey, ConversationID is set but SymmetricKey, FileNameStored,
            // FileNameHash and FileNameNice stay null.
            if (!sysMsg.Params.TryGetValue("CONVID", out ConversationID))
            {
                return false;
            }

            if (!sysMsg.Params.TryGetValue("AESKey", out SymmetricKey))
            {
                return false;
            }

            if (!sysMsg.Params.TryGetValue("StoredName", out FileNameStored))
            {
                return false;
            }

            if (!sysMsg.Params.TryGetValue("HASHFILENAME", out FileNameHash))
            {
                return false;
            }
            if (!sysMsg.Params.TryGetValue("NiceName", out FileNameNice))
            {
                return false;
            }
            // CONTENT is only checked for presence; its value is not copied into any field.
            if (!sysMsg.Params.ContainsKey("CONTENT"))
            {
                return false;
            }
            return true;
        }
    }
}
