/*
 * Defines a chat bot as a kind of user that starts in the connected state and never requires a
 * login. Its admin form shows only the name field and hides the inherited email, password, full
 * name, phone, picture and logging fields. It adds the remote-friends power to the powers the base
 * user creates.
 */
using Ozeki.Common;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Chat Bot")]
	[OzA_Description("Create and remove a chat bot.")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("OzIcon_business_and_people/035-customer.svg")]
	[DataContract(Name = "OzChatBot", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionTitle = "Chat bot", DescriptionLabel = "Create a chat bot.")]
	public class OzChatBot : OzUser
	{
		private OzFriend _mySelfAsFriend;
		/// <summary>
		/// Built from this bot on first read and cached in the field, so every later read returns
		/// the same friend object.
		/// </summary>
		protected OzFriend MySelfAsFriend
		{
			get
			{
				return _mySelfAsFriend ?? (_mySelfAsFriend = OzFriend.CreateFromC(this));
			}
		}

		protected override OzConnectionState InitConnectionState()
		{
			// A bot is reported as connected from the moment it is created.
			return OzConnectionState.Connected;
		}

		[OzA_ComboOption]
		[OzA_Form("Username",
			Type = typeof(OzGPC_TextBox),
			Label = "Name",
			TabPage = "General", GroupBox = "Identification", Order = 2,
			Description = "Please enter a name for this chat service. provide it in name@domain format to use this service in a domain.",
			Popup = "It is best to user lowercase letter.<BR>e.g. mychatbot@mydomain.com")]
		public override string NameAtDomainHideLocalhost
		{
			get { return base.NameAtDomainHideLocalhost; }
			set
			{
				base.NameAtDomainHideLocalhost = value;
				// Raises the change under "Username", the form field key declared above, rather
				// than under the property's own name.
				CallOnPropertyChanged("Username");
			}
		}

		[OzA_Form("EmailAdddress", Visibility = OzVisibility.Hidden)]
		public override string EmailAddress { get { return base.EmailAddress; } set { base.EmailAddress = value; } }

		[OzA_Form("Password", Visibility = OzVisibility.Hidden)]
		public override string PasswordOnForm { get; set; }

		[DataMember]
		[OzA_Merge(Type = OzA_Merge.MergeType.MergeEmpty)]
		[OzA_Form("FullName", Visibility = OzVisibility.Hidden)]
		public override string FullName { get; set; }

		[DataMember]
		[OzA_Merge(Type = OzA_Merge.MergeType.MergeEmpty)]
		[OzA_Form("Tel", Visibility = OzVisibility.Hidden)]
		public override string PhoneNumber { get; set; }

		[DataMember]
		[OzA_Form("ProfilePicture", Visibility = OzVisibility.Hidden)]
		public override string PicturePath { get; set; }

		[DataMember]
		[OzA_Form("CanLog", Visibility = OzVisibility.Hidden)]
		public override bool CanLogCommunication { get; set; }

		public override bool IsLoginRequired()
		{
			return false;
		}

		protected override void CreatePowers()
		{
			base.CreatePowers();
			// The base powers are created first, and then the remote-friends power is added on top
			// of them.
			CreatePower(typeof(OzPowerRemoteFriends));
		}
	}
}
