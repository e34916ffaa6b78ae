/*
 * Specialises the user for the built-in administrator, whose ID is fixed to admin@localhost and
 * whose domain always reads localhost. CreateAdminUser finds or registers this account and keeps
 * it in the static Instance. On start, the account is added to the System users and Administrators
 * groups if it is not already in both. A one-time setup password, read from a file in the data
 * directory, then replaces the stored password, but only while the stored hash still equals a
 * fixed value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Ozeki
{
	[OzA_NiceTypeName("Admin")]
	[OzA_Description("The admin user can login to your system and configure it.")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("User_TypeIcon.svg")]
	[OzA_SQLTable("Users")]
	[DataContract(Namespace = "Ozeki", Name="OzUserAdmin")]
	[Serializable]
	public class OzUserAdmin : OzUser
	{
		public static OzUserAdmin Instance = null;
		private const string _domain = "localhost";

		/// <summary>
		/// Only the getter is overridden, so reads give localhost whatever was assigned through the
		/// inherited setter.
		/// </summary>
		public override string Domain
		{
			get { return _domain; }
		}

		public const string Username_Admin = "admin";
		public const string UserID_Admin = "admin@localhost";
		public override string CreateName(Type t)
		{
			return "admin";
		}

		protected override string GetID()
		{
			return UserID_Admin;
		}

		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();

			Config.CanLogMessageDetails = true;
			Config.CanLogMessagingEvents = true;
		}

		public static OzUser CreateAdminUser()
		{
			// Looks up the admin by its fixed ID; only when none exists is a new one created,
			// added to the manager and given DefaultPassword.
			OzUserAdmin au = OzConnectionManager.Instance[UserID_Admin] as OzUserAdmin;
			if (au == null)
			{
				au = new OzUserAdmin();
				au.FullName = "Administrator";
				OzConnectionManager.Instance.Add(au);
				au.PowerHost.CreatePower<OzPowerPassword>();
				au.PowerHost.GetPower<OzPowerPassword>().SetPassword(DefaultPassword);
			}
			// Instance is set on both paths, so later code can reach the admin without a lookup.
			Instance = au;
			return au;
		}

		protected override void StartImplementation()
		{
			// Group membership is written and the item updated only when one of the two
			// memberships is missing.
			if (!isMemberOfAdminGroups())
			{
				addAccountToAdminGroups();
				OzConnectionManager.Instance.UpdateItem(this);
			}
			configurePassword();
			base.StartImplementation();
		}

		private bool isMemberOfAdminGroups()
		{
			if (!PowerHost.HasPower<OzPowerGroupMember>())
				return false;

			OzPowerGroupMember pgm = PowerHost.GetPower<OzPowerGroupMember>();
			if (!pgm.MemberOf(OzUserGroupManager.Instance.GroupSystemUsers.ID))
				return false;

			if (!pgm.MemberOf(OzUserGroupManager.Instance.GroupAdministrators.ID))
				return false;

			return true;
		}

		private void addAccountToAdminGroups()
		{
			if (!PowerHost.HasPower<OzPowerGroupMember>())
				return;

			OzPowerGroupMember pgm = PowerHost.GetPower<OzPowerGroupMember>();
			pgm.Add("System users");
			pgm.Add("Administrators");
		}


		public const string DefaultPassword = "admin";

		public bool IsDefaultPasswordSet()
		{
			// Compares the stored hash with a fixed literal; a true result is the only case in
			// which configurePassword replaces the password.
			if (PowerPassword.PasswordHash == "211ff15622db977c2dbe610751ab8ef0")
				return true;
			return false;
		}

		public string GetDefaultPassword()
		{
			return DefaultPassword;
		}

		private void configurePassword()
		{
			string setupPassword = getSetupPassword();

			// A missing setup file or a read failure yields DefaultPassword, which leaves the
			// stored password as it is.
			if (setupPassword == DefaultPassword)
				return;

			// An admin whose stored hash no longer matches the fixed value keeps the current
			// password.
			if (!IsDefaultPasswordSet())
				return;

			PowerHost.CreatePower<OzPowerPassword>();
			PowerHost.GetPower<OzPowerPassword>().SetPassword(setupPassword);
		}

		private static string getSetupPassword()
		{
			string path = Path.Combine(ZenbeNex.DataDir, "setuppassword.txt");

			if (!File.Exists(path))
				return DefaultPassword;

			try
			{
				string password = File.ReadAllText(path).Trim();
				// The file is deleted after reading, so a later start does not read the setup
				// password again.
				File.Delete(path);
				return password;
			}
			catch (Exception ex)
			{
				OzLogger.Log(
					OzFeatureCommunication.Instance.LogSource,
					LogLevel.Warning,
					"Could not use setup password, password set to 'admin'. " + ex.Message);
				return DefaultPassword;
			}
		}

		public static void UpdateAdminPassword(string password)
		{
			OzUserAdmin au = OzConnectionManager.Instance[UserID_Admin] as OzUserAdmin;
			if (au == null)
				return;

			// PasswordOnForm already sets PasswordPlain and may raise the password-updated notice;
			// the next assignment then returns early in the base setter because the value is
			// unchanged.
			au.PasswordOnForm = password;
			au.PasswordPlain = password;
			OzConnectionManager.Instance.UpdateItem(au);
			Instance = au;
		}

		public override string PasswordPlain
		{
			get
			{
				// When nothing is set, falls back to DefaultPassword and stores it, so RSA key
				// loading is attempted with it.
				if (!string.IsNullOrEmpty(base.PasswordPlain))
					return base.PasswordPlain;

				base.PasswordPlain = DefaultPassword;
				return DefaultPassword;
			}
			set
			{
				base.PasswordPlain = value;
			}
		}

		protected override void CreatePowers()
		{
			// Admin-only powers are created before the base set, which adds the common user powers
			// and the System users membership.
			CreatePower(typeof(OzPowerConfig));
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerFolderListNice));
			CreatePower(typeof(OzPowerDesktopAccess));
			base.CreatePowers();
		}

		/// <summary>
		/// Unlike the base class, no configure tab is added; only the power tabs are returned.
		/// </summary>
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{

			List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();
			List<OzProvidedTabPage> powers = PowerHost.GetPowerTabs(r);
			tabs.AddRange(powers);

			return tabs;
		}
	}

}
