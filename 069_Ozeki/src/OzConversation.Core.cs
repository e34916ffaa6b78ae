/*
 * Holds a persisted chat conversation: its identity, its participants, its stored messages, its
 * encryption key, and the delivery, submit and view reports kept on each message. Incoming
 * messages go through AddIfNotAdded_FromP2PNetwork. That method sends system commands and modifier
 * messages to the highlight, delete and modify methods and stores the remaining messages in
 * Messages. Each stored message raises OnMessageAdded and, while ForwardToNetwork is set, is
 * handed on to OzConversationManagerLocal. Local sends go through
 * CallOnMessageAddedFromGUI_SendToP2PNetwork, which raises OnMessageSend; after AttachToC, that
 * event hands the message to C and immediately marks it delivered and viewed. Messages only exists
 * after initOnConstructionAndDeserialization has run, so every message method depends on a
 * constructor or deserialization having completed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace Ozeki
{
    [DataContract(Name = "OzConversation", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Conversation")]
    [OzA_Icon("OzConversation_TypeIcon.svg")]
    [OzA_Description("A conversation takes place in an instant messaging session (IM) between two or more users.")]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Details)]
    public partial class OzConversation : OzManagedItemWithName, IOzTabpageProvider, IOzConfigProvider, IOzStaticContentProvider
    {
        /// <summary>
        /// Set once safeAttachToC has subscribed. It is read without the lock first, so that repeat
        /// calls skip locking, and read again under the lock before subscribing.
        /// </summary>
        private bool _attachedToC = false; 
        private OzC C = null;
        /// <summary>
        /// Distinct objects that have called AttachToC and not yet detached. The list is created on
        /// the first attach. DetachFromC unsubscribes only once this list is empty.
        /// </summary>
        private List<Object> callers = null;
        /// <summary>
        /// Cache behind Name. It is filled from GetDisplayName on the first read and is not
        /// refreshed when participants change; assigning null makes the next read recompute it.
        /// </summary>
        private string _name;
        /// <summary>
        /// Not a DataMember. initOnConstructionAndDeserialization rebuilds it as a persistent store
        /// keyed by this conversation's ID.
        /// </summary>
        public OzConversationMessageManager Messages;

        [DataMember]
        public int InputFieldHeight;

        [DataMember]
        public int LastPosition;

        /// <summary>
        /// When this is non-empty, GetID derives the conversation ID from it instead of using the
        /// base ID.
        /// </summary>
        [DataMember(IsRequired = false)]
        [OzA_List("Connection ID")]
        public string ConnectionID { get; set; }

        [DataMember]
        [OzA_List("Created")]
        [OzA_Details_ControlTable("Creation date", Section = "Dates", Type = typeof(OzGPC_Label), Order = 2)]
        public DateTime DateTimeCreated { get; set; }


        [DataMember]
        [OzA_List("Last action")]
        [OzA_Details_ControlTable("Last action", Section = "Dates", Type = typeof(OzGPC_Label), Order = 3)]
        public DateTime DateTimeLastAction { get; set; }

        /// <summary>
        /// Used as the conversation name only when IsGroup is true and this value is non-empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string DisplayName;

        [DataMember(IsRequired = false)]
        [OzA_List("Group")]
        public bool IsGroup { get; set; }


        /// <summary>
        /// Records the caller, ignoring duplicates. Only the first attach subscribes to C's submit
        /// requests and to this conversation's OnMessageSend. While already attached, the c passed
        /// by later callers is ignored.
        /// </summary>
        public void AttachToC(object caller, OzC c)
        {
            lock (this)
            {
                if (callers == null)
                {
                    callers = new List<object>();
                }

                if (!callers.Contains(caller))
                {
                    callers.Add(caller);
                }
            }

            // This unlocked check is only a shortcut. The recheck under the lock below stops two
            // concurrent first callers from both subscribing and getting every event twice.
            if (_attachedToC)
            {
                return;
            }

            lock (this)
            {
                if (_attachedToC)
                {
                    return;
                }

                
                // The flag is set inside the same lock that performs the subscription, so any
                // caller that later sees it true finds C already assigned.
                _attachedToC = true;            
                safeAttachToC(c);
            }
        }
        /// <summary>
        /// Called only from AttachToC while the lock is held. It stores c and wires exactly the two
        /// handlers that DetachFromC removes.
        /// </summary>
        private void safeAttachToC(OzC c) 
        {
            C = c; 
            C.Msg.OnSubmitRequest += Msg_OnSubmitRequest;
            OnMessageSend += Conversation_OnMessageSend;
        }

        /// <summary>
        /// With a non-null caller, this removes that caller and keeps the subscriptions while other
        /// callers remain. With a null caller, the bookkeeping is skipped and the handlers are
        /// removed regardless of remaining callers, and the callers list keeps its entries.
        /// </summary>
        public void DetachFromC(object caller) 
        {
            if (caller != null)
            {
                lock (this)
                {
                    if (callers != null)
                    {
                        if (callers.Contains(caller))
                        {
                            callers.Remove(caller);
                        }
                    }

                    if (callers != null && callers.Count > 0)
                    {
                        return;
                    }
                }
            }


            // A null C means the conversation was never attached or is already detached, so there
            // is nothing to unsubscribe.
            if (C == null) 
            {
                return;
            }

            C.Msg.OnSubmitRequest -= Msg_OnSubmitRequest;
            OnMessageSend -= Conversation_OnMessageSend;
            
            C = null; 
            // Clearing the flag lets a later AttachToC subscribe again with a new c.
            _attachedToC = false; 
        }

        /// <summary>
        /// Runs for every submit request raised by C.Msg. Only messages whose FromAddress equals
        /// C.ID are taken in. A message that passes this filter is tagged with this conversation's
        /// ID and stored here, whichever conversation it was addressed to.
        /// </summary>
        void Msg_OnSubmitRequest(object sender, OzEventArgs<OzMessageDeliveryTask, OzRefBool> e)
        {
            OzMessage msg = e.Item1.Message;
            if (msg.FromAddress != C.ID)
            {
                return;
            }

            AddIfNotAdded_FromP2PNetwork(msg);
        }

        /// <summary>
        /// Turns a locally sent message into an incoming one for C. The message is readdressed so
        /// it appears to come from the other participant and to go to C.ID, queued to C.In on the
        /// main thread, and then at once recorded as delivered and viewed.
        /// </summary>
        void Conversation_OnMessageSend(object sender, OzEventArgs<OzConversation, OzMessage, bool> e)
        {
            OzFriend me = OzFriend.CreateFromC(C);
            OzFriend otherParticipant = OtherParticipant(me);

            OzMessage msg = e.Item2;  

            // Both From fields take the other participant's ConnectionID, and both To fields take
            // C.ID.
            msg.FromConnection = otherParticipant.ConnectionID;
            msg.FromAddress = otherParticipant.ConnectionID;
            msg.ToAddress = C.ID;
            msg.ToConnection = C.ID;

            OzMessageDeliveryTask task = new OzMessageDeliveryTask(msg);
            // The hand-off to C is posted asynchronously, so the reports below are added without
            // waiting for C.In to run.
            C.RunOnMainThreadAsync("OzConversation/Conversation_OnMessageSend", () => C.In(task));


            // Both report calls look up msg.ID in Messages, so they only take effect once that
            // message is stored in this conversation.
            OzDeliveryReport report = new OzDeliveryReport(C.ID, OzDeliveryReport.DeliveryStatusType.Delivered, msg.ID, "Delivered directly");
            MessageReceivedByOtherParticipant(msg.ID, report);

            OzViewReport viewReport = new OzViewReport(C.ID, OzDateTime.Now);
            HandleViewReport(msg.ID, viewReport);
        }


        /// <summary>
        /// Hashing ConnectionID here gives the same value the string constructor assigns, so either
        /// path yields the same ID for a connection.
        /// </summary>
        protected override string GetID()
        {
            if (String.IsNullOrEmpty(this.ConnectionID))
            {
                return base.GetID();            
            }
            return CyneTraStrings.md5(ConnectionID);
        }


        /// <summary>
        /// Exposes ID under a separate member so the list view can show it with a shortened label.
        /// </summary>
        [OzA_List("ID", Type = typeof(OzGPC_LabelShortened_Expand))]
        public string ConvID
        {
            get { return this.ID; }
        }

        /// <summary>
        /// Prefers an explicit "Conversation" tag, which both the incoming and the outgoing paths
        /// set. Without that tag, the ID is the hash of the user name and domain that
        /// CyneTraStrings.GetUsernameAndDomain splits out of ToConnection, joined with "@".
        /// </summary>
        public static string CreateID(OzMessage msg)
        {
            string conversationID = msg.Tags.GetTag("Conversation");

            if (!String.IsNullOrEmpty(conversationID))
            {
                return conversationID;
            }

            string userName;
            string domain;
            CyneTraStrings.GetUsernameAndDomain(msg.ToConnection, out userName, out domain);
			return CyneTraStrings.md5(userName + "@" + domain);
        }

        public static string CreateID(params OzFriend[] friends)
        {
            return CreateID(friends.ToList());
        }

        /// <summary>
        /// Participant strings are deduplicated, sorted, joined with ";" and hashed, so the ID does
        /// not depend on the order of the friends. Example: non-localhost friends with
        /// ConnectionIDs "a" and "b" and Addresses "x" and "y" give "a@% (x);b@% (y)" in either
        /// order. Passing the same friend twice adds nothing.
        /// </summary>
        public static string CreateID(List<OzFriend> friends)
        {
            List<string> participants = getRealParticipantIDs(friends.ToList());
            participants.Sort();
            return CyneTraStrings.md5(String.Join(";", participants.ToArray()));
        }

        /// <summary>
        /// Sorts, joins and hashes the raw strings with no formatting and no deduplication.
        /// Duplicates therefore change the result, and this ID differs from CreateID for the same
        /// friends.
        /// </summary>
        public static string CreateSimpleID(params string[] friends)
        {
            List<string> participants = friends.ToList();
            participants.Sort();
            return CyneTraStrings.md5(String.Join(";", participants.ToArray()));
        }


        private static List<string> getRealParticipantIDs(List<OzFriend> friends)
        {
            List<string> IDs = new List<string>();

            foreach (OzFriend f in friends)
            {
                string id = getConverationIDOfFriend(f);
                if (!IDs.Contains(id))
                {
                    IDs.Add(id);
                }
            }

            return IDs;

        }

        /// <summary>
        /// A non-localhost friend gets "%" in the station slot, so the ID ignores their station;
        /// IsMessageSentByFriend also skips the station check for "%". A localhost friend keeps its
        /// StationID, so each local station yields a different participant string.
        /// </summary>
        private static string getConverationIDOfFriend(OzFriend friend)
        {
            if (friend.Domain != "localhost")
            {
                return friend.ConnectionID + "@% (" + friend.Address + ")";
            }

            return friend.ConnectionID + "@" + friend.StationID + " (" + friend.Address + ")";
        }

        /// <summary>
        /// Computed lazily from GetDisplayName and cached in _name.
        /// </summary>
        public override string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = GetDisplayName();
                }

                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public override string GetURL()
        {
            return EntityDescription.DetailsPageName + "&" + IDRequestString();
        }

        /// <summary>
        /// Uses the group's DisplayName when one is set. Otherwise it joins the names of all
        /// participants, including the local user.
        /// </summary>
        public string GetDisplayName()
        {
            if (IsGroup && !String.IsNullOrEmpty(this.DisplayName))
            {
                return DisplayName;
            }

            List<OzFriend> participants = Participants.ToList();
            return concatenateNames(participants);
        }

        /// <summary>
        /// Same as GetDisplayName, but drops every participant that Matches myself, giving the name
        /// as seen by that user.
        /// </summary>
        public string GetDisplayName(OzFriend myself)
        {
            if (IsGroup && !String.IsNullOrEmpty(this.DisplayName))
            {
                return DisplayName;
            }

            List<OzFriend> participants = this.ParticipantsWithout(myself);
            return concatenateNames(participants);
        }

        /// <summary>
        /// Each friend contributes its Name, or its ConnectionID when the name is empty. Example:
        /// names "N1" and "" with the second ConnectionID "c2" give "N1, c2". An empty list gives
        /// an empty string.
        /// </summary>
        private string concatenateNames(List<OzFriend> friends)
        {
            List<string> list = new List<string>(friends.Count);
            foreach (OzFriend p in friends)
            {
                if (!String.IsNullOrEmpty(p.Name))
                {
                    list.Add(p.Name);
                }
                else
                {
                    list.Add(p.ConnectionID);
                }
            }

            return String.Join(", ", list);
            
        }

        public event EventHandler<OzEventArgs<OzConversation, OzMessage>> OnMessageAdded;
        public void CallOnMessageAdded(OzConversation conv, OzMessage msg)
        {
            OzEventArgsExtension.Raise(OnMessageAdded, this, new OzEventArgs<OzConversation, OzMessage>(conv, msg));
        }

       
        public event EventHandler<OzEventArgs<OzConversation, OzMessage, OzFriend>> OnMessageViewed;
        public void CallOnMessageViewed(OzConversation conv, OzMessage msg, OzFriend viewedby)
        {
            OzEventArgsExtension.Raise(OnMessageViewed, this, new OzEventArgs<OzConversation, OzMessage, OzFriend>(conv, msg, viewedby));
        }


        
        public event EventHandler<OzEventArgs<OzConversation, OzMessage, bool>> OnMessageSend;
        /// <summary>
        /// The bool reaches handlers as Item3. CallOnMessageAddedFromGUI_SendToP2PNetwork passes
        /// its toRecipientsOnly value here.
        /// </summary>
        public void CallOnSendMessage(OzConversation conv, OzMessage msg, bool shortLived=false)
        {
            OzEventArgsExtension.Raise(OnMessageSend, this, new OzEventArgs<OzConversation, OzMessage, bool>(conv, msg, shortLived));
        }


        /// <summary>
        /// Cached on the first read of ConversationUploadsDir.
        /// </summary>
        private static string _uploadsDir;
        public static string ConversationUploadsDir
        {
            get
            {
                if (String.IsNullOrEmpty(_uploadsDir))
                {
                    // Yields DataDir/P2P/P2P_ConversationUploads. GetStaticContent looks for files
                    // one level further down, in a folder named by the conversation id.
                    _uploadsDir = Path.Combine(ZenbeNex.DataDir, P2P, P2P_CONVERVERSATION_UPLOADS);
                }

                return _uploadsDir;
            }
        }

        /// <summary>
        /// Query keys that GetStaticContent requires, in this order: the conversation id first,
        /// then the file.
        /// </summary>
        public const string KEY_CONVID = "conversation_id";
        public const string KEY_FILE = "file";

        private const string P2P = "P2P";
        public const string P2P_CONVERVERSATION_UPLOADS = "P2P_ConversationUploads";

        /// <summary>
        /// Serves an uploaded file for a url of exactly the form
        /// "conversation_id=&lt;id&gt;&amp;file=&lt;name&gt;". Example:
        /// "conversation_id=c1&amp;file=p.png" resolves to the uploads folder, then c1, then p.png.
        /// Any other shape, a missing file, or any exception returns null. The id comes from the
        /// url, not from this conversation's ID, and the values are used as they stand.
        /// </summary>
        public OzEmbeddedResource GetStaticContent(IOzHttpListenerContext context, String url)
        {
            try
            {
                String conversation_id = String.Empty;
                String file = String.Empty;

                if (String.IsNullOrEmpty(url))
                {
                    return null;
                }

                String[] pairs = url.Split('&');

                // A value that itself contains '&' or '=' changes the split counts, so the url is
                // rejected.
                if (pairs.Length != 2)
                {
                    return null;
                }

                String[] firstPair = pairs[0].Split('=');
                if (firstPair.Length != 2)
                {
                    return null;
                }

                if (firstPair[0] == KEY_CONVID)
                {
                    conversation_id = firstPair[1];
                }
                else
                {
                    return null;
                }

                String[] secondPair = pairs[1].Split('=');
                if (secondPair.Length != 2)
                {
                    return null;
                }

                if (secondPair[0] == KEY_FILE)
                {
                    file = secondPair[1];
                }
                else
                {
                    return null;
                }

                // The combined path is resolved before the check, so a file value such as "../x"
                // that leaves the uploads folder returns null. The separator appended to the root
                // stops a sibling folder whose name merely begins with the same text from passing.
                // The comparison ignores case.
                String actualFile = Path.Combine(ConversationUploadsDir, conversation_id, file);
                String uploadsRoot = Path.GetFullPath(ConversationUploadsDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(actualFile).StartsWith(uploadsRoot, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                if (!File.Exists(actualFile))
                {
                    return null;
                }

                OzEmbeddedResource res;
                OzEmbeddedResourceManager.GetResourceFromDirectory_FullFilePath(actualFile, out res);
                return res;
            }
            catch
            {
                return null;
            }

        }





        /* Encryption Keys */
        private enum EncryptionMethodType { AES, RSA };
        /// <summary>
        /// Selects which key slot SetEncryiptionKey, GetEncryptionKey, KeySet, CreateAndSetNewKey,
        /// Encrypt and Decrypt use; it starts as AES.
        /// </summary>
        private EncryptionMethodType EncryptionMethod = EncryptionMethodType.AES;


        public bool KeySentToRelay = false;
        [DataMember]
        [OzA_Form("AESPublicKey", Type = typeof(OzGPC_TextArea_10Lines), Label = "Public key", LabelPosition = OzA.LabelPosition.Before, Order = 40, GroupBox = "AES", TabPage = "Advanced", Popup = "Clear this field to reset the key")]


        public string AESKey { get; set; }

        /// <summary>
        /// Serialized even though it is private. RSAPublicKey exposes only its public half, or ""
        /// when no keys exist.
        /// </summary>
        [DataMember]
        private OzRSAKeys RSAKeys
        { get; set; }

        [OzA_Form("RSAPublicKey", Type = typeof(OzGPC_TextArea_10Lines), Label = "Public key", LabelPosition = OzA.LabelPosition.Before, Order = 40, GroupBox = "RSA", TabPage = "Advanced", Popup = "Clear this field to reset the key")]
        public string RSAPublicKey
        {
            get
            {
                if (RSAKeys == null)
                {
                    return "";
                }

                return RSAKeys.PublicKey;
            }
        }

        [OzA_Form("VerifiedByRelay", Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.Before, Order = 50, After = "Verified by relay", GroupBox = "RSA", TabPage = "Advanced")]
        public bool KeyVerifiedByRelay { get; set; }

        [DataMember]
        public bool ForwardToNetwork;


        /// <summary>
        /// Created lazily by the KeyPerParticipant getter. keyListMatches reads this field
        /// directly, so it returns false until the getter or the setter has been used.
        /// </summary>
        private Dictionary<string, string> _KeyPerParticipant;
        [DataMember]
        public Dictionary<string, string> KeyPerParticipant
        {
            get
            { 
                if (_KeyPerParticipant == null)
                {
                    _KeyPerParticipant = new Dictionary<string, string>();
                }

                return _KeyPerParticipant; 
            }

            set
            {
                _KeyPerParticipant = value;
            }

        }

        /// <summary>
        /// Returns false when the local map was never created and true when the argument is null.
        /// Otherwise the counts must be equal and every argument entry must exist locally with the
        /// same value. Example: local {p1:k1} against {p1:k1} gives true; against {p1:k2} it gives
        /// false.
        /// </summary>
        public bool keyListMatches(Dictionary<string, string> keysPerParticipant)
        {
            if (_KeyPerParticipant == null) 
            {
                return false;
            }

            if (keysPerParticipant == null)
            {
                return true;
            }


            if (keysPerParticipant.Count != this.KeyPerParticipant.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, string> entry in keysPerParticipant)
            {
                string localValue;
                if (!_KeyPerParticipant.TryGetValue(entry.Key, out localValue) || localValue != entry.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each entry becomes "key;value". The order follows dictionary enumeration.
        /// </summary>
        public string[] KeyPerParticipantArray()
        { 
            List<string> list = new List<string>(KeyPerParticipant.Count);
            foreach (KeyValuePair<string, string> entry in KeyPerParticipant)
            {
                list.Add(entry.Key + ";" + entry.Value);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Each string is split at its last ';', so keys may contain ';' but values may not.
        /// Example: "a;b;k" gives key "a;b" and value "k". A string with no ';' makes Substring
        /// throw ArgumentOutOfRangeException, and a repeated key makes Add throw ArgumentException.
        /// A null array returns null.
        /// </summary>
        public Dictionary<string, string> KeyPerParticipantArrayParse(string[] ParticipantKeys)
        {
            if (ParticipantKeys == null)
            {
                return null;
            }

            Dictionary<string, string> map = new Dictionary<string, string>(ParticipantKeys.Length);

            foreach (string s in ParticipantKeys)
            {
                int lastSeparatorIndex = s.LastIndexOf(";");
                string key = s.Substring(0, lastSeparatorIndex);
                string value = s.Substring(lastSeparatorIndex + 1);
                map.Add(key, value);
            }

            return map;
        }

        /// <summary>
        /// Under RSA the string is turned into an OzRSAKeys; under AES it is stored unchanged as
        /// AESKey.
        /// </summary>
        public void SetEncryiptionKey(string key)
        {
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                RSAKeys = new OzRSAKeys(key);
            }
            else
            {
                AESKey = key;
            }
        }

        /// <summary>
        /// Returns the RSA private key or the AES key. It returns null when no key is set, and an
        /// empty AESKey also counts as unset.
        /// </summary>
        public string GetEncryptionKey()
        {
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                if (RSAKeys == null)
                {
                    return null;
                }

                return RSAKeys.PrivateKey;
            }
            else 
            {
                if (String.IsNullOrEmpty(AESKey))
                {
                    return null;
                }
                else
                {
                    return AESKey;
                }

            }
        }

        /// <summary>
        /// Uses the same emptiness tests as GetEncryptionKey, so this is true exactly when that
        /// method would return a non-null value.
        /// </summary>
        public bool KeySet()
        {
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                if (RSAKeys == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(this.AESKey))
                {
                    return false;
                }

                return true;

            }
        }
        /// <summary>
        /// Replaces any existing key. RSA takes a key pair from OzRSAKeyMaker.Instance; AES creates
        /// one with OzAES.CreateKey(16). The return value is what GetEncryptionKey now returns.
        /// </summary>
        public string CreateAndSetNewKey()
        { 
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                RSAKeys = OzRSAKeyMaker.Instance.PopKeys("OzConversation/CreateNewKey");
                return RSAKeys.PrivateKey;
            }
            else
            {
                AESKey = OzAES.CreateKey(16);
                return AESKey;
            }

        }


        /// <summary>
        /// Encrypts with the RSA public key or with the AES key. A key must already be set: under
        /// RSA a null RSAKeys throws NullReferenceException here.
        /// </summary>
        public string Encrypt(string toEncrypt) 
        { 
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                return OzFeatureEncryption.Encrypt(toEncrypt, RSAKeys.PublicKey);
            }
            else
            {
                return OzFeatureEncryption.EncryptAES(toEncrypt, AESKey);
            }

        }


        /// <summary>
        /// The counterpart of Encrypt, using the RSA private key or the same AES key.
        /// </summary>
        public string Decrypt(string toDecrypt) 
        { 
            if (EncryptionMethod == EncryptionMethodType.RSA)
            {
                return OzFeatureEncryption.Decrypt(toDecrypt, RSAKeys.PrivateKey);
            }
            else
            {
                return OzFeatureEncryption.DecryptAES(toDecrypt, AESKey);
            }
        }


        /// <summary>
        /// True only when the IDs are equal and both participant lists, each sorted by ID, are
        /// equal element by element under OzFriend's default equality.
        /// </summary>
        public bool Matches(OzConversation other)
        {
            if (this.ID != other.ID)
            {
                return false;
            }

            if (this.Participants.Count != other.Participants.Count)
            {
                return false;
            }

            var ownParticipants = Participants.ToArray().OrderBy(p => p.ID);
            var otherParticipants = other.Participants.ToArray().OrderBy(p => p.ID);

            if (!ownParticipants.SequenceEqual(otherParticipants))
            {
                return false;
            }

            return true;
        }

        /* Retrieval of messages */
        public List<OzMessage> GetSortedMessageList(int startPosition)
        {
            // Keeps the messages whose Position tag is at least startPosition, in ascending
            // position order. Messages with no tag or a non-integer tag count as -1. Example:
            // positions 3, 1 and -1 with startPosition 1 give the messages at 1 and 3.
            List<OzMessage> list = new List<OzMessage>();

            foreach (OzMessage msg in Messages.Select().Query().OrderBy(x => GetMessagePosition(x)))
            {
                if (GetMessagePosition(msg) >= startPosition)
                {
                    list.Add(msg);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns -1 for a missing or unparsable Position tag, which sorts such messages ahead of
        /// every real position.
        /// </summary>
        public static int GetMessagePosition(OzMessage msg)
        {
            string pos = msg.Tags.GetTag("Position");
            if (String.IsNullOrEmpty(pos))
            {
                return -1;
            }
            int p;
            if (!int.TryParse(pos, out p))
            {
                return -1;
            }

            return p;
        }

        /// <summary>
        /// Runs for every message stored in Messages. It stamps the last action time and raises a
        /// property change named "Last action", which matches the list column. It then raises
        /// OnMessageAdded, and forwards to the local manager only while ForwardToNetwork is set.
        /// </summary>
        private void Messages_OnItemAdded(object sender, OzEventArgs<OzMessage> e)
        {
            DateTimeLastAction = OzDateTime.Now; 
            CallOnPropertyChanged("Last action");

            CallOnMessageAdded(this, e.Item);
            if (!ForwardToNetwork)
            {
                return;
            }

            OzConversationManagerLocal.Instance.CallOnMessageAdded(this, e.Item);
        }
        /// <summary>
        /// The message is tagged with this conversation's ID before routing. A system message that
        /// does not decode is dropped, and a system command that processSystemCommand consumes
        /// stops here. Next, a modifier replaces the message it targets; anything left is stored.
        /// </summary>
        public void AddIfNotAdded_FromP2PNetwork(OzMessage message)
        {
            message.AddTag("Conversation", this.ID);

            if (message.IsSystemMessage())
            {
                OzMessageSystem sysmsg = OzMessageSystem.Decode(message.Text);
                if (sysmsg == null)
                {
                     return;
                }

                if (processSystemCommand(message, sysmsg))
                {
                    return;
                }
            }


            if (processModifierMessage(message))
            {
                return;
            }

            addOrUpdateMessage(message);
        }

        /// <summary>
        /// An ID that is already stored leaves the stored message untouched. A "Clear" tag empties
        /// the store first, so that message becomes the only one kept.
        /// </summary>
        private void addOrUpdateMessage(OzMessage message)
        {
            if (Messages.ContainsKey(message.ID))
            {
                return; 
            }

            if (message.Tags.ContainsTag("Clear"))
            {
                Messages.Clear();
            }

            Messages.Add(message);
        }

        /// <summary>
        /// True means the message is consumed; false lets it continue to the modifier and store
        /// path. MSGID names the target message, and this message's ID is recorded as its modifier.
        /// UNHIGHLIGHT leaves the switch and reaches the final return, so it is consumed too.
        /// FILE_MESSAGE is stored, and unknown commands are stored only when their GUIMessage
        /// parameter reads as true.
        /// </summary>
        private bool processSystemCommand(OzMessage message, OzMessageSystem sysmsg)
        {
            string messageToHighlight;
            sysmsg.Params.TryGetValue("MSGID", out messageToHighlight);


            string guiMessageStr;
            sysmsg.Params.TryGetValue("GUIMessage", out guiMessageStr);

            switch (sysmsg.Command)
            {
                case "HIGHLIGHT":
                    Highlight(messageToHighlight, message.ID);
                    return true;

                case "UNHIGHLIGHT":
                    Unhighlight(messageToHighlight, message.ID);
                    break;

                case "DELETE":
                    Delete(messageToHighlight, message.ID);
                    return true;

                case "MODIFY":
                    string modifiedContent;

                    // A MODIFY may carry CONTENT, HTMLCONTENT or both, and they are applied in
                    // that order. Only the CONTENT path records MessageIDModifier on the target.
                    if (sysmsg.Params.TryGetValue("CONTENT", out modifiedContent))
                    {
                        Modify(messageToHighlight, message.ID, modifiedContent);
                    }

                    if (sysmsg.Params.TryGetValue("HTMLCONTENT", out modifiedContent))
                    {
                        ModifyHtml(messageToHighlight, modifiedContent);
                    }

                    return true;

                case "TYPING":
                    // First needs at least one participant matching the sender's FromConnection.
                    OzFriend otherFriend = Participants.Select().Where(x => x.Matches(message.FromConnection)).First();
                    CallOnTypingByOtherParticipant(otherFriend); 
                    return true;

                case "CONVERSATION_OPEN":
                    return true;

                case "FILE_MESSAGE":
                    return false;

                default:
                    if (CyneTraStrings.StringToBoolTrueFalse(guiMessageStr))
                    {
                        return false;
                    }

                    return true;
            }

            return true; 

        }


        public event EventHandler<OzEventArgs<OzFriend>> OnTypingByOtherParticipant;
        private void CallOnTypingByOtherParticipant(OzFriend friend)
        {
            if (friend == null)
            {
                return;
            }

            OzEventArgsExtension.Raise(OnTypingByOtherParticipant, this, new OzEventArgs<OzFriend>(friend));
        }

        /// <summary>
        /// Tags the message with this conversation, then raises OnMessageSend, which, while
        /// attached, passes the message to C as described above. After that it asks the local
        /// manager to send it to the network when ForwardToNetwork is set. This method does not add
        /// the message to Messages itself.
        /// </summary>
        public void CallOnMessageAddedFromGUI_SendToP2PNetwork(OzMessage msg, bool toRecipientsOnly = false)
        {
            msg.Tags.AddTag("Conversation", this.ID);
            CallOnSendMessage(this, msg, toRecipientsOnly);
            if (!ForwardToNetwork)
            {
                return;
            }

            OzConversationManagerLocal.Instance.SendMessageToP2PNetwork(this, msg, toRecipientsOnly);
        }

        /* Modifications */
        private bool processModifierMessage(OzMessage message)
        {
            // A message carrying MessageIDOriginal replaces the stored message it names. It
            // returns true in every case, so a modifier is never stored as a separate message: it
            // is dropped when the original is missing or when that modifier was already applied.
            // Example: M2 targeting M1 is stored under ID M1 with MessageIDModifier M2, and a
            // replay of M2 then finds that tag and stops.
            if (!message.Tags.ContainsTag("MessageIDOriginal"))
            {
                return false;
            }
            string modifierMessageID = message.ID;
            string originMessageID = message.Tags.GetTag("MessageIDOriginal");

            OzMessage msgToModify = Messages.FindItem(originMessageID);
            if (msgToModify == null)
            {
                return true;
            }

            if (msgToModify.Tags.ContainsTag("MessageIDModifier") &&
                msgToModify.Tags.GetTag("MessageIDModifier") == modifierMessageID)
            {
                return true;
            }

            message.Tags.RemoveTag("MessageIDOriginal");
            message.Tags.AddTag("MessageIDModifier", modifierMessageID);

            // Taking the original's ID makes UpdateItem overwrite the original's slot instead of
            // creating a new entry.
            message.ID = originMessageID;
            Messages.UpdateItem(message);
            Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.IsReplaced);

            return true;
        }

        /// <summary>
        /// For a delete made locally: it marks the original deleted, forks a copy with a new ID
        /// that points back to the original, and tags the original with the copy's ID. When the
        /// copy later returns through processModifierMessage, it is seen as already applied. It
        /// returns the copy for sending, or null when messageId is not stored.
        /// </summary>
        public OzMessage Delete(string messageId)
        {
            OzMessage orig = Messages.FindItem(messageId);
            if (orig == null)
            {
                return null;
            }

            // The fork is taken after Delete, so the returned copy carries the deleted state.
            orig.Delete();

            OzMessage modifier;
            modifier = (OzMessage)orig.M.Fork();
            modifier.CreateNewID();
            modifier.AddTag("MessageIDOriginal", orig.ID);
            orig.AddTag("MessageIDModifier", modifier.ID);
            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsDeleted);

            return modifier;
        }

        /// <summary>
        /// The counterpart for a delete that arrived as a system command. It records the sender's
        /// modifier ID, creates no copy, and returns the original, or null when it is not stored.
        /// </summary>
        public OzMessage Delete(string messageIdToModify, string messageIdModifier)
        {
            OzMessage orig = Messages.FindItem(messageIdToModify);
            if (orig == null)
            {
                return null;
            }

            orig.Delete();
            orig.AddTag("MessageIDModifier", messageIdModifier);
            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsDeleted);
            return orig;

        }


        /// <summary>
        /// Follows the same fork-and-tag pattern as Delete(messageId), with the original
        /// highlighted before it is forked.
        /// </summary>
        public OzMessage Highlight(string messageId)
        {
            OzMessage orig = Messages.FindItem(messageId);
            if (orig == null)
            {
                return null;
            }

            orig.Highlight();

            OzMessage modifier;
            modifier = (OzMessage)orig.M.Fork();
            modifier.CreateNewID();
            modifier.AddTag("MessageIDOriginal", orig.ID);
            orig.AddTag("MessageIDModifier", modifier.ID);



            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsHighlighted);
            return modifier;
        }

        /// <summary>
        /// Follows the fork-and-tag pattern with the original unhighlighted. It raises the
        /// IsHighlighted reason, the same one Highlight uses.
        /// </summary>
        public OzMessage Unhighlight(string messageId)
        {
            OzMessage orig = Messages.FindItem(messageId);
            if (orig == null)
            {
                return null;
            }

            orig.Unhighlight();

            OzMessage modifier;
            modifier = (OzMessage)orig.M.Fork();
            modifier.CreateNewID();
            modifier.AddTag("MessageIDOriginal", orig.ID);
            orig.AddTag("MessageIDModifier", modifier.ID);

            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsHighlighted);
            return modifier;
        }

        /// <summary>
        /// Applies a highlight received as a system command and records the sender's modifier ID
        /// without creating a copy.
        /// </summary>
        public OzMessage Highlight(string messageIdToModify, string messageIdModifier)
        {
            OzMessage orig = Messages.FindItem(messageIdToModify);
            if (orig == null)
            {
                return null;
            }

            orig.Highlight();
            orig.AddTag("MessageIDModifier", messageIdModifier);

            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsHighlighted);
            return orig;
        }

        public OzMessage Unhighlight(string messageIdToModify, string messageIdModifier)
        {
            OzMessage orig = Messages.FindItem(messageIdToModify);
            if (orig == null)
            {
                return null;
            }

            orig.Unhighlight();
            orig.AddTag("MessageIDModifier", messageIdModifier);

            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsHighlighted);
            return orig;
        }

        /// <summary>
        /// Changes the text, then forks the modifier, so the returned copy carries the new text.
        /// </summary>
        public OzMessage Modify(string messageId, string text)
        {
            OzMessage orig = Messages.FindItem(messageId);
            if (orig == null)
            {
                return null;
            }

            orig.Modify(text);


            OzMessage modifier;
            modifier = (OzMessage)orig.M.Fork();
            modifier.CreateNewID();
            modifier.AddTag("MessageIDOriginal", orig.ID);
            orig.AddTag("MessageIDModifier", modifier.ID);

            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsTextModified);
            return modifier;
        }

        /// <summary>
        /// Applies a text change received as a system command and records the sender's modifier ID
        /// on the original.
        /// </summary>
        public OzMessage Modify(string messageIdToModify, string messageIdModifier, string text)
        {
            OzMessage orig = Messages.FindItem(messageIdToModify);
            if (orig == null)
            {
                return null;
            }

            orig.Modify(text);
            orig.AddTag("MessageIDModifier", messageIdModifier);

            Messages.UpdateItem(orig);
            Messages.CallOnItemUpdatedWithReason(orig, OzMessageUpdateReason.IsTextModified);
            return orig;
        }

        /// <summary>
        /// Stores the HTML in the HtmlBody tag and flags the message as modified. No modifier ID is
        /// recorded, and an unknown ID returns null.
        /// </summary>
        public OzMessage ModifyHtml(string messageID, string html)
        {
            if (!Messages.ContainsKey(messageID))
            {
                return null;
            }

            OzMessage msg = Messages[messageID];
            msg.Tags.AddTag("HtmlBody", html);
            msg.IsModified = true;

            Messages.UpdateItem(msg);
            Messages.CallOnItemUpdatedWithReason(msg, OzMessageUpdateReason.IsTextModified);
            return msg;
        }

        /* Delivery reports */
        public void MessageReceivedByOtherParticipant(string msgID, OzDeliveryReport report)
        {
            // Appends the delivery report and raises IsDeliveredToParticipant. If the lookup
            // returns null, nothing changes.
            OzMessage msg = Messages[msgID];
            if (msg == null)
            {
                return;
            }

            msg.AddToDeliveryReportList(report);
            Messages.UpdateItem(msg);
            Messages.CallOnItemUpdatedWithReason(msg, OzMessageUpdateReason.IsDeliveredToParticipant);

        }

        /// <summary>
        /// An unknown ID is logged as a warning that lists the participant IDs, and the report is
        /// dropped. Every other report is stored. A Submitted status raises IsSubmitted; any other
        /// status raises IsFailed, except on a message already marked IsSubmitted, so a later
        /// failure does not show over a success.
        /// </summary>
        public void MessageSubmitted(string msgId, OzSubmitReport submitReport)
        {
            if (!Messages.ContainsKey(msgId))
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warning, "MessageSubmitted report received, but no matching message could be identified in converation " + String.Join(";", participantIDs) + ". Submit report dropped.");
                return;
            }

            OzMessage msg = Messages[msgId];
            if (msg == null)
            {
                return;
            }


            msg.AddSubmitReport(submitReport);
            Messages.UpdateItem(msg);

            if (submitReport.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted)
            {
                Messages.CallOnItemUpdatedWithReason(msg, OzMessageUpdateReason.IsSubmitted);
            }
            else
            {
                if (msg.IsSubmitted)
                {
                    return;
                }

                Messages.CallOnItemUpdatedWithReason(msg, OzMessageUpdateReason.IsFailed);
            }
        }


        /* View reports*/
        public void CreateViewReport_ViewedOnGUI(OzFriend friend)
        {
            OzFriend friendAtLocalStation = friend;


            // Collects the messages the friend has not viewed at the local station; messages the
            // friend sent count as viewed. When there are none, nothing happens, not even the chat
            // account notice.
            List<OzMessage> msgs = Messages.Select().Where(x => !isMessageViewedByFriend(x, friendAtLocalStation, OzFeatureMyComputer.StationID)).Query();
            if (msgs.Count == 0)
            {
                return; //Already all viewed.
            }

            // The chat account is notified once for the whole conversation, before the per-message
            // reports. When no account matches, the notice is skipped and the reports are still
            // made.
            OzChatAccount ca = OzChatAccountManager.Instance.FindChatAccount(friend.ConnectionID);
            if (ca != null)
            {
                ca.NotifySenderAboutViewedConversation(this);
            }

            foreach (OzMessage msg in msgs)
            {
                // Messages sent from the friend's own connection get no view report from that
                // friend.
                if (msg.FromConnection == friend.ConnectionID)
                {
                    continue;
                }

                createViewReportForMessage(ca, msg, friend.ConnectionID, OzFeatureMyComputer.StationID, friend);
            }
        }


        /// <summary>
        /// Builds a view report stamped with the current time for the given viewer and station,
        /// then passes it to HandleViewReport.
        /// </summary>
        private void createViewReportForMessage(OzChatAccount account, OzMessage message, string friendConnection, string friendStation, OzFriend viewedByFriend)
        {
            OzViewReport vr = new OzViewReport();

            vr.ViewedByConnection = friendConnection;
            vr.ViewedByStation = friendStation;
            vr.ViewedByAddress = viewedByFriend.Address;
            vr.DateTimeOfView = OzDateTime.Now;
            HandleViewReport(message, vr);
        }

        /// <summary>
        /// Runs only for messages already stored. The viewer is the message's recipient without its
        /// station, the station is the local one, and the view time is ReceivedDate. The message
        /// object passed in, not the stored instance, receives the report and is written back
        /// through UpdateItem.
        /// </summary>
        public void CreateViewReport_DeliveryReportIntercepted(OzMessage message)
        {
            string msgID;
            msgID = message.ID;


            if (!Messages.ContainsKey(msgID))
            {
                return;
            }




            OzViewReport vr = new OzViewReport();
            vr.ViewedByConnection = CyneTraStrings.GetUsernameAndDomainWithoutStation(message.ToConnection);
            vr.ViewedByStation = OzFeatureMyComputer.StationID;
            vr.ViewedByAddress = message.ToAddress;
            vr.DateTimeOfView = message.ReceivedDate;

            HandleViewReport(message, vr);
        }


        /// <summary>
        /// Ignores IDs that are not stored, then continues with the stored instance.
        /// </summary>
        public void HandleViewReport(string msgID, OzViewReport viewReport)
        {
            if (!Messages.ContainsKey(msgID))
            {
                return;
            }

            OzMessage msg = Messages[msgID];
            HandleViewReport(msg, viewReport);
        }


        /// <summary>
        /// Appends the report without deduplication, stores the message, and raises IsViewed. It
        /// then raises OnMessageViewed with a friend built from the report's connection, address
        /// and station, and forwards to the local manager only when ForwardToNetwork is set.
        /// </summary>
        public void HandleViewReport(OzMessage message, OzViewReport viewReport)
        {
            message.AddViewedReport(viewReport);

            Messages.UpdateItem(message);
            Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.IsViewed);
            OzFriend viewedByFriend = new OzFriend(viewReport.ViewedByConnection, viewReport.ViewedByAddress, viewReport.ViewedByStation);
            CallOnMessageViewed(this, message, viewedByFriend);

            if (!this.ForwardToNetwork)
            {
                return;
            }

            OzConversationManagerLocal.Instance.CallOnMessageViewed(this, message, viewedByFriend);
        }

        /// <summary>
        /// Scans from the newest message and returns true at the first one not viewed by the
        /// participant at the local station.
        /// </summary>
        public bool HasUnviewedMessagesForParticipantAtLocalstation(OzFriend participant)
        {
            var friend = participant;
            List<OzMessage> list = Messages.Select().Query();
            list.Reverse();

            foreach (OzMessage m in list)
            {
                if (isMessageViewedByFriend(m, friend, OzFeatureMyComputer.StationID) == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Address and connection must both match. The station is compared only when the friend's
        /// StationID is neither "" nor "%".
        /// </summary>
        public static bool IsMessageSentByFriend(OzMessage message, OzFriend friend)
        {
            if (message.FromAddress != friend.Address)
            {
                return false;
            }

            if (message.FromConnection != friend.ConnectionID)
            {
                return false;
            }

            if (friend.StationID != "" && friend.StationID != "%")
            {
                if (message.FromStation != friend.StationID)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// A friend's own messages always count as viewed. Otherwise a matching view report
        /// decides, and atStation is passed through unchanged; the non-local variants pass null.
        /// </summary>
        private bool isMessageViewedByFriend(OzMessage message, OzFriend friend, string atStation = null)
        {
            if (IsMessageSentByFriend(message, friend))
            {
                return true;
            }

            if (message.ContainsViewReport(friend.ConnectionID, atStation, friend.Address))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Counts back from the newest message and stops at the first viewed one, so older unviewed
        /// messages behind it are not counted. Example: newest to oldest unviewed, unviewed,
        /// viewed, unviewed gives 2.
        /// </summary>
        public int GetUnviewedMessageCountForParticipantAtLocalstation(OzFriend participant)
        {
            var friend = participant;
            List<OzMessage> list = Messages.Select().Query();
            list.Reverse();

            int unviewedCount = 0;
            foreach (OzMessage m in list)
            {
                if (isMessageViewedByFriend(m, friend, OzFeatureMyComputer.StationID))
                {
                    return unviewedCount;
                }

                unviewedCount++;
            }

            return unviewedCount;
        }

        /// <summary>
        /// Same count as the local-station variant, but it passes a null station to the view report
        /// lookup.
        /// </summary>
        public int GetUnviewedMessageCountForParticipant(OzFriend participant)
        {
            var friend = participant;
            List<OzMessage> list = Messages.Select().Query();
            list.Reverse();

            int unviewedCount = 0;
            foreach (OzMessage m in list)
            {
                if (isMessageViewedByFriend(m, friend, null))
                {
                    return unviewedCount;
                }

                unviewedCount++;
            }

            return unviewedCount;
        }

        /// <summary>
        /// Returns up to limit unviewed messages, newest first, and stops at the first viewed one.
        /// A limit of 0 returns an empty list; a negative limit never equals i, so it sets no cap.
        /// </summary>
        public List<OzMessage> GetUnviewedMessagesForParticipant(OzFriend participant, int limit)
        {
            List<OzMessage> response = new List<OzMessage>();


            List<OzMessage> list = Messages.Select().Query();
            list.Reverse();

            for (int i = 0; i < list.Count; i++)
            {
                OzMessage m = list[i];
                if (i == limit || isMessageViewedByFriend(m, participant, null))
                {
                    break;
                }

                response.Add(m);
            }

            return response;
        }


        /* Participants */
        [DataMember]
        private List<string> participantIDs
        {
            // The serialized form of the participants as item IDs. Deserialization sets them back
            // through Participants, which resolves them against
            // OzConversationParticipantManager.Instance.
            get { return this.Participants.ItemIDs; }
            set { this.Participants.SetItemIDs(value); }
        }

        [OzA_List("Participants", Type = typeof(OzGPC_Label_ItemIDList))]
        [OzA_Details_ControlTable("Participants", Section = "Participants", Type = typeof(OzGPC_Label_ItemIDList))]
        public OzItemManagerSelection<OzFriend> Participants
        {
            // Created lazily as a selection over the shared participant manager. The setter
            // rebinds any assigned selection to that same manager.
            get
            {
                if (_participants == null)
                {
                    _participants = new OzItemManagerSelection<OzFriend>(OzConversationParticipantManager.Instance);
                }
                return _participants;
            }

            set
            {
                _participants = value;
                _participants.SelectionSource = OzConversationParticipantManager.Instance;

            }
        }

        private OzItemManagerSelection<OzFriend> _participants;

        /// <summary>
        /// Converts c with OzFriend.CreateFromC and then tests it with Matches, like the OzFriend
        /// overload.
        /// </summary>
        public bool ParticipantExists(OzC c)
        {
            OzFriend f = OzFriend.CreateFromC(c);
            return (Participants.Select().Where(x => x.Matches(f)).Query().Count > 0);
        }

        public bool ParticipantExists(OzFriend f)
        {
            return (Participants.Select().Where(x => x.Matches(f)).Query().Count > 0);
        }

        public List<OzFriend> ParticipantsWithout(OzFriend f)
        {
            return Participants.Select().Where(x => !x.Matches(f)).Query();
        }

        /// <summary>
        /// Returns the first participant that does not Match f, in selection order, and null when
        /// every participant matches. With several others, only the first is returned.
        /// </summary>
        public OzFriend OtherParticipant(OzFriend f)
        {
            List<OzFriend> other = this.ParticipantsWithout(f);
            if (other.Count > 0)
            {
                return other[0];
            }

            return null;
        }

        /// <summary>
        /// Adds the Messages tab and the Configure tab after whatever tabs the base class provides.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> list = base.GetTabs(r);

            list.Add(createTabPage_Messages());
            list.Add(OzGPC_EntityDetails.createTab_Configure(this)); 
            return list;
        }

        private OzProvidedTabPage createTabPage_Messages()
        {
            OzGPC content = Messages.Admin();

            OzProvidedTabPage p = new OzProvidedTabPage("Messages", content, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);

            return p;
        }

        /// <summary>
        /// Both timestamps start at the current time.
        /// </summary>
        public OzConversation()
        {
            DateTimeCreated = OzDateTime.Now;
            DateTimeLastAction = OzDateTime.Now;
        }

        public OzConversation(List<OzFriend> participants)
            : this()
        {
            // The ID must be set before initOnConstructionAndDeserialization, because the
            // persistent message store is named by it.
            this.ID = CreateID(participants);
            this.Participants.Add(participants);
            // The stored conversation reads its participants back from the participant manager.
            foreach (OzFriend p in participants)
                if (!OzConversationParticipantManager.Instance.ContainsKey(p.ID))
                    OzConversationParticipantManager.Instance.Add(p.Fork());

            initOnConstructionAndDeserialization();
        }


        public OzConversation(string connectionID)
            : this()
        {
            this.ConnectionID = connectionID;
            // Hashing the connection ID matches GetID for a conversation that has a ConnectionID.
            this.ID = CyneTraStrings.md5(connectionID);

            initOnConstructionAndDeserialization();
        }


        /// <summary>
        /// Messages is not serialized, so it and its handler are rebuilt after each
        /// deserialization.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            initOnConstructionAndDeserialization();
        }

        /// <summary>
        /// Sets ForwardToNetwork to true even after deserialization. It opens the persistent
        /// message store under P2P/P2P_ConversationMessages and this ID, hooks the add handler, and
        /// registers the store for cleanup. Each call creates a new store object.
        /// </summary>
        private void initOnConstructionAndDeserialization()
        {
            ForwardToNetwork = true;
            Messages = new OzConversationMessageManager(this.ID);
            Messages.MakePersistent(P2P, "P2P_ConversationMessages", this.ID, "Msg");
            Messages.OnItemAdded += Messages_OnItemAdded;

            RegisterForCleanup();
        }

        private void RegisterForCleanup()
        {
            // The store is registered with OzCleanupManager using an OzConf_Cleanup of seven days.
            OzConf_Cleanup c = new OzConf_Cleanup(TimeSpan.FromDays(7));
            OzCleanupManager.Instance.RegisterItemManager(Messages, c);
        }
        /// <summary>
        /// Unhooks the message handler, disposes the participant selection and unregisters static
        /// content. C's subscriptions are left to DetachFromC.
        /// </summary>
        protected override void SafeDispose()
        {
            if (Messages != null)
            {
                Messages.OnItemAdded -= Messages_OnItemAdded;
            }

            if (_participants != null)
            {
                _participants.Dispose();
                _participants = null;
            }

            OzHttpRequestFilterStaticContent.UnregisterAllContent(this);
        }
    }
}
