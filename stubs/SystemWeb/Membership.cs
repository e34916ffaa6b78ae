// Stand-in for System.Web.Security.Membership of the .NET Framework, which .NET 10 does not have:
// only GeneratePassword, which the Linux random provider calls. It draws from the system's
// cryptographic random source.
using System.Security.Cryptography;

namespace System.Web.Security
{
    public static class Membership
    {
        private const string Alphanumeric = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const string NonAlphanumeric = "!@#$%^&*()_-+=[{]};:>|./?";

        /// <summary>
        /// A password of the given length holding at least the given number of non-alphanumeric
        /// characters, at random places.
        /// </summary>
        public static string GeneratePassword(int length, int numberOfNonAlphanumericCharacters)
        {
            if (length < 1 || numberOfNonAlphanumericCharacters > length || numberOfNonAlphanumericCharacters < 0)
                throw new ArgumentException("Invalid password length or number of non-alphanumeric characters.");

            char[] password = new char[length];
            for (int i = 0; i < length; i++)
            {
                string set = i < numberOfNonAlphanumericCharacters ? NonAlphanumeric : Alphanumeric + NonAlphanumeric;
                password[i] = set[RandomNumberGenerator.GetInt32(set.Length)];
            }
            RandomNumberGenerator.Shuffle(password.AsSpan());
            return new string(password);
        }
    }
}
