/*
 * Overrides only password generation, delegating it to ASP.NET's Membership.GeneratePassword;
 * everything else comes from the base random provider.
 */
using System.Web.Security;

namespace Ozeki
{
    public class OzRandomProvider_Linux : OzRandomProviderBouncy
    {
        public static void TakeOver()
        {
            OzRandomProvider.SetInstance(new OzRandomProvider_Linux());
        }

        public override string RandomPassword(int length, int numberOfNonAlphanumericCharacters)
        {
            return Membership.GeneratePassword(length, numberOfNonAlphanumericCharacters);
        }
    }
}
