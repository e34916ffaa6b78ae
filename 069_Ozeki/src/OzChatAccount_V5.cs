/*
 * Holds the account's identity, credentials and file features. Name and Domain form NameAtDomain,
 * the key used in friend, availability and connection lookups. The password is serialized only in
 * encrypted form and decrypted on demand. Also provides the per-account data directory, the cached
 * own friend record, friendship requests, file sending and conversation clearing.
 */
using Ozeki;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    partial class OzChatAccount : IOzConnectionManagement
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        /// Only this encrypted form is serialized; _passwordDecrypted exists in memory only.
        /// </summary>
        [DataMember]
        private string PasswordEncrypted;

        private string _passwordDecrypted;
        public string Password
        {
            // Decrypts once and caches the result. When nothing is stored, null is returned.
            get
            {
                if (_passwordDecrypted != null)
                    return _passwordDecrypted;

                if (!string.IsNullOrEmpty(PasswordEncrypted))
                {
                    _passwordDecrypted = OzFeatureEncryption.Decrypt(PasswordEncrypted);
                }

                return _passwordDecrypted;
            }
            // Setting null or an empty string also clears the encrypted form. The in-memory cache
            // keeps the value exactly as given.
            set
            {
                _passwordDecrypted = value;
                if (!string.IsNullOrEmpty(value))
                {
                    PasswordEncrypted = OzFeatureEncryption.Encrypt(value);
                    return;
                }
                PasswordEncrypted = null;
            }
        }

        private ConcurrentDictionary<string, object> _stateObjects;

        /// <summary>
        /// Creates the dictionary on first read.
        /// </summary>
        public ConcurrentDictionary<string, object> StateObjects
        {
            get { return _stateObjects ?? (_stateObjects = new ConcurrentDictionary<string, object>()); }
        }

        /// <summary>
        /// Localhost accounts are bound to this computer's station. All others use "%", the value
        /// that synchronizeAvailabilities treats as station-independent.
        /// </summary>
        public string StationID
        {
            get
            {
                if (this.Domain == "localhost")
                    return OzFeatureMyComputer.StationID;
                return "%";
            }
        }

        private string _dataDir;
        /// <summary>
        /// Built once as the application data dir plus P2P/P2P_ChatAccounts/Data/ and a file-name
        /// form of NameAtDomain, creating the directory if missing. The result is cached, so a
        /// later change of Name or Domain does not move it.
        /// </summary>
        public string DataDir
        {
            get
            {
                if (_dataDir != null)
                    return _dataDir;
                string path1 = ZenbeNex.DataDir;
                string path2 = "P2P";
                string path3 = "P2P_ChatAccounts";
                string path4 = "Data";
                string path5 = CyneTraStrings.ToFileName(this.NameAtDomain);
                string path12 = Path.Combine(path1, path2, path3, path4, path5);
                _dataDir = path12;
                ZenbeNex.CreateDirIfNe(_dataDir);
                return _dataDir;
            }
        }


        [OzA_List("ID", Order = 20)]
        public string NameAtDomain
        {
            // Example: Name "bob" and Domain "localhost" give "bob@localhost".
            get { return (this.Name + "@" + Domain); }
        }

        private OzFriend _friend;
        /// <summary>
        /// Cached after the first call. It returns the friend manager's instance, so changes made
        /// to it, such as clearing StationID before sending, affect that stored friend.
        /// </summary>
        public OzFriend ToFriend()
        {
            if (_friend != null)
                return _friend;

            OzFriend friend = OzFriend.CreateFromAccount(this);
            _friend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(friend);
            return _friend;
        }
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(NameAtDomain))
                return NameAtDomain;
            return base.ToString();
        }

        /// <summary>
        /// A local account can only befriend a localhost account on this station, and it registers
        /// the friendship directly. A remote account sends a forked candidate, with the station
        /// cleared unless the candidate is on localhost, to the network and logs any refusal.
        /// </summary>
        public void SendFriendshipRequest(OzFriend possibleFriendCandidate)
        {
            this.ToFriend().Fork().ClearStationForNotLocalhost();
            
            OzFriend pfcFork = possibleFriendCandidate.Fork();
            pfcFork.ClearStationForNotLocalhost();

            if (IsLocalAccount())
            {
                if ((possibleFriendCandidate.Domain != "localhost") || (possibleFriendCandidate.StationID != OzFeatureMyComputer.StationID))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not add friend: " + pfcFork.ToString() + ". This is a local chat account. The friend should also be a local account.");
                    return;
                }
                registerFriendshipLocally(this.ToFriend(), possibleFriendCandidate);
                return;
            }

            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.FriendAdd(this, pfcFork, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not add friend: " + pfcFork.ToString() + ". " + errorMessage );
            }
        }

        /// <summary>
        /// An availability for a friend on this station is created first, then the friendship, and
        /// existing entries are reused.
        /// </summary>
        public void registerFriendshipLocally(OzFriend initiatingFriend, OzFriend possibleFriend)
        {
            registerAvailabilityForPossibleFriend(possibleFriend);
            bool dummy;
            OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(initiatingFriend, possibleFriend, out dummy);
        }

        private void registerAvailabilityForPossibleFriend(OzFriend possibleFriend)
        {
            if (possibleFriend.StationID != OzFeatureMyComputer.StationID)
                return;

            OzAvailability sampleAvailability = new OzAvailability(possibleFriend);
            bool created;
            OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(sampleAvailability, out created);
        }

        /// <summary>
        /// Copies the file into the upload directory under the conversation ID, overwriting any
        /// earlier copy, unless the file already sits there; full paths are compared ignoring case.
        /// A copy failure aborts the send. The FILE_MESSAGE is built from the original filename.
        /// </summary>
        public void SendFileMessage(OzFriend fr, string filename )
        {
            string conv = OzConversation.CreateID(fr, ToFriend());
            OzMessage message;
            try
            {
                string fullpath = Path.GetDirectoryName(filename);
                string namewithext = Path.GetFileName(filename);
                string dir1 = OzConversation.ConversationUploadsDir;
                string dir2 = Path.Combine(dir1, conv);
                ZenbeNex.CreateDirIfNe(dir2);
                string newname = Path.Combine(dir2, namewithext);
                if (!string.Equals(Path.GetFullPath(filename), Path.GetFullPath(newname), StringComparison.OrdinalIgnoreCase))
                    File.Copy(filename, newname, true);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot send file message. Cannot move file to upload dir. " + e.Message);
                return;
            }

            message = OzMessageSystemFile.Create(filename, conv);
            sendMessage(ToFriend(), fr, message);
        }

        /// <summary>
        /// Replaces the message text with a FILE_MESSAGE system command that carries the first
        /// attachment path and the conversation ID.
        /// </summary>
        public void convertMessageWithFileAttachmentToFileChatMessage( OzMessage msg )
        {
            string content = msg.AttachmentGetFirstPath();
            string conv = OzConversation.CreateID(msg);

            OzMessageSystem m = new OzMessageSystem();
            m.Command = "FILE_MESSAGE";
            m.Params.TryAdd("CONTENT", content);
            m.Params.TryAdd("CONVID", conv);

            msg.Text = m.ToString();
        }

        /// <summary>
        /// Always clears the local copy; remote accounts also ask the network to clear it. The
        /// returned error message is not examined.
        /// </summary>
        public void ClearConversation(OzFriend f)
        {
            clearLocalConversation(f);
            if (!IsLocalAccount())
            {
                string errorMessage;
                OzFeatureP2P.ChatNetwork.ClearConversation(this, f, out errorMessage);
            }
        }

        /// <summary>
        /// The conversation ID is built from this account's friend record and f; a missing
        /// conversation is ignored.
        /// </summary>
        private void clearLocalConversation(OzFriend f)
        {
            OzFriend myFriend = ToFriend();
            string convid = OzConversation.CreateID(new List<OzFriend> { myFriend, f });

            OzConversation conv = OzConversationManagerLocal.Instance[convid];
            if (conv == null)
            {
                return;
            }

            conv.Messages.Clear(true, true);
        }
        
    }
}
