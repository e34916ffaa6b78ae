/*
 * Tracks one file upload tied to an outgoing message. It copies the conversation ID, symmetric key
 * and the stored, hashed and display file names from the system message's parameters, and records
 * the creation time, success and error text. readyToUpload is true only when all five keys and
 * "CONTENT" are present. Uploaded starts unsignaled for waiters to block on.
 */
using System.Threading;
using System;

namespace Ozeki {
    public class OzUploadRequest {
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
        public bool readyToUpload;
        public OzUploadRequest(Version targetOzeki10Verison, OzMessage message, OzMessageSystem systemMessage) {
            TargetOzeki10Version = targetOzeki10Verison;
            Uploaded = new ManualResetEvent(false);
            Created = OzDateTime.Now;
            ErrorMessage = "";
            SystemMessage = systemMessage;
            Message = message;
            readyToUpload = setupCacheFields(systemMessage);
        }

        /// <summary>
        /// Stops at the first missing key. For example, if "StoredName" is absent, ConversationID
        /// and SymmetricKey are set, the three file names stay null, and the result is false.
        /// "CONTENT" is only checked, never copied.
        /// </summary>
        private bool setupCacheFields(OzMessageSystem sysMsg) {
            if (!sysMsg.Params.TryGetValue("CONVID", out ConversationID)) return false;
            if (!sysMsg.Params.TryGetValue("AESKey", out SymmetricKey)) return false;
            if (!sysMsg.Params.TryGetValue("StoredName", out FileNameStored)) return false;
            if (!sysMsg.Params.TryGetValue("HASHFILENAME", out FileNameHash)) return false;
            if (!sysMsg.Params.TryGetValue("NiceName", out FileNameNice)) return false;
            if (!sysMsg.Params.ContainsKey("CONTENT")) return false;
            return true;
        }
    }
}
