/*
 * Holds the input of the telephone test form: the phone number to call, checked by the phone
 * number validator, and a text to speech audio whose file path the test panel sends. Its form
 * names Number and Audio are the ones the panel marks as required.
 */
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("Text to speech")]
    [OzA_FormHeader(ButtonType = OzButtonSet.None, DescriptionLabel = "Please create an audio file using text to speech, and enter the phone number to call.")]
    public class OzekiTelephone_TestData : OzContent
    {
        #region Attribs

        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
        [OzA_List("Number", Type = typeof(OzGPC_Label_PhoneNumber))]
        [OzA_Form("Number", Type = typeof(OzGPC_PhoneNumberEditor), GroupBox = "Phone settings", Label = "Number to call", CSSStyle = "display: flex", Popup = "Please provide the phone number you wish to call to perform the test.")]
        public string NumberToCall { get; set; }

        [OzA_Form("Audio", GroupBox = "Text to speech", Label="", Type = typeof(OzGPC_AudioTextToSpeech))]
        public OzTextToSpeechDetails AudioToPlay { get; set; }

        #endregion
    }
}
