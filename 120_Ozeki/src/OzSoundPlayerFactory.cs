/*
 * Provides a process-wide factory for IOzSoundPlayer objects that a subclass can replace through
 * SetInstance. If nothing was set, Instance creates this base factory on first use. Its
 * CreateSoundPlayer returns null, so a working player exists only once a subclass is installed.
 */
using System;
namespace Ozeki
{
    /// <summary>
    /// A factory to provide sound player implementations
    /// </summary>
    public class OzSoundPlayerFactory
    {
        private static readonly object _sync = new Object();

        private static OzSoundPlayerFactory _instance;

        /// <summary>
        /// Set instance
        /// </summary>
        /// <param name="instance">New instance</param>
        public static void SetInstance(OzSoundPlayerFactory instance)
        {
            _instance = instance; 
        }

        /// <summary>
        /// Create the singleton instance
        /// </summary>
        public static OzSoundPlayerFactory Instance
        {
            get
            {
                // The outer check skips the lock once an instance exists. The inner check stops
                // two racing threads from each creating a factory.
                if(_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzSoundPlayerFactory();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Create an instance of IOzSoundPlayer
        /// </summary>
        /// <returns>An implementation of IOzSoundPlayer</returns>
        public virtual IOzSoundPlayer CreateSoundPlayer()
        {
            return null;
        }




    }
}
