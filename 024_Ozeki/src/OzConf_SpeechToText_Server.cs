/*
 * Holds the persisted speech recognition setting: the chosen microphone, stored as a string.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_SpeechToText_Server", Namespace = "Ozeki")]
    public class OzConf_SpeechToText_Server : OzConf
    {

        /// <summary>
        /// Stores the device product name, which OzGPC_ComboBox_Mics uses as both option value and
        /// label.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(Mic), Label = "Microphone", Type = typeof(OzGPC_ComboBox_Mics), Order = 48,
            GroupBox = "Recording", TabPage = "Audio", LabelPosition = OzA.LabelPosition.After,
            Description = "Please select the recording device you wish to use for speech to text.",
            CSSStyle = "width: 285px;")]
        public string Mic { get; set; }


    }
}
