using System.Diagnostics.CodeAnalysis;

namespace Ozeki.Media
{
    /// <summary>
    /// Creates audio converter instances and stores the current instance of the factory.
    /// 
    /// Instance gets initialized to the first object which is derived from this class in a loaded assembly.
    /// </summary>
    public class AudioDataConverterFactoryWrapper
    {
        /// <summary>
        /// Gets or initializes the current instance of AudioConverterFactoryWrapper.
        /// </summary>
        public static AudioDataConverterFactoryWrapper? Instance
        {
            get
            {
                // Double-checked locking, so the type search runs once. After a null result the
                // search runs again on every access.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            // The current instance is accessed for the first time, initialize it.
                            _instance = FindConverterFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        private static AudioDataConverterFactoryWrapper? FindConverterFactory()
        {
            Type[] types = OzReflection.FindDerivedTypesInAllAssemblies(typeof(AudioDataConverterFactoryWrapper), true);
            if (types.Length > 0)
            {
                //use the first audio converter factory we can get
                try
                {
                    // If creation fails, the exception is swallowed and no factory is used; other
                    // derived types are not tried.
                    return Activator.CreateInstance(types[0]) as AudioDataConverterFactoryWrapper;
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new audio converter instance.
        /// </summary>
        /// <param name="type">Type of the converter to create.</param>
        /// <param name="inputFormat">The format of the input raw audio data.</param>
        /// <param name="outputFormat">The format of the converted raw audio data.</param>
        /// <returns>A valid converter instance.</returns>
        public virtual IAudioDataConverter? CreateConverter(AudioConverterType type, WaveFormat inputFormat, WaveFormat outputFormat)
        {
            // The base class never creates anything; a derived factory must override this.
            return null;
        }

        private static AudioDataConverterFactoryWrapper? _instance;
        private static readonly object _sync = new object();
    }
}
