/*
 * Keeps one user name and password per domain in a concurrent dictionary, created on first set.
 * Setting a domain again replaces its pair, then setupLinkToDomain is called with that domain. A
 * lookup returns false, with both outputs empty, when nothing is stored for the domain.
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
        /// <summary>
        /// Null until the first SetUserNameAndPasswordForDomain call. Each value is a two-element
        /// array: user name first, password second.
        /// </summary>
        private ConcurrentDictionary<string, string[]> domainUserNames;
        protected override void OwnerSet()
        {
            PowerHost.GetPower<OzPowerAccount>();

        }

        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount) };
        }
        private bool getUserNameAndPasswordForDomain(string domain, out string username, out string password)
        {
            username = "";
            password = "";
            if (domainUserNames == null)
            {
                return false;
            }

            if (!domainUserNames.ContainsKey(domain))
            {
                return false;
            }
            string[] ar;
            if (!domainUserNames.TryGetValue(domain, out ar))
            {
                return false;
            }
            username = ar[0];
            password = ar[1];

            return true;
        }
        public void SetUserNameAndPasswordForDomain(string domain, string username, string password)
        {
            if (domainUserNames == null)
            {
                domainUserNames = new ConcurrentDictionary<string, string[]>();
            }
            // The add path and the update path both store a new two-element array instead of
            // editing the old one.
            domainUserNames.AddOrUpdate(
                domain,
                //Creates a new value
                new string[] { username, password },
                //Updates the existing value with a new value
                (string key, string[] value) =>
                        new string[] { username, password });
            setupLinkToDomain(domain);
        }

        private void setupLinkToDomain(string domain)
        {

        }
    }
}
