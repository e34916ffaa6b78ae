using System.Diagnostics.CodeAnalysis;

namespace Ozeki.Media
{
    /// <summary>
    /// Creates video codec instances and stores the current instance of the codec factory.
    /// 
    /// Instance gets initialized to the first object which is derived from this class in a loaded assembly.
    /// </summary>
    public class CodecFactoryWrapper
    {
        /// <summary>
        /// Gets or initializes the current instance of CodecFactoryWrapper.
        /// </summary>
        public static CodecFactoryWrapper? Instance
        {
            get
            {
                // Double-checked locking runs the search once; a null result is not kept, so the
                // search is repeated on later accesses.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            // The current instance is accessed for the first time, initialize it.
                            _instance = FindCodecFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        private static CodecFactoryWrapper? FindCodecFactory()
        {
            Type[] types = OzReflection.FindDerivedTypesInAllAssemblies(typeof(CodecFactoryWrapper), true);
            if (types.Length > 0)
            {
                //use the first codec factory we can get
                try
                {
                    // A failure to create the factory is swallowed and the result is null; types
                    // after the first are not tried.
                    return Activator.CreateInstance(types[0]) as CodecFactoryWrapper;
                }
                catch
                {

                }
            }

            return null;
        }

        /// <summary>
        /// Creates a video encoder.
        /// 
        /// It is the caller's responsibility to call Dispose on the encoder instance, which is returned by this function.
        /// </summary>
        /// <param name="format">The video format in which the encoder will export the encoded data.</param>
        /// <returns>A valid encoder instance or null if failed.</returns>
        public virtual IVideoEncoder? CreateVideoEncoder(VideoFormat format)
        {
            // The base methods all return null, so without an override callers see every codec
            // creation fail.
            return null;
        }

        /// <summary>
        /// Creates a video decoder.
        /// 
        /// It is the caller's responsibility to call Dispose on the decoder instance, which is returned by this function.
        /// </summary>
        /// <param name="codecType">The codec type to choose between codecs, of which the factory knows.</param>
        /// <param name="fmtp">fmtp from sdp</param>
        /// <returns>A valid decoder instance or null if failed.</returns>
        public virtual IVideoDecoder? CreateVideoDecoder(VideoType codecType, string fmtp = "")
        {
            return null;
        }

        /// <summary>
        /// Creates an audio encoder.
        /// 
        /// It is the caller's responsibility to call Dispose on the encoder instance, which is returned by this function.
        /// </summary>
        /// <param name="format">The audio format in which the encoder will export the encoded data.</param>
        /// <returns>A valid encoder instance or null if failed.</returns>
        public virtual IAudioEncoder? CreateAudioEncoder(AudioFormat format)
        {
            return null;
        }

        /// <summary>
        /// Creates an audio decoder.
        /// It is the caller's responsibility to call Dispose on the decoder instance, which is returned by this function.
        /// </summary>
        /// <param name="format">The audio format in which the decoder will decode the data.</param>
        /// <returns>A valid decoder instance or null if failed.</returns>
        public virtual IAudioDecoder? CreateAudioDecoder(AudioFormat format)
        {
            return null;
        }

        private static CodecFactoryWrapper? _instance;
        private static readonly object _sync = new object();
    }
}
