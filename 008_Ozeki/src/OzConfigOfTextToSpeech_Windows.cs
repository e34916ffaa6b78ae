/*
 * Holds the voice setting of a text to speech connection, stored as a data contract and shown as a
 * required combo box. OzTextToSpeech_Windows reads the voice's language and name from it when
 * connecting.
 */
using System.Runtime.Serialization;
using Ozeki.Media;

// ReSharper disable once CheckNamespace
namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConfigOfTextToSpeech_Windows")]
    public class OzConfigOfTextToSpeech_Windows : OzConf_Speaker
    {
        #region Attribs

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Voice", Label = "Voice", TabPage = "General", GroupBox = "Speech",
            Description = "Please select the voice you wish to use for text to speech conversions.",
            Popup = "Voice packages can be installed in your base Operating System.", LabelPosition = OzA.LabelPosition.Before,
            CSSStyle = "width: 285px;", Type = typeof(OzGPC_ComboVoiceSelector))]
        public VoiceInfo Voice { get; set; }

        #endregion
    }
}
