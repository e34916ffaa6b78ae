/*
 * Holds the settings of a speech to text connection, stored as a data contract and shown as a
 * form. It keeps the chosen recognizer ID, which must not be empty, and the percent threshold that
 * recognized words must exceed before they are forwarded.
 */
using System.Runtime.Serialization;
using Ozeki.Media;
using TTS = Ozeki.Media.TextToSpeech;

// ReSharper disable once CheckNamespace
namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConfigOfSpeechToText_Windows")]
    public class OzConfigOfSpeechToText_Windows : OzConfigOfMicrophone
    {
        #region Attribs

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Recognizer", Label = "Speech recognizer", TabPage = "General", GroupBox = "Speech",
            Description = "Please choose a speech recognizer if available.",
            Popup = "If there are no available speech recognizers, you should install them for your system language packs.",
            LabelPosition = OzA.LabelPosition.Before, CSSStyle = "width: 285px;",
            Type = typeof(OzGPC_ComboBox_SpeechRecognizer))]
        public string RecognizerID { get; set; }

        [DataMember]
        [OzA_Form("AccuracyLevel", Label = "Accuracy level", InitParameters = new object[] {90, 0, 100},
            GroupBox = "Accuracy", TabPage = "General", Description = @"Set the accuracy level of the speech recognition. 
                Above this level the detected words will be forwarded to the engine.
                Accuracy value is in percent.", CSSStyle = "margin-right: 200px;")]
        public double AccuracyLevel { get; set; }

        #endregion

        public OzConfigOfSpeechToText_Windows()
        {
            // Defaults to 40. OzSpeechToText_Windows multiplies recognizer confidence by 100 and
            // forwards a word only when the result is strictly above this value, so 0.45 passes
            // and 0.40 does not.
            AccuracyLevel = 40;
        }
    }
}
