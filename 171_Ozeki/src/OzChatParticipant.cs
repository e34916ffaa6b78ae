/*
 * Defines the persisted base record for a chat party, identified by a user@domain name together
 * with an address. When an item is loaded or created, it gets its own log source whose entries go
 * only to a per-participant chat.txt file; after that, subclasses run their own setup in
 * InitLoadedOrCreated3. Touch stamps LastActivity and saves the item back through its owning
 * OzChatParticipantManager. ToFriend looks up the matching friend entry on first use and then
 * caches it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.P2P;

namespace Ozeki
{
    // * Derived classes must have single public constructor with no parameters
    [OzA_NiceTypeName("Participant")]
    [OzA_Description("ChatParticipant")]
    [OzA_Icon("OzIcon_business_and_people/salesman.svg")]
    [DataContract(Name = "OzChatParticipant", Namespace = "Ozeki")]
    [OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Details)]
    public class OzChatParticipant : OzManagedItemWithPowersAndDetails, IOzLogSource
    {
        public const string IconParticipant = "OzIcon_business_and_people/salesman.svg";
        OzFriend _friend;
        string _address;

        /// <summary>
        /// Sealed, so every participant gets exactly the event log power and subclasses cannot add
        /// or replace powers here.
        /// </summary>
        protected override sealed void CreatePowers()
        {
            PowerHost.CreatePower(typeof(OzPowerEventLog));
        }

        /// <summary>
        /// Sealed so that the log setup runs before any subclass init in InitLoadedOrCreated3,
        /// which means subclass init can already log through LogSource.
        /// </summary>
        protected override sealed void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            setupLogFile();
            InitLoadedOrCreated3(createAction);
        }

        protected virtual void InitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        public OzLogSource LogSource
        {
            get { return M.LogSource; }
        }

        /// <summary>
        /// The log source is keyed by ID, but the folder depends only on NameAtDomain made
        /// file-name safe. Two participants with the same NameAtDomain and different addresses
        /// therefore share one chat.txt.
        /// </summary>
        void setupLogFile()
        {
            M.LogSource = OzLogSource.Create(ID);

            string logPath = Path.Combine(ZenbeNex.LogDir, "Business", "Chatparticipants", CyneTraStrings.ToFileName(NameAtDomain));
            ZenbeNex.CreateDirIfNe(logPath);
            var chatLogCfg = new OzLogConsumerFileConfig(Path.Combine(logPath, "chat.txt"));

            OzLogConsumerFile chatLog = new OzLogConsumerFile(chatLogCfg);
            OzSystemLogger.RegisterLogConsumer(LogSource, chatLog);
            // since chat messages are highly sensetive, they MUST be written to the chats log ONLY and NOT to the general log file
            OzSystemLogger.ExcludeFromSyslog(LogSource);
        }

        [OzA_List("On", Type = typeof(OzGPC_FriendStatusIndicationLed))]
        public OzFriend ToFriend
        {
            get
            {
                // Cached after the first lookup, so a later change to NameAtDomain does not
                // refresh it.
                if (_friend != null)
                    return _friend;

                OzFriend friend = new OzFriend();
                friend.ConnectionID = NameAtDomain;

                _friend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(friend);
                return _friend;
            }
        }

        [OzA_List("Type", Type = typeof(OzGPC_Image), InitParameters = new object[] { "", "width:24px; height:24px;" })]
        public string Icon
        {
            get
            {
                return OzEntityDescription.Create(GetType()).Icon.Name;
            }
        }

        [OzA_Order]
        [OzA_List("Name")]
        [OzA_Form("Name", GroupBox = "Identification", Description = "Please provide the name in user@domain format.")]
        [DataMember]
        public string NameAtDomain { get; set; }

        [OzA_List("Address")]
        [OzA_Form("Address", GroupBox = "Identification", Description = "Please provide the address.")]
        [DataMember]
        public string Address
        {
            get { return _address; }
            set
            {
                // Setting the same value returns early. An address equal to NameAtDomain is
                // silently ignored, and _address keeps its previous value.
                if (_address == value)
                    return;
                if (NameAtDomain == value) // prevent spoofing, self addresing
                    return;
                _address = value;
            }
        }

        [OzA_List("Type")]
        public string TypeName
        {
            get { return GetType().Name; }
        }

        [OzA_List("Last")]
        [DataMember]
        DateTime LastActivity { get; set; }

        /// <summary>
        /// Needs Manager to be set. It comes from an 'as' cast of the item manager, so it is null
        /// when the item belongs to any other manager type.
        /// </summary>
        public void Touch()
        {
            LastActivity = OzDateTime.Now;
            Manager.UpdateItem(this);
        }

        public OzChatParticipantManager Manager { get { return M.GetItemManager() as OzChatParticipantManager; } }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        public virtual void Start()
        {
        }

        public override string ToString()
        {
            return NameAtDomain;
        }
    }
}
