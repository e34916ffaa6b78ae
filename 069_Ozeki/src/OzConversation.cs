using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Entity;
using Ozeki.Libs.IndexDb;
using System.IO;

namespace Ozeki
{
    [OzA_NiceTypeName("Conversation")]
    [OzA_Description("A conversation takes place in an instant messaging session (IM) between two or more users.")]
    [OzA_TypeDescription( BaseType = true )]
    [OzA_ListHeader(  RowClickBehaviour =  OzEnum_RowClickBehaviour.Details ) ]
    [ DataContract( Name = "OzConversation", Namespace = "Ozeki") ]
    [OzA_Icon("OzConversation_TypeIcon.svg")]
    public class OzConversation : Ozeki.OzManagedItemWithName, IOzTabpageProvider, IOzConfigProvider, IOzStaticContentProvider
    {
        public const string KEY_CONVID = "conversation_id";

        public const string KEY_FILE = "file";

        private const string P2P = "P2P";
        public const string P2P_CONVERVERSATION_UPLOADS = "P2P_ConversationUploads";
        static private string _uploadsDir;

        private string _domain;

        [DataMember]
        public int LastPosition;

        private enum EncryptionMethodType { AES, RSA };
        private EncryptionMethodType EncryptionMethod;

        public bool KeySentToRelay;
        private Dictionary<string, string> _KeyPerParticipant;

        /// <summary>
        /// If true, messages submitted to this conversation are also forwarded to the other participants on the network.
        /// </summary>
        public bool ForwardToNetwork;

        private OzItemManagerSelection<OzFriend> _participants;
        public OzConversationMessageManager Messages;

        [DataMember]
        public int InputFieldHeight;

        // Holds the LOCAL domain of this conversation - i.e. the domain of the other users participating in this conversation.
        public String Domain
        {
            get
            {
                if( _domain == null ) _domain = GetDomainOfConversation();

                return _domain;
            }
        }

        private String GetDomainOfConversation()
        {
            // By design, all conversations have only one associated ("local") domain.
            //
            // This domain is the one which all other users that participate in this conversation come from.
            // As such, the ConvID is defined by both the this domain and the domains of the participants of
            // this conversation.
            //
            // As each conversation is unique when it comes to its participants, this means that a conversation is unique with 
            // regards to the participants and the local domain.
            // Finally, to get the local domain, we simply take all participants (all from the same domain), and then
            // take the domain of the first one.
            //
            // This should of course always return the same result.
            //
            // What is maybe not obvious: this function is meant to function on the client and the relay station.
            // When functioning on the relay station, since conversations are shared between two users
            // from the same relay station, the same rule applies. Hence, the domain received on the
            // relay station would be the domain of the clients.

            var friends       = Participants.Select().Query();
            var allUsernames  = friends.Select( x => x.ConnectionID ).OrderBy( x => x, StringComparer.InvariantCultureIgnoreCase ).ToList();

            if( allUsernames.Count == 0 ) return null;

            return CyneTraStrings.GetDomain( allUsernames[ 0 ] );
        }

        public String RelayStationID
        {
            get
            {
                return GetRelayStationID();
            }
        }

        private String GetRelayStationID()
        {
            var dns = OzChatDNSClient.Instance.LookupDNSRecord( Domain, true );
            if( dns == null )
            {
                OzLogger.Log( OzChatClient.Instance.LogSource, LogLevel.Warning, "Could not determine hosting relay for: " + Domain ); 
                return null;
            }

            return dns.RelayStationID;
        }

        public OzChatDNSRecord DNS
        {
            get
            {
                return GetDNS();
            }
        }

        private OzChatDNSRecord GetDNS()
        {
            var dns = OzChatDNSClient.Instance.LookupDNSRecord( Domain, true );
            if( dns == null )
            {
                OzLogger.Log( OzChatClient.Instance.LogSource, LogLevel.Warning, "Could not determine hosting relay for: " + Domain ); 
                return null;
            }

            return dns;
        }

