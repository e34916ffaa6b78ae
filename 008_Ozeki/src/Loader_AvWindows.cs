/*
 * Registers the Windows audio implementations with the shared type selectors and providers.
 * CreateTypes swaps three provider singletons for Windows versions and registers concrete types
 * under several base types. Feature and app creation add nothing here.
 */
using Ozeki.Media;
using Ozeki.Voip;

namespace Ozeki
{
    public class Loader_AvWindows : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTelephoneVoIPTest_Provider_Windows.TakeOver();
            OzSpeakerTest_Provider_Windows.TakeOver();
            OzTextToSpeech_Provider_Windows.TakeOver();
            OzTypeSelector_Reg<OzAudioFile>.RegisterType(typeof(OzAudioFile_TextToSpeech));
            OzTypeSelector_Reg<OzC_TextToSpeech>.RegisterType(typeof(OzTextToSpeech_Windows));
            OzTypeSelector_Reg<OzSpeechToText>.RegisterType(typeof(OzSpeechToText_Windows));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_TextToSpeech));
            // The text to speech connection type is registered a second time here, so it is also
            // offered as an SMS application.
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzTextToSpeech_Windows));
        }

        public override void CreateFeatures(object context)
        { }

        public override void CreateApps(object context)
        { }
    }
}
