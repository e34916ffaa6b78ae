/*
 * Supplies the provider's numbers, bytes and passwords from the .NET cryptographic generator;
 * TakeOver installs an instance as the shared provider.
 */
using System.Security.Cryptography;
using System.Web.Security;

namespace Ozeki
{
    /// <summary>
    /// Random numbers from the .NET cryptographic generator (Windows' own); passwords as the Linux
    /// provider makes them.
    /// </summary>
    public class OzRandomProvider_DotNet : OzRandomProvider
    {
        public static void TakeOver()
        {
            OzRandomProvider.SetInstance(new OzRandomProvider_DotNet());
        }

        public override int GetNext(int max)
        {
            // Result lies in 0..max-1, e.g. max 6 gives 0 to 5; a max of zero or less throws.
            return RandomNumberGenerator.GetInt32(max);
        }

        public override int GetNext(int min, int max)
        {
            // min is inclusive and max exclusive; min not below max throws.
            return RandomNumberGenerator.GetInt32(min, max);
        }

        public override byte[] GenerateSecureRandomBytes(int length)
        {
            return RandomNumberGenerator.GetBytes(length);
        }

        public override string RandomPassword(int length, int numberOfNonAlphanumericCharacters)
        {
            return Membership.GeneratePassword(length, numberOfNonAlphanumericCharacters);
        }
    }
}
