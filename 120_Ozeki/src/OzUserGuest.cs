using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// The default guest account (Guest@localhost). It belongs to the Guests group only, never to
	/// "System users", and gets a random password, so nobody logs in with it until an
	/// administrator sets one.
	/// </summary>
	[OzA_NiceTypeName("Guest")]
	[OzA_Description("The guest user stands for visitors of your system.")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("User_TypeIcon.svg")]
	[OzA_SQLTable("Users")]
	[DataContract(Namespace = "Ozeki", Name = "OzUserGuest")]
	[Serializable]
	public class OzUserGuest : OzUser
	{
		public static OzUserGuest Instance = null;
		private const string _domain = "localhost";

		public override string Domain
		{
			get { return _domain; }
		}

		public const string Username_Guest = "Guest";
		public const string UserID_Guest = "Guest@localhost";
		public override string CreateName(Type t)
		{
			return Username_Guest;
		}

		protected override string GetID()
		{
			return UserID_Guest;
		}

		public static OzUser CreateGuestUser()
		{
			OzUserGuest gu = OzConnectionManager.Instance[UserID_Guest] as OzUserGuest;
			if (gu == null)
			{
				gu = new OzUserGuest();
				gu.FullName = "Guest";
				OzConnectionManager.Instance.Add(gu);
				gu.PowerHost.CreatePower<OzPowerPassword>();
				gu.PowerHost.GetPower<OzPowerPassword>().SetPassword(null);
			}
			Instance = gu;
			return gu;
		}

		protected override void CreatePowers()
		{
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerGroupMember));
			CreatePower(typeof(OzPowerPassword));
			PowerHost.GetPower<OzPowerGroupMember>().Add(OzUserGroupManager.GroupName_Guests);
			if (Msg != null)
				Msg.DisableTaskDeliverableChecking = true;
		}
	}
}
