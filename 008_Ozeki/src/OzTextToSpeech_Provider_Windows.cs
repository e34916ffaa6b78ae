/*
 * Replaces the shared text to speech provider with one that hands out engines from SpeechFactory;
 * the loader's CreateTypes calls TakeOver.
 */
using Ozeki.Media;

namespace Ozeki
{
    public class OzTextToSpeech_Provider_Windows : OzTextToSpeech_Provider
    {
        public static void TakeOver()
        {
            SetInstance(new OzTextToSpeech_Provider_Windows());
        }

        public override ITextToSpeechPlayback CreateTextToSpeech()
        {
            return SpeechFactory.CreateTextToSpeech();
        }
    }
}
