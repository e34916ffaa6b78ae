using Ozeki.Media;
using TxtS = Ozeki.Media.TextToSpeech;

namespace Ozeki
{
    /// <summary>
    /// Factory class for the text to speech implementations.
    /// </summary>
    public class SpeechFactory
    {
        /// <summary>
        /// Shared by all callers; after the fifth failed engine creation the platform engine is no
        /// longer attempted for the process.
        /// </summary>
        private static bool msPlatform11Supported = true;

        private static int msPlatform11ExCounter = 0;

        /// <summary>
        /// A simple creator for a Text to speech class. 
        /// </summary>
        /// <returns></returns>
        public static TxtS CreateTextToSpeech()
        {
            // Returned even when no engine could be added; callers then get an engine-less
            // instance.
            TxtS tts = new TxtS();
            if (msPlatform11Supported)
            {
                try
                {
                    var msPlatform11 = new MSSpeechPlatformTTS(new AudioFormat());
                    tts.AddTTSEngine(msPlatform11);
                }
                catch
                {
                    // The counter is not reset on success, so five failures across the whole run
                    // turn the engine off.
                    msPlatform11ExCounter++;
                    if (msPlatform11ExCounter == 5)
                        msPlatform11Supported = false;
                }
            }
            return tts;
        }
    }
}
