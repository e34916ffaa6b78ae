/*
 * Reads a text aloud on a speaker whenever a message passes through this routing modifier. The
 * text template may contain $recipient, $originator and $messagedata, which are filled in from
 * each message. init builds a chain that connects a speech engine, set to the chosen voice, to the
 * chosen playback device. Changing the device or the voice clears the initialized flag so the next
 * init rebuilds the chain, and SafeDispose releases all three parts.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;

// ReSharper disable once CheckNamespace
namespace Ozeki
{
    [OzA_NiceTypeName("Text to speech")]
    [OzA_Icon("OzText2SpeechWindows.svg")]
    [OzA_Description("Reads out a text when a message passes through this modifier.")]
    [OzA_FormHeader(DescriptionLabel = "Reads out a text when a message passes through this modifier.")]
    [DataContract(Namespace = "Ozeki", Name = "OzRoutingModifier_TextToSpeech")]
    public class OzRoutingModifier_TextToSpeech : OzRoutingModifier
    {
        /// <summary>
        /// Set to false whenever the device or the voice changes; init rebuilds the whole chain
        /// only while this is false.
        /// </summary>
        private bool _isInitialized;
        private MediaConnector _mediaConnector;
        private Speaker _playbackDevice;
        private TextToSpeech _textToSpeech;
        private string _playbackDeviceId;
        private VoiceInfo _voice;

        #region Attribs

        [DataMember]
        [OzA_Form("PlaybackDeviceId", Label = "Playback device", LabelPosition = OzA.LabelPosition.Before,
            Description = "Select the playback device.", Type = typeof(OzGPC_AudioDeviceSelector),
            TabPage = "General", GroupBox = "Text to speech")]
        public string PlaybackDeviceId
        {
            get { return _playbackDeviceId; }
            set
            {
                _playbackDeviceId = value;
                _isInitialized = false;
            }
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Text", Label = "Text", LabelPosition = OzA.LabelPosition.Before,
            Description =
                "Type the text to use for audio conversions.",
            Popup =
                "Keywords:<br><b>$recipient</b> - recipient address of the message<br><b>$originator</b> - sender address of the message<br><b>$messagedata</b> - content of the message",
            Type = typeof(OzGPC_TextArea), InitParameters = new object[] {"", "", "", 3, 35},
            TabPage = "General", GroupBox = "Text to speech")]
        public string Text { get; set; }

        [DataMember]
        [OzA_Form("Voice", Label = "Voice", LabelPosition = OzA.LabelPosition.Before,
            Description = "Select the voice to use for text to speech conversions.",
            Popup = "Voice packages can be installed in the base operating system.",
            Type = typeof(OzGPC_ComboVoiceSelector), TabPage = "General", GroupBox = "Text to speech")]
        public VoiceInfo Voice
        {
            get { return _voice; }
            set
            {
                _voice = value;
                _isInitialized = false;
            }
        }

        #endregion

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);

            // Only newly created modifiers get the default template; loaded ones keep their stored
            // text.
            if (createAction == OzCreateAction.Created)
                Text = "Message received: $messagedata";
        }

        public override bool ShouldApply()
        {
            return true;
        }

        protected override string GetName()
        {
            // Builds the display name from a shortened Text. When that comes back empty, for
            // example because Text is empty, a fixed phrase stands in.
            string txt = CyneTraStrings.GetFrontWithDots(Text, 40);
            if (string.IsNullOrEmpty(txt))
                txt = "Message received";

            return "Reads out the text '" + txt + "' when a message passes through this modifier.";
        }

        private bool init()
        {
            if (_isInitialized)
                return true;

            // The old connector, device and engine are released first, so a rebuild after a device
            // or voice change leaves no previous chain running.
            disposeMediaConnector();
            disposePlaybackDevice();
            disposeTextToSpeech();

            _playbackDevice = getPlaybackDevice();

            // When no device is found the flag stays false, so the next call tries again from
            // scratch.
            if (_playbackDevice == null)
                return false;

            // Stores the ID of the device actually opened, which is the default device when the
            // configured ID was empty or unknown. The field is written directly so the property
            // setter does not clear the flag again.
            _playbackDeviceId = _playbackDevice.DeviceInfo.DeviceID;

            _textToSpeech = new TextToSpeech();
            // Without a chosen voice, the engine keeps its default language.
            if (_voice != null)
                _textToSpeech.ChangeLanguage(_voice.Language, _voice.Name);

            _mediaConnector = new MediaConnector();
            _mediaConnector.Connect(_textToSpeech, _playbackDevice);

            // Started with this modifier as owner; disposePlaybackDevice releases it with the same
            // owner.
            _playbackDevice.StartManaged(this);

            _isInitialized = true;
            return true;
        }

        private string getText(OzMessage message)
        {
            string txt = Text;

            if (string.IsNullOrEmpty(txt))
                return "Message received";

            // Message data is substituted last, so keywords typed inside the message text itself
            // stay as written. For example, 'From $originator: $messagedata' with sender 123 and
            // text 'hi' gives 'From 123: hi'.
            txt = txt.Replace("$recipient", message.ToAddress);
            txt = txt.Replace("$originator", message.FromAddress);
            txt = txt.Replace("$messagedata", message.Text);

            return txt;
        }

        private Speaker getPlaybackDevice()
        {
            // An empty ID, or one no longer among the listed devices, falls back to the system
            // default speaker.
            if (string.IsNullOrEmpty(_playbackDeviceId))
                return Speaker.GetDefaultDevice();

            var device =
                Speaker.GetDevices().FirstOrDefault(d => d.DeviceID == _playbackDeviceId);

            if (device == null)
                return Speaker.GetDefaultDevice();

            return Speaker.GetDevice(device);
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();

            disposeMediaConnector();
            disposePlaybackDevice();
            disposeTextToSpeech();
        }

        private void disposeMediaConnector()
        {
            if (_mediaConnector == null)
                return;

            _mediaConnector.Dispose();
            _mediaConnector = null;
        }

        private void disposePlaybackDevice()
        {
            if (_playbackDevice == null)
                return;

            _playbackDevice.DisposeManaged(this);
            _playbackDevice = null;
        }

        private void disposeTextToSpeech()
        {
            if (_textToSpeech == null)
                return;

            _textToSpeech.Dispose();
            _textToSpeech = null;
        }
    }
}
