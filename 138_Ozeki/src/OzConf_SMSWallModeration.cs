/*
 * Stores the SMS wall's moderation settings: sender address display, the address book for senders,
 * a pre-display delay, the black word policy and whether guests may post through the browser. The
 * address book is saved as AddressBook_ID and resolved back to an object by
 * OzConf_SMSWallGeneral.OnDeserialized. PostMessageEnabled is read by OzConf_SMSWallGeneral.Change
 * to grant or revoke guest access.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS Wall moderation settings")]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_SMSWallModeration")]
    [Serializable]
    [OzA_FormHeader(DescriptionLabel = "Customize your Ozeki SMS Wall.")]
    public class OzConf_SMSWallModeration : OzConf
    {
        #region Constructor of the class
        /// <summary>
        /// New instances hide sender addresses, use a delay of 5, hide messages containing black
        /// words and keep guest posting off; construction also reads OzAppSMSWall.Instance.
        /// </summary>
        public OzConf_SMSWallModeration()
        {
            this.DisplaySenderAddress = false;
            this.ModerationDelay = 5;
            this.ForbiddenWordsPolicy = ForbiddenWordPolicy.DoNotDisplay;
            this.PostMessageEnabled = false;
            this.M.LogSource = OzAppSMSWall.Instance.LogSource;
        }
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            this.M.LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
        #endregion Constructor of the class

        #region SMSWallSettings

        [DataMember]
        [OzA_Form("DisplaySenderAddress"
        , Label = "Display sender address"
        , CSSLabel = "text-align:left; width:240px;"
        , GroupBox = "Sender address"
        , TabPage = "Messages"
        , Description = "Display the address of the senders above the messages.")]
        public bool DisplaySenderAddress { get; set; }

        /// <summary>
        /// Serialized in place of AddressBook; written through the AddressBook setter or by
        /// loading.
        /// </summary>
        [DataMember]
        public string AddressBook_ID { get; private set; }

        OzAddressBook _addressBook;
        [OzA_Form("AddressBook"
        , Label = "Addressbook"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(Ozeki.OzGPC_ComboBox4GlobalItemManager<OzAddressBook>)
        , GroupBox = "Default addressbook"
        , InitParameters = new object[] { "", "Do not add" }
        , TabPage = "Messages"
        , Description = "Add phone numbers to selected addressbook."
        )]
        public OzAddressBook AddressBook
        {
            get { return _addressBook; }
            // Unlike the display Background setter, null clears the ID too, so choosing no address
            // book is saved as no ID.
            set
            {
                _addressBook = value;
                this.AddressBook_ID = _addressBook != null ? _addressBook.ID : null;
            }
        }

        [DataMember]
        [OzA_Form("ModerationDelay"
        , Label = "Pre display moderation delay"
        , CSSLabel = "text-align:left; width:240px;"
        , InitParameters = new object[] { 0, 0, 99999 }
        , GroupBox = "Moderation settings"
        , TabPage = "Messages"
        , Description = "The delay before the message will be shown on display.")]
        public int ModerationDelay { get; set; }

        /// <summary>
        /// What happens to a message containing a black word: show it, hide it, or mask the word
        /// with asterisks, per the labels.
        /// </summary>
        public enum ForbiddenWordPolicy
        {
            [OzA_NiceTypeName("Display")]
            Display,
            [OzA_NiceTypeName("Do not display")]
            DoNotDisplay,
            [OzA_NiceTypeName("Replace with * character")]
            Replace
        }

        [DataMember]
        [OzA_Form("PhoneNumberDispMode"
        , Label = "Black word policy"
        , CSSLabel = "text-align:left; width:240px;"
        , Type = typeof(Ozeki.OzGPC_ComboBox_Enum<ForbiddenWordPolicy>)
        , GroupBox = "Moderation settings"
        , TabPage = "Messages")]
        public ForbiddenWordPolicy ForbiddenWordsPolicy { get; set; }

        /// <summary>
        /// This is a const rather than a static field because it is concatenated into the
        /// Description attribute below, and attribute arguments must be compile-time constants.
        /// </summary>
        public const string PostMessageToWallThroughWebUrl = @"https://localhost:9520/?a=PostToWall";

        /// <summary>
        /// Toggling this changes page access only when the general config's Change runs on its next
        /// update, and only if its SendMessagePage is set.
        /// </summary>
        [DataMember]
        [OzA_Form("PostMessageEnabled"
        , Label = "Allow guest messages"
        , CSSLabel = "text-align:left; width:240px;"
        , GroupBox = "Guest messages"
        , TabPage = "Messages"
        , Description =  "Allow guest users to post messages to the display from their browser. The users can post messages through this link: </br> " + @"<a href='" + PostMessageToWallThroughWebUrl + @"' target='_blank'>" + PostMessageToWallThroughWebUrl + "</a>"

        )]
        public bool PostMessageEnabled { get; set; }
    }
    #endregion SMSWallSettings
}
