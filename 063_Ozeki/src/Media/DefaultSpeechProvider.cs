using System;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Defines a base class for speech engine providers.
    /// <para>Speech engine providers are able to create specific type of speech engines,
    /// from which one can use the 'Choices' method. </para>
    /// </summary>
    public abstract class DefaultSpeechProvider
    {
        /// <summary>
        /// Set by SetInstance or found lazily by reflection; it stays null when no usable derived
        /// type exists.
        /// </summary>
        private static DefaultSpeechProvider _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Use this method to provide the default speech to text engine.
        /// </summary>
        /// <returns>A specific ISpeechToText instance.</returns>
        public abstract ISpeechToText GetDefaultSTT();

        /// <summary>
        /// Sets the global instance of the default speech engine provider (SpeechProvider class).
        /// All speech engine instances will be created by this provider,
        /// if no provider engine provider was specified in the class contructor.
        /// </summary>
        /// <param name="instance"></param>
        public static void SetInstance(DefaultSpeechProvider instance)
        {
            // No lock here, so a set that races with the first lazy lookup in Instance may be
            // overwritten.
            _instance = instance;
        }

        /// <summary>
        /// Gets the global default speech engine provider.
        /// </summary>
        public static DefaultSpeechProvider Instance
        {
            get
            {

                // Double-checked locking so the reflection search runs at most once while
                // _instance is unset.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            // A null result is not cached, so every later read repeats the search
                            // until a provider is found.
                            _instance = FindCorrectType();
                        }
                    }
                }

                return _instance;
            }
        }

        private static DefaultSpeechProvider FindCorrectType()
        {
            var allTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(DefaultSpeechProvider), true);
            
            if (allTypes.Length > 0)
            {
                try
                {
                    // Only the first derived type found is used; a constructor failure leaves the
                    // result null instead of throwing.
                    return Activator.CreateInstance(allTypes[0]) as DefaultSpeechProvider;
                }
                catch { }
            }
            return null;
        }
    }
}
