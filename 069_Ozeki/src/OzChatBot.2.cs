/*
 * Chat bot user: it counts as connected from the start and needs no login. Its form hides the
 * password, full name, phone and logging switch. On top of the base user powers it also gets
 * OzPowerRemoteFriends.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzChatBot", Namespace = "Ozeki")]
    [Serializable]
    [OzA_NiceTypeName("Chat Bot")]
    [OzA_Description("Create and remove a chat bot.")]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_business_and_people/035-customer.svg")]
    [OzA_FormHeader(DescriptionTitle = "Chat bot", DescriptionLabel = "Create a chat bot.")]
    public class OzChatBot : OzUser
    {
        private OzFriend _mySelfAsFriend;
        /// <summary>
        /// Built from this bot on first read and cached, so later reads return the same OzFriend
        /// instance.
        /// </summary>
        protected OzFriend MySelfAsFriend
        {
            get
            {
                if (_mySelfAsFriend == null)
                    _mySelfAsFriend = OzFriend.CreateFromC(this);

                return _mySelfAsFriend;
            }
        }

        /// <summary>
        /// Every bot starts in the Connected state instead of a state worked out by the base user.
        /// </summary>
        protected override OzConnectionState InitConnectionState()
        {
            return OzConnectionState.Connected;
        }

        [OzA_ComboOption]
        [OzA_Form("Username", Type = typeof(OzGPC_TextBox), Label = "Name", TabPage = "General", GroupBox = "Identification", Order = 2, Description = "Please enter a name for this chat service. provide it in name@domain format to use this service in a domain.", Popup = "It is best to user lowercase letter.<BR>e.g. mychatbot@mydomain.com")]
        public override string NameAtDomain
        {
            get
            {
                return base.NameAtDomain;
            }
            set
            {
                base.NameAtDomain = value;
                // The change is announced under "Username", the form field name in the attribute
                // above, not under the property's own name.
                CallOnPropertyChanged("Username");
            }
        }

        [OzA_Form("Password", Visibility = OzVisibility.Hidden)]
        public override string PasswordOnForm
        { get; set; }

        [DataMember]
        [OzA_Merge(Type = OzA_Merge.MergeType.Exclude)]
        [OzA_Form("FullName", Visibility = OzVisibility.Hidden)]
        public string FullName { get; set; }

        [DataMember]
        [OzA_Merge(Type = OzA_Merge.MergeType.Exclude)]
        [OzA_Form("Tel", Visibility = OzVisibility.Hidden)]
        public override string PhoneNumber { get; set; }
        

        [DataMember]
        [OzA_Form("CanLog", Visibility = OzVisibility.Hidden)]
        public override bool CanLogCommunication { get; set; } = false;

        public override bool IsLoginRequired()
        {
            return false;
        }
        
        protected override void CreatePowers()
        {
            base.CreatePowers();

            this.CreatePower(typeof(OzPowerRemoteFriends));
        }
    }
}
