namespace Ozeki
{
    /// <summary>
    /// Random numbers, secure random bytes and passwords. The platform loader installs its
    /// implementation with SetInstance; until then the Bouncy Castle one is used.
    /// </summary>
    public abstract class OzRandomProvider
    {
        public static OzRandomProvider Instance { get; private set; } = new OzRandomProviderBouncy();

        public static void SetInstance(OzRandomProvider instance)
        {
            Instance = instance;
        }

        /// <summary>
        /// A number from 0 up to, not including, max.
        /// </summary>
        public abstract int GetNext(int max);

        /// <summary>
        /// A number from min up to, not including, max.
        /// </summary>
        public abstract int GetNext(int min, int max);

        public abstract byte[] GenerateSecureRandomBytes(int length);

        public abstract string RandomPassword(int length, int numberOfNonAlphanumericCharacters);
    }
}
