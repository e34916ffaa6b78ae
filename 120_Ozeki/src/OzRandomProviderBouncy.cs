/*
 * Wraps one Bouncy Castle SecureRandom per instance and serializes every draw on _sync, so the
 * provider can be shared between threads. RandomPassword builds on GetNext and takes the lock once
 * per character drawn.
 */
using System.Text;
using Org.BouncyCastle.Security;

namespace Ozeki
{
    /// <summary>
    /// Random provider on the Bouncy Castle secure random generator.
    /// </summary>
    public class OzRandomProviderBouncy : OzRandomProvider
    {
        private const string Alphanumeric = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const string NonAlphanumeric = "!@#$%^&*()_-+=[]{};:,.?";

        private readonly SecureRandom _random = new SecureRandom();
        private readonly object _sync = new object();

        /// <summary>
        /// The upper bound is exclusive, as with System.Random: max 10 gives 0 to 9.
        /// </summary>
        public override int GetNext(int max)
        {
            lock (_sync)
                return _random.Next(max);
        }

        public override int GetNext(int min, int max)
        {
            lock (_sync)
                return _random.Next(min, max);
        }

        public override byte[] GenerateSecureRandomBytes(int length)
        {
            var bytes = new byte[length];
            lock (_sync)
                _random.NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// length characters, numberOfNonAlphanumericCharacters of them punctuation, at random
        /// places.
        /// </summary>
        public override string RandomPassword(int length, int numberOfNonAlphanumericCharacters)
        {
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
                sb.Append(Alphanumeric[GetNext(Alphanumeric.Length)]);

            // Each round overwrites a randomly drawn position with a punctuation character. Rounds
            // stop at length, so a count above length still makes at most length rounds.
            for (int i = 0; i < numberOfNonAlphanumericCharacters && i < length; i++)
                sb[GetNext(length)] = NonAlphanumeric[GetNext(NonAlphanumeric.Length)];

            return sb.ToString();
        }
    }
}
