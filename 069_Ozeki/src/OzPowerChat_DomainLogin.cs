/*
 * Keeps a username and password pair per domain and registers each configured domain with the chat
 * domain manager. SetUserNameAndPasswordForDomain creates the table on first use, stores or
 * replaces the pair and then adds the domain, while getUserNameAndPasswordForDomain reads the pair
 * back.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Domain login")]
	[OzA_Icon("OzIcon_business_and_people/041-security-1.svg")]
	[OzA_Description("This power allows devices and apps to log into a domain")]
	[DataContract(Name = "OzPowerChat_DomainLogin", Namespace = "Ozeki")]
	public class OzPowerChat_DomainLogin : OzPower
	{
		protected override void OwnerSet()
		{
			OzPowerAccount account = base.PowerHost.GetPower<OzPowerAccount>();
		}

		public override Type[] GetDependencies()
		{
			return new Type[] { typeof(OzPowerAccount) };
		}

		/// <summary>
		/// Null until the first call to SetUserNameAndPasswordForDomain; each value holds the
		/// username at index 0 and the password at index 1.
		/// </summary>
		ConcurrentDictionary<string, string[]> domainUserNames = null;
		/// <summary>
		/// Returns false with both outputs empty when no table exists yet or when the domain has no
		/// entry.
		/// </summary>
		bool getUserNameAndPasswordForDomain(string domain, out string username, out string password)
		{
			username = "";
			password = "";

			if (domainUserNames == null)
			{
				return false;
			}

			if (domainUserNames.ContainsKey(domain) == false)
			{
				return false;
			}

			string[] usernameandpassword;
			bool found = domainUserNames.TryGetValue(domain, out usernameandpassword);

			if (found == false)
			{
				return false;
			}

			username = usernameandpassword[0];
			password = usernameandpassword[1];

			return true;
		}

		public void SetUserNameAndPasswordForDomain(string domain, string username, string password)
		{
			if (domainUserNames == null)
			{
				domainUserNames = new ConcurrentDictionary<string, string[]>();
			}

			// A second call for the same domain replaces the earlier pair.
			domainUserNames.AddOrUpdate(domain, new string[] { username, password }, (key, value) =>
			{
				return new string[] { username, password };
			});

			setupLinkToDomain(domain);
		}

		void setupLinkToDomain(string domain)
		{
			OzChatDomainManager.Instance.AddDomain(domain);
		}
	}
}
