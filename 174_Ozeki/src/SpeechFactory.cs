/*
 * Returns a new TextToSpeech instance on every call; the voice selector uses it to list the
 * available voices.
 */
using Ozeki.Media;
using Ozeki.Media.Implementation;

namespace Ozeki
{
    public class SpeechFactory
    {
        private static bool msPlatform11Supported = true;
        private static int msPlatform11ExCounter = 0;

        public static TextToSpeech CreateTextToSpeech()
        {
            var ret = new TextToSpeech();

            return ret;
        }
    }
}