        public List<OzMessage> GetSortedMessageList( int startPosition )
        {
            var ret = new List<OzMessage>();

            var sorted = Messages.Select().Query().OrderBy( x => GetMessagePosition( x ) ); 

            foreach( var msg in sorted )
            {
                if( GetMessagePosition( msg ) < startPosition ) continue;

                ret.Add( msg );
            }

            return ret;
        }

        public static int GetMessagePosition( OzMessage msg )
        {
            var positionString = msg.Tags.GetTag("Position");
            if( String.IsNullOrEmpty( positionString ) ) return -1;

            int result;
            if( !int.TryParse( positionString, out result ) ) return -1;

            return result;
        }

        #region Encryption

        [DataMember]
        [OzA_Form("AESPublicKey", Order = 40, Label = "Public key", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea_10Lines), GroupBox = "AES", TabPage = "Advanced", Popup = "Clear this field to reset the key")]
        public string AESKey { get; set; }

        [DataMember]
        private OzRSAKeys RSAKeys { get; set; }

        [OzA_Form("RSAPublicKey", Order = 40, Label = "Public key", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea_10Lines), GroupBox="RSA", TabPage = "Advanced", Popup = "Clear this field to reset the key" )]
        public string RSAPublicKey
        {
            get
            {
                if( RSAKeys == null ) return "";

                return RSAKeys.PublicKey;
            }
        }

        [OzA_Form("VerifiedByRelay", Order = 50, After = "Verified by relay", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), GroupBox = "RSA", TabPage = "Advanced")]
        public bool KeyVerifiedByRelay { get; set; }

        [DataMember]
        public Dictionary<string, string> KeyPerParticipant
        {
            get
            {
                return _KeyPerParticipant ?? (_KeyPerParticipant = new Dictionary<string, string>());
            }
            set
            {
                _KeyPerParticipant = value;
            }
        }

        public bool keyListMatches( Dictionary<string, string> keysPerParticipant )
        {
            if( _KeyPerParticipant == null )
            {
                return false;
            }

            if (keysPerParticipant == null)
            {
                return true;
            }

            if( keysPerParticipant.Count != KeyPerParticipant.Count )
            {
                return false;
            }

            foreach (var keyPair in keysPerParticipant)
            {
                if( _KeyPerParticipant[keyPair.Key] != keyPair.Value )
                {
                    return false;
                }
            }

            return true;
        }

        public string[] KeyPerParticipantArray()
        {
            List<string> keyPerParicipantList = new List<string>(KeyPerParticipant.Count);

            foreach (var keyPair in KeyPerParticipant)
            {
                keyPerParicipantList.Add(keyPair.Key + ";" + keyPair.Value);
            }

            return keyPerParicipantList.ToArray();
        }

        public Dictionary<string, string> KeyPerParticipantArrayParse( string[] ParticipantKeys)
        {
            if( ParticipantKeys == null )
            {
                return null;
            }

            Dictionary<string, string> keysPerParticipant = new Dictionary<string, string>(ParticipantKeys.Length);

            foreach (string particiantKey in ParticipantKeys)
            {
                int keyDelimiterPosition = particiantKey.LastIndexOf(";");
                string participantId = particiantKey.Substring(0, keyDelimiterPosition);
                string key = particiantKey.Substring(keyDelimiterPosition + 1);
                keysPerParticipant.Add(participantId, key);
            }
            return keysPerParticipant;
        }

        public void SetEncryiptionKey( string key )
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                RSAKeys = new OzRSAKeys( key );
                return;
            }
            
            AESKey   = key;
        }

        public string GetEncryptionKey()
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                if( RSAKeys == null ) return null;
                return RSAKeys.PrivateKey;
            }
            
            if( String.IsNullOrEmpty( AESKey ) ) return null;
            
            return AESKey;
        }
    
        public bool KeySet()
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                if( RSAKeys == null ) return false;
                return true;
            }

            if( String.IsNullOrEmpty( AESKey ) ) return false;

            return true;
        }

        public string CreateAndSetNewKey()
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                RSAKeys         = OzRSAKeyMaker.Instance.PopKeys( "OzConversation/CreateNewKey" );
                return RSAKeys.PrivateKey;
            }
            else
            {
                AESKey = OzAES.CreateKey();
                return AESKey;
            }
        }

        public string Encrypt( string toEncrypt )
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                return OzFeatureEncryption.Encrypt( toEncrypt, RSAKeys.PublicKey );
            }

            return OzFeatureEncryption.EncryptAES( toEncrypt, AESKey );
        }

        public string Decrypt( string toDecrypt )
        {
            if( EncryptionMethod == EncryptionMethodType.RSA )
            {
                return OzFeatureEncryption.Decrypt( toDecrypt, RSAKeys.PrivateKey );
            }

            return OzFeatureEncryption.DecryptAES( toDecrypt, AESKey );
        }
       

        #endregion 

        public void MessageSubmitted( string msgId, OzSubmitReport submitReport )
        {
            if( !Messages.ContainsKey( msgId ) )
            {
                OzLogger.Log( OzFeatureP2P.Instance.LogSource, LogLevel.Warning,  
                              "MessageSubmitted report received, but no matching message could be identified in converation " +
                              string.Join( ";" ,participantIDs ) +  ". Submit report dropped.");
                return;
            }
           
            var msg = Messages[msgId];
            if( msg == null ) return;

            msg.AddSubmitReport( submitReport );
            Messages.UpdateItem( msg );

            if( submitReport.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected )
            {
                Messages.CallOnItemUpdatedWithReason( msg, OzMessageUpdateReason.SubmitRejected );
                return;
            }

            if( msg.IsSubmitted ) return;

            Messages.CallOnItemUpdatedWithReason( msg, OzMessageUpdateReason.SubmitSuccesful );
        }

        public bool HasUnviewedMessagesForParticipantAtLocalstation( OzFriend participant )
        {
            var curFriend = participant;

            var messages = Messages.Select().Query();
            messages.Reverse();

            foreach( var msg in messages )
            {
                if( !isMessageViewedByFriend( msg, curFriend, OzFeatureMyComputer.StationID ) )
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsMessageSentByFriend( OzMessage message, OzFriend friend )
        {
            if( message.FromAddress != friend.Address ) return false;
            if( message.FromConnection != friend.ConnectionID ) return false;
            if( friend.StationID != "" && friend.StationID != "%" && message.FromStation != friend.StationID ) return false;

            return true;
        }

        private bool isMessageViewedByFriend( OzMessage message, OzFriend friend, string atStation = null )
        {
            if( IsMessageSentByFriend( message, friend ) ) return true;

            if( message.ContainsViewReport( friend.ConnectionID, atStation, friend.Address ))
            {
                return true;
            }

            return false;
        }

        public int GetUnviewedMessageCountForParticipantAtLocalstation( OzFriend participant )
        {
            var curFriend = participant;

            var messages = Messages.Select().Query();
            messages.Reverse();

            int count = 0;
            foreach( var msg in messages )
            {
                if( isMessageViewedByFriend( msg, curFriend, OzFeatureMyComputer.StationID ) )
                {
                    return count;
                }

                count ++;
            }

            return count;
        }

        public int GetUnviewedMessageCountForParticipant( OzFriend participant )
            {
                var curFriend = participant;

            var messages = Messages.Select().Query();
            messages.Reverse();

            int count = 0;
            foreach( var msg in messages )
            {
                if( isMessageViewedByFriend( msg, curFriend ) )
                {
                    return count;
                }

                count ++;
            }

            return count;
        }

        public List<OzMessage> GetUnviewedMessagesForParticipant( OzFriend participant, int limit )
        {
            List<OzMessage> ret = new List<OzMessage>();

            var messages = Messages.Select().Query();
            messages.Reverse();

            for( int i = 0; i < messages.Count; i ++ )
            {
                if( i == limit || isMessageViewedByFriend( messages[ i ], participant ) ) break;

                ret.Add( messages[ i ] );
            }

            return ret;
        }

        #region Internal Conversation

        public void CallOnMessageAddedFromGUI_SendToP2PNetwork( OzMessage msg, bool toRecipientsOnly = false )
        {
            msg.Tags.AddTag("Conversation", ID );
            if( !ForwardToNetwork ) return;

            OzConversationManagerLocal.Instance.SendMessageToP2PNetwork( this, msg, toRecipientsOnly );
        }

        #endregion

        #region GUI tabpage

        public override List<OzProvidedTabPage> GetTabs( OzHttpRequestParams r )
        {
            var tabs = base.GetTabs( r );
            tabs.Add( createTabPage_Messages() );
            tabs.Add( OzGPC_EntityDetails.createTab_Configure( this ) ); // 'Configure' tabpage

            return tabs;
        }

        /// Creates and returns a tab that displays all messages our database has
        /// for a conversation.
        private OzProvidedTabPage createTabPage_Messages()
        {
            var d = Messages.Admin();
            var page = new OzProvidedTabPage( "Messages", d, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false );
            return page;
        }

        #endregion 

        #region List & Detail GPCs

        [DataMember]
        [OzA_List( "Created" )]
        [OzA_Details_ControlTable( "Creation date", Type = typeof( OzGPC_Label ), Order = 2, Section = "Dates" )]
        public DateTime DateTimeCreated { get; set; }

        [DataMember]
        [OzA_List("Last action")]
        [OzA_Details_ControlTable("Last action", Type = typeof(OzGPC_Label), Order = 3, Section = "Dates")]
        public DateTime DateTimeLastAction { get; set; }

        [OzA_List( "ID", Type = typeof( OzGPC_LabelShortened_Expand ) ) ]
        public string ConvID
        {
            get
            {
                return ID;
            }
        }
        #endregion

        #region Static methods

        public static string CreateID(OzMessage msg)
        {
            var local    = new OzFriend(msg.FromConnection, msg.FromAddress, msg.FromStation);
            var remote   = new OzFriend(msg.ToConnection, msg.ToAddress, msg.ToStation);

            return CreateID(new List<OzFriend>() { local, remote });
        }

        public static string CreateID(params OzFriend[] friends)
        {
            return CreateID(friends.ToList());
        }

        public static string CreateID(List<OzFriend> friends)
        {
            var realids = getRealParticipantIDs(friends.ToList());

            realids.Sort();

            var idString = String.Join(";", realids.ToArray());
            return Ozeki.CyneTraStrings.md5(idString);
        }

        private static List<string> getRealParticipantIDs(List<OzFriend> friends)
        {
            List<string> allparticipantIDs = new List<string>();

            foreach (var friend in friends)
            {
                var id = getConverationIDOfFriend(friend);

                if (!allparticipantIDs.Contains(id))
                    allparticipantIDs.Add(id);
            }

            return allparticipantIDs;
        }

        private static string getConverationIDOfFriend(OzFriend friend)
        {
            if (friend.Domain == "localhost")
            {
                return friend.ConnectionID + "@" + friend.StationID + " (" + friend.Address + ")";
            }

            return friend.ConnectionID + "@% (" + friend.Address + ")";
        }

        #endregion

        public override string Name { get => _name ?? ( _name = createName() ); set => _name = value; }

        private string _name;

        private string createName()
        {
            var ids = getRealParticipantIDs( Participants.Select().Query() );
            var names = new List<string>();

            foreach( var id in ids )
            {
                var name = CyneTraStrings.GetUsername( id );
                names.Add( name );
            }

            return String.Join( ",", names );
        }

        public override string GetURL()
        {
            return this.EntityDescription.DetailsPageName + "&" + IDRequestString();
        }

        #region IOzStaticContentProvider

        static public string ConversationUploadsDir
        {
            get
            {
                if( String.IsNullOrEmpty( _uploadsDir ) )
                {
                    _uploadsDir = Path.Combine( ZenbeNex.DataDir, P2P, OzConversation.P2P_CONVERVERSATION_UPLOADS );
                }

                return _uploadsDir;
            }
        }

        public OzEmbeddedResource GetStaticContent(IOzHttpListenerContext context, string url)
        {
            try
            {
                string convIdUrl = string.Empty;
                string fileNameUrl = string.Empty;
                if (string.IsNullOrEmpty(url))
                {
                    // no URL
                    return null;
                }

                var splitByParams = url.Split(new char[] { '&' });
                if (splitByParams.Length != 2)
                {
                    // invalid URL
                    return null;
                }

                var convIdParam = splitByParams[0].Split(new char[] { '=' });
                if (convIdParam.Length != 2)
                {
                    // invalid URL
                    return null;
                }

                if (convIdParam[0] == KEY_CONVID)
                {
                    convIdUrl = convIdParam[1];
                }
                else
                {
                    // invalid URL
                    return null;
                }

                var filenameParam = splitByParams[1].Split(new char[] { '=' });
                if (filenameParam.Length != 2)
                {
                    // invalid URL
                    return null;
                }

                if (filenameParam[0] == KEY_FILE)
                {
                    fileNameUrl = filenameParam[1];
                }
                else
                {
                    // invalid URL
                    return null;
                }

                if (Path.GetFileName(convIdUrl) != convIdUrl || Path.GetFileName(fileNameUrl) != fileNameUrl || convIdUrl == ".." || fileNameUrl == "..")
                {
                    // invalid URL
                    return null;
                }

                string fileName = Path.Combine(ConversationUploadsDir, convIdUrl, fileNameUrl);
                if(!File.Exists(fileName))
                {
                    // no file
                    return null;
                }

                OzEmbeddedResource result;
                OzEmbeddedResourceManager.GetResourceFromDirectory_FullFilePath(fileName, out result);

                return result;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        void Messages_OnItemAdded(object sender, OzEventArgs<OzMessage> e)
        {
            DateTimeLastAction = OzDateTime.Now;

            CallOnPropertyChanged( "Last action" );

            OzConversationManagerLocal.Instance.CallOnMessageAdded( this, e.Item );
        }

        /* Called when a message for this conversation is added from the network (i.e. from the other participants)*/
        public void AddIfNotAdded_FromP2PNetwork( OzMessage message )
        {
            message.AddTag("Conversation", ID);

            if( message.IsSystemMessage() )
            {
                var sysmsg = OzMessageSystem.Decode( message.Text );
                if( sysmsg == null ) return; // message contains Message.System, but the message was not a valid system message

                if (processSystemCommand(message, sysmsg)) return;
            }

            if( processModifierMessage( message ) ) return;

            addOrUpdateMessage( message );
        }

        private void addOrUpdateMessage( OzMessage message )
        {
            if( Messages.ContainsKey( message.ID ) ) return;

            if( message.Tags.ContainsTag("Clear") )
            {
                Messages.Clear();
            }

            Messages.Add( message );
        }

        private bool processSystemCommand(OzMessage message, OzMessageSystem sysmsg)
        {
            string messageId;
            sysmsg.Params.TryGetValue("MSGID", out messageId);

            string showMessage;
            sysmsg.Params.TryGetValue("GUIMessage", out showMessage);

            switch (sysmsg.Command)
            {
                case "HIGHLIGHT":
                    Highlight(messageId, message.ID);
                    return true;
                case "UNHIGHLIGHT":
                    Unhighlight(messageId, message.ID);
                    break;
                case "DELETE":
                    Delete(messageId, message.ID);
                    return true;
                case "MODIFY":
                    string modifiedContent;
                    if( sysmsg.Params.TryGetValue("CONTENT", out modifiedContent )) Modify(messageId, message.ID, modifiedContent );
                    if( sysmsg.Params.TryGetValue("HTMLCONTENT", out modifiedContent )) ModifyHtml( messageId, modifiedContent );
                    return true;
                case "TYPING":
                    var friend = Participants.Select().Where((x) => x.Matches(message.FromConnection)).First();
                    CallOnTypingByOtherParticipant(friend);
                    return true;
                case "CONVERSATION_OPEN":
                    return true;
                case "FILE_MESSAGE":
                    return false;
                default:
                    if (CyneTraStrings.StringToBoolTrueFalse(showMessage)) return false;
                    return true;
            }

            return true;
        }

        private bool processModifierMessage(OzMessage message )
        {
            if( !message.Tags.ContainsTag( "MessageIDOriginal" ) ) return false;

            var modIdMessage = message.ID;
            var oriIdMessage = message.Tags.GetTag( "MessageIDOriginal" );

            var original = Messages.FindItem( oriIdMessage );
            if( original == null )
            {
                // There is no original message found in this conversation by that ID.
                // No point in adding a modifying message if there is no original message though.
                return true;
            }

            if( original.Tags.ContainsTag( "MessageIDModifier" ) &&
                original.Tags.GetTag( "MessageIDModifier" ) == modIdMessage )
            {
                // The modifying message already exists, and is correctly set to the original.
                return true;
            }

            // The modifying message should not carry the original ID, as the ID has to be this message's ID (ModID)
            message.Tags.RemoveTag( "MessageIDOriginal" );
            message.Tags.AddTag( "MessageIDModifier", modIdMessage );

            // We modify the ID of the modification message, such that it shares the ID of the message to be modified.
            // This way, when the original message shows up in the chat window, the modifying one will override the "old" one.
            message.ID = oriIdMessage;

            Messages.UpdateItem( message );
            Messages.CallOnItemUpdatedWithReason( message, OzMessageUpdateReason.Move );

            // We have found the message to modify, and also updated the modifying one (i.e. this one) to work correctly with that.
            return true;
        }

        #region Participants

        public event EventHandler<OzEventArgs<OzFriend>> OnTypingByOtherParticipant;

        private void CallOnTypingByOtherParticipant(OzFriend friend)
        {
            if (friend == null) return;
            OnTypingByOtherParticipant.Raise(this, new OzEventArgs<OzFriend>(friend));
        }

        [DataMember]
        private List<string> participantIDs { get => Participants.ItemIDs; set => Participants.SetItemIDs(value); }

        [OzA_List("Participants", Type = typeof(OzGPC_Label_ItemIDList))]
        [OzA_Details_ControlTable("Participants", Type = typeof(OzGPC_Label_ItemIDList), Section = "Participants")]
        public OzItemManagerSelection<OzFriend> Participants
        {
            get
            {
                if (_participants == null) _participants = new OzItemManagerSelection<OzFriend>(OzConversationParticipantManager.Instance);

                return _participants;
            }

            set
            {
                _participants = value;
                _participants.SelectionSource = OzConversationParticipantManager.Instance;
            }
        }

        public bool ParticipantExists(OzFriend f)
            => Participants.Select().Where(x => x.Matches(f)).Query().Count() > 0;

        public List<OzFriend> ParticipantsWithout(OzFriend f)
            => Participants.Select().Where(x => !x.Matches(f)).Query();

        public OzFriend OtherParticipant(OzFriend f)
        {
            var others = ParticipantsWithout(f);
            if (others.Count > 0) return others[0];

            return null;
        }

        #endregion

		#region Message Modification

		public OzMessage Delete(string messageId)
		{
			var message = Messages.FindItem(messageId);
			if (message == null) return null;

			message.Delete();

			OzMessage messageModifier = (OzMessage)message.M.Fork();
			messageModifier.CreateNewID();

			messageModifier.AddTag( "MessageIDOriginal", message.ID );
			message.AddTag( "MessageIDModifier", messageModifier.ID );

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason( message, OzMessageUpdateReason.Delete );

			return messageModifier;
		}

		public OzMessage Delete(string messageIdToModify, string messageIdModifier)
		{
			var message = Messages.FindItem(messageIdToModify);
			if (message == null) return null;

			message.Delete();
			message.AddTag("MessageIDModifier", messageIdModifier );

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Delete);

			return message;
		}

		public OzMessage Highlight(string messageId)
		{
			var message = Messages.FindItem(messageId);
			if (message == null) return null;

			message.Highlight();

			OzMessage messageModifier = (OzMessage)message.M.Fork();
			messageModifier.CreateNewID();

			messageModifier.AddTag("MessageIDOriginal", message.ID);
			message.AddTag("MessageIDModifier", messageModifier.ID);

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Highlight);

			return messageModifier;
		}

		public OzMessage Unhighlight(string messageId)
		{
			var message = Messages.FindItem(messageId);
			if (message == null) return null;

			message.Unhighlight();

			OzMessage messageModifier = (OzMessage)message.M.Fork();
			messageModifier.CreateNewID();

			messageModifier.AddTag("MessageIDOriginal", message.ID);
			message.AddTag("MessageIDModifier", messageModifier.ID);

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Highlight);

			return messageModifier;
		}

		public OzMessage Highlight(string messageIdToModify, string messageIdModifier)
		{
			var message = Messages.FindItem(messageIdToModify);
			if (message == null) return null;

			message.Highlight();

			message.AddTag("MessageIDModifier", messageIdModifier);

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Highlight);

			return message;
		}

		public OzMessage Unhighlight(string messageIdToModify, string messageIdModifier)
		{
			var message = Messages.FindItem(messageIdToModify);
			if (message == null) return null;

			message.Unhighlight();

			message.AddTag("MessageIDModifier", messageIdModifier);

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Highlight);

			return message;
		}

		public OzMessage Modify(string messageId, string text)
		{
			var message = Messages.FindItem(messageId);
			if (message == null) return null;

			message.Modify(text);

			OzMessage messageModifier = (OzMessage)message.M.Fork();
			messageModifier.CreateNewID();


			messageModifier.AddTag("MessageIDOriginal", message.ID);
			message.AddTag("MessageIDModifier", messageModifier.ID );

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Modified);

			return messageModifier;
		}

		public OzMessage Modify(string messageIdToModify, string messageIdModifier, string text)
		{
			var message = Messages.FindItem(messageIdToModify);
			if (message == null) return null;

			message.Modify(text);

			message.AddTag("MessageIDModifier", messageIdModifier );

			Messages.UpdateItem(message);
			Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Modified);

			return message;
		}

        public OzMessage ModifyHtml(string messageID, string html)
        {
            if (Messages.ContainsKey( messageID ) == false) return null;

            OzMessage message = Messages[messageID];

            message.Tags.AddTag("HtmlBody", html);
            message.IsModified = true;

            Messages.UpdateItem(message);
            Messages.CallOnItemUpdatedWithReason(message, OzMessageUpdateReason.Modified);

            return message;
        }
        #endregion

        #region Confirmations

        public void MessageReceivedByOtherParticipant( string msgID, OzDeliveryReport report )
        {
            var msg = Messages[msgID];
            if( msg == null)
            {
                // In which case it must have been outside of the cleanup range (i.e. this should not happen).
                return;
            }

            msg.AddToDeliveryReportList(report);
            Messages.UpdateItem( msg );
            Messages.CallOnItemUpdatedWithReason( msg, OzMessageUpdateReason.Delivered );
        }

        /* Generates a view report for the conversation, if that report does not yet exist.
         * 
         * The report is then broadcasted in the relevant chat conversation, and added to the
         * local message database. 
         *
         * (NOTE: @param friend is (when on the client-side) the friend whose GUI is viewing the chat window. 
         *        This is so because we know that sender to be the one sending the view report (the information 
         *        is not present on the received message -- as we do not know the actual IP Address of the other
         *        participant (rather our relay station introduces us as the sender) */
        public void CreateViewReport_ViewedOnGUI( OzFriend friend)
        {
            var friendAtLocalStation  = friend;

            var messages = Messages.Select().Where( x => !isMessageViewedByFriend( x, friendAtLocalStation, OzFeatureMyComputer.StationID ) ).Query();
            if( messages.Count == 0 ) return;

            var account = OzChatAccountManager.Instance.FindChatAccount(friend.ConnectionID);
            if (account != null) account.NotifySenderAboutViewedConversation(this);

            foreach ( var msg in messages )
            {
                if( msg.FromConnection == friend.ConnectionID ) continue;

                createViewReportForMessage( account, msg, friend.ConnectionID, OzFeatureMyComputer.StationID, friend );
            }
        }

        private void createViewReportForMessage( OzChatAccount account, OzMessage message, string friendConnection, string friendStation, OzFriend viewedByFriend )
        {
            var viewReport                    = new OzViewReport();

            viewReport.ViewedByConnection = friendConnection;
            viewReport.ViewedByStation = friendStation;
              viewReport.ViewedByAddress  = viewedByFriend.Address;
            viewReport.DateTimeOfView = OzDateTime.Now;

            if( account != null )
            {
                account.NotifySenderAboutViewedStatus( ID, message, viewedByFriend );
            }
            HandleViewReport( message, viewReport );
        }

        /* Delivery reports are only received on the station.
         * 
         * On the stations, DeliveryReportInterceptors intercept such reports, if it is determined that
         * that delivery report is about a conversation message, and saves it in the appropriate chat
         * conversation. 
         * 
         * Generates a view report for the conversation, if that report does not yet exist. 
           
         * The report is then broadcasted in the relevant chat conversation, and added to the
         * local message database. */
        public void CreateViewReport_DeliveryReportIntercepted(OzMessage message)
        {
            string msgID = message.ID;  
            if (!Messages.ContainsKey( msgID ) ) return;
            
            var viewReport = new OzViewReport();

            viewReport.ViewedByConnection = CyneTraStrings.GetUsernameAndDomainWithoutStation( message.ToConnection );
            viewReport.ViewedByStation    = OzFeatureMyComputer.StationID;
            viewReport.ViewedByAddress    = message.ToAddress;
            viewReport.DateTimeOfView     = message.ReceivedDate;

            // Updates local database.
            HandleViewReport( message, viewReport );
        }

        public void HandleViewReport( string msgID, OzViewReport viewReport )
        {
            if( !Messages.ContainsKey( msgID ) ) return;

            OzMessage message = Messages[msgID];
            HandleViewReport( message, viewReport );
        }

        public void HandleViewReport( OzMessage message, OzViewReport viewReport )
        {
            message.AddViewedReport( viewReport );
            Messages.UpdateItem( message );
            Messages.CallOnItemUpdatedWithReason( message, OzMessageUpdateReason.Viewed );

            var fromFriend = new OzFriend( viewReport.ViewedByConnection, viewReport.ViewedByAddress, viewReport.ViewedByStation );
            OzConversationManagerLocal.Instance.CallOnMessageViewed( this, message, fromFriend );
        }

        #endregion

        public OzConversation()
        {
            DateTimeCreated   = OzDateTime.Now;
            DateTimeLastAction = OzDateTime.Now;
        }

        public OzConversation( List<OzFriend> participants ) : this()
        {
            Participants.Add( participants );
            initOnConstructionAndDeserialization();
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();

            initOnConstructionAndDeserialization();
        }

        private void initOnConstructionAndDeserialization()
        {
            ForwardToNetwork = true;

            var friends = Participants.Select().Query().ToList();
            ID          = CreateID( friends );

            Messages    = new OzConversationMessageManager( ID );
            Messages.MakePersistent( P2P,  "P2P_ConversationMessages", ID, "Msg" );

            Messages.OnItemAdded += Messages_OnItemAdded;

            RegisterForCleanup();
        }

        private void RegisterForCleanup()
        {
            OzConf_Cleanup conf = new OzConf_Cleanup( TimeSpan.FromDays( 7 ) );
            OzCleanupManager.Instance.RegisterItemManager( Messages, conf );
        }

        protected override void SafeDispose()
        {
            if( Messages != null ) Messages.OnItemAdded -= Messages_OnItemAdded;
            if (_participants != null) { _participants.Dispose(); _participants = null; }
            OzHttpRequestFilterStaticContent.UnregisterAllContent( this );
        }
    }
}
