/*
 * Persisted text-to-speech settings: the voice, whether played audio files are deleted, and the
 * output device ID.
 */
using System.Runtime.Serialization;
using Ozeki.Media;

namespace Ozeki
{
    [DataContract(Name = "OzConf_TextToSpeech_Server", Namespace = "Ozeki")]
    public class OzConf_TextToSpeech_Server : OzConf
    {
        /// <summary>
        /// Carries a not-empty validator, so an empty voice counts as invalid.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(nameof(Voice), Label = "Voice", Type = typeof(OzGPC_ComboVoiceSelector), Order = 40,
            GroupBox = "Speech", TabPage = "Audio", LabelPosition = OzA.LabelPosition.After,
            Description = "Please select the voice you wish to use for text to speech conversions.",
            CSSStyle = "width: 285px;",
            Popup = "Voice packages can be installed in your base Operating System.")]
        public VoiceInfo Voice { get; set; }


        /// <summary>
        /// Read through OzTextToSpeech_Server.DeleteAfterPlayback, which reports false when no
        /// config is set.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(DeleteAfterPlayback), Label = "", LabelPosition = OzA.LabelPosition.After,
            After = "<b>Delete audio file after playback</b>", GroupBox = "Play sound", TabPage = "Audio", Order = 41,
            Description = "Delete the audio file when successfully played to save disk space.",
            Popup = "When checked, the audio file will be deleted after the playback is completed.")]
        public virtual bool DeleteAfterPlayback { get; set; }


        /// <summary>
        /// Holds a device ID, not a name. New configs get the default device's ID, and an empty or
        /// unknown ID falls back to the default device when the server starts.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(AudioDevice), Label = "Please select an audio device for the sound", TabPage = "Audio",
            Order = 42,
            LabelPosition = OzA.LabelPosition.After,
            Description = "Please select the speaker device to play audio",
            GroupBox = "Speaker",
            CSSStyle = "margin-bottom: 5px;",
            Type = typeof(OzGPC_AudioDeviceSelector))]
        public string AudioDevice { get; set; }
    }
}
