/*
 * Holds the settings of the browser text-to-speech connection: the voice, chosen from a combo box
 * filled from the voices the browser reports, and a speed enum. A newly created configuration
 * starts at Speed0; a loaded one keeps its saved speed.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    public class OzConf_TextToSpeech_Web : OzConf_C_Chat
    {
        /// <summary>
        /// The not-empty validator makes a voice selection required before the form is accepted.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Voice",
            Label = "Voice",
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_ComboTextToSpeech_Web_Language),
            GroupBox = "Speech",
            TabPage = "General",
            CSSStyle = "width: 285px;",
            Description = "Please select the voice you wish to use for text to speech conversions.",
            Popup = "Choose from the voices supported by your device.")]
        public OzTextToSpeech_Web_Voice Voice { get; set; }

        [DataMember]
        [OzA_Form("Speed",
            Label = "Speed",
            Type = typeof(OzGPC_ComboBox_Enum<OzWebSpeechSpeedEnum>),
            GroupBox = "Speech",
            TabPage = "General",
            Description = "Set the speed at which the text will be spoken at.",
            CSSLabel = "text-align: left;",
            CSSStyle = "width: 50px; min-width: 50px; margin-right: 180px;")]
        public OzWebSpeechSpeedEnum Speed { get; set; }

        /// <summary>
        /// Only the Created case sets a value, so loading a saved configuration leaves its stored
        /// Speed untouched.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                Speed = OzWebSpeechSpeedEnum.Speed0;
            }
        }


    }
}
