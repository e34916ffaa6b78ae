using Ozeki.Core;
using System;


namespace Ozeki
{
    /// <summary>
    /// Gui Primitives Control that represents a Text to Speech interface input 
    /// </summary>
    public class OzGPC_AudioTextToSpeech : OzGPC_AudioFileInput, IInput<OzTextToSpeechDetails>
    {
        #region GPCs

        /// <summary>
        /// Text area to enter the texts.
        /// </summary>
        public OzGPC_TextArea TxtArea;

        /// <summary>
        /// Convert to audio button
        /// </summary>
        OzGPC_Button _convertButton;

        /// <summary>
        /// Selector comboBox
        /// </summary>
        OzGPC_ComboVoiceSelector _comboBox;

        #endregion


        /// <summary>
        /// Save Directory
        /// </summary>
        string _saveDir;

        /// <summary>
        /// The loading overlay that helps with the progress bar
        /// </summary>
        OzGPC_LoadingOverlay _overlay;

        /// <summary>
        /// The text to speech audio
        /// </summary>
        OzAudioFile_TextToSpeech _audio;

        /// <summary>
        /// Backing field for text 2 speech GPC 
        /// </summary>
        public OzTextToSpeechDetails Value { get; set; }

        /// <summary>
        /// Constructor with preloaded TTS details
        /// </summary>
        /// <param name="details"></param>
        public OzGPC_AudioTextToSpeech(OzTextToSpeechDetails details) : this()
        {
            // Runs after the parameterless chain, so the controls, audio item and overlay already
            // exist and only Value is replaced.
            Value = details;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public OzGPC_AudioTextToSpeech() : this("Uploads")
        {
        }

        /// <summary>
        /// Constructor with custom directory
        /// </summary>
        public OzGPC_AudioTextToSpeech(string dir = "Uploads")
        {
            _saveDir = dir;
            TxtArea = new OzGPC_TextArea("TtsArea", "",
                "Please enter the text, you wish to convert to audio into this textbox, then click the 'Convert text to speech' button below.",
                6, 35, 340, true);

            _convertButton = new OzGPC_Button("Convert text to speech");
            _convertButton.JS.OnClick += _convertButton_OnClick;

            // The audio item is created with the same directory as this control, so converted
            // files land under the data dir in that folder.
            _audio = new OzAudioFile_TextToSpeech(_saveDir);
            _audio.OnWavFileProgress += _audio_OnWavFileProgress;
            _audio.OnWavFileUploaded += _audio_OnWavFileUploaded;

            // The overlay is added last so it stacks over the combo panel and text area while a
            // conversion runs.
            _overlay = new OzGPC_LoadingOverlay("Converting text to speech...");
            _overlay.CSS.Box.ZIndex = "1";
            _overlay.CSSUpdate();

            TxtArea.CSS.Box.Width = "98%";
            TxtArea.CSS.Box.MaxWidth = "100%";
            TxtArea.CSSUpdate();

            OzGPC comboPanel = createVoiceSelectorCombo();


            OzGPC_List listV = new OzGPC_List() { Orientation = OzListItemType.Vertical };
            listV.CSS.Background.Color = OzColor.LightGray;
            listV.CSS.Box.Padding = "5px";
            listV.CSSUpdate();

            listV.Add(TxtArea);
            listV.Add(_convertButton);

            Add(comboPanel);
            Add(listV);
            Add(_overlay);
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<OzTextToSpeechDetails>> OnInputValueChanged;

        /// <summary>
        /// Progress Percentage Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _audio_OnWavFileProgress(object sender, Ozeki.Media.SpeakPositionChangedEventArgs e)
        {
            // Position is a character offset in the text, which is why ProgressMax below is the
            // text length; for 200 characters, position 50 shows a quarter done.
            _overlay.Progress = e.Position;
        }

        /// <summary>
        /// Convert button clicked, lets convert the text!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _convertButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // IsNullOrWhiteSpace already covers null and empty, so blank input never starts a
            // conversion or shows the overlay.
            if (string.IsNullOrWhiteSpace(TxtArea.Value) || string.IsNullOrEmpty(TxtArea.Value))
            {
                return;
            }
            _overlay.ProgressMax = TxtArea.Value.Length;
            _overlay.Progress = 0;
            _overlay.ApplyOverlay();
            // The combo's Value can be null when the null option is chosen; the audio item then
            // skips the voice change and uses the engine's current voice.
            _audio.ConvertToAudio(TxtArea.Value, ((OzGPC_Input<Ozeki.Media.VoiceInfo>)_comboBox).Value);
            // Value is rebuilt only after the conversion has been started, and the upload handler
            // later writes AbsolutePath into this same object.
            Value = new OzTextToSpeechDetails();
            Value.Voice = ((OzGPC_Input<Ozeki.Media.VoiceInfo>)_comboBox).Value;
            Value.Text = TxtArea.Value;
        }

        /// <summary>
        /// Speaking completed, wav file uploaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _audio_OnWavFileUploaded(object sender, FileUploadEventArgs e)
        {
            // Value is assumed non-null here because the convert click sets it before speaking
            // finishes.
            Value.AbsolutePath = e.Path;
            AbsolutePath = e.Path;

            _overlay.RemoveOverlay();
            CallOnAudioFileChanged(Value);
        }

        /// <summary>
        /// Value changed event
        /// </summary>
        public new event EventHandler<OzEventArgs<OzTextToSpeechDetails>> OnAudioFileChanged;

        /// <summary>
        /// Calls the Input value changed event
        /// </summary>
        /// <param name="details"></param>
        private void CallOnAudioFileChanged(OzTextToSpeechDetails details)
        {
            // Raised only after a finished conversion, never on SetValue, so listeners see freshly
            // generated files only.
            OnAudioFileChanged?.Raise(this, new OzEventArgs<OzTextToSpeechDetails>(details));
        }

        /// <summary>
        /// Sets the Input object value
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(object value)
        {
            OzTextToSpeechDetails details = value as OzTextToSpeechDetails;
            // Details are applied only when they carry a path and a voice; anything else leaves
            // the control as it was.
            if (details != null && !string.IsNullOrEmpty(details.AbsolutePath) && details.Voice != null)
            {
                Value = details;
                AbsolutePath = details.AbsolutePath;
                _audio.AbsolutePath = details.AbsolutePath;
                // GetIndex returns 0 when the voice is not in the list, so an uninstalled voice
                // selects the first entry.
                _comboBox.SelectedIndex = _comboBox.GetIndex(details.Voice);
                TxtArea.Value = details.Text;

            }
        }

        /// <summary>
        /// Parses the GPC value to the text to speech details held in Value.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sender"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // An empty posted value or no converted details parses to an empty string; parsing
            // always reports success.
            if (string.IsNullOrEmpty(from) || Value == null)
            {
                to = "";
            }
            else
            {
                to = Value;
            }
            return true;
        }

        /// <summary>
        /// Creating the Combobox panel
        /// </summary>
        /// <returns></returns>
        OzGPC createVoiceSelectorCombo()
        {
            OzGPC_List list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal
            };
            OzGPC_Label langugageLabel = new OzGPC_Label("Language:");
            langugageLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            langugageLabel.CSSUpdate();

            _comboBox = new OzGPC_ComboVoiceSelector();

            _comboBox.CSS.Box.Width = "100%";
            _comboBox.CSS.Box.MaxWidth = "250px";

            _comboBox.CSSUpdate();

            // With fewer than two voices there is nothing to choose, so only the label is hidden
            // while the combo stays.
            if (_comboBox.VoiceList.Count < 2)
            {
                langugageLabel.Visibility = OzVisibility.Hidden;
            }

            list.Add(langugageLabel);
            list.Add(_comboBox);
            return list;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            // Disposed state is checked again inside the lock because another thread may have
            // finished disposing between the two checks.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                disposeConvertButton();

                // Handlers are detached before the audio item is disposed so a late speak event
                // cannot reach this control.
                disposeAudio();

                base.Dispose();
            }
        }

        private void disposeConvertButton()
        {
            if (_convertButton != null)
            {
                _convertButton.JS.OnClick -= _convertButton_OnClick;
                _convertButton.Dispose();
                _convertButton = null;
            }
        }

        private void disposeAudio()
        {
            if (_audio != null)
            {
                _audio.OnWavFileProgress -= _audio_OnWavFileProgress;
                _audio.OnWavFileUploaded -= _audio_OnWavFileUploaded;
                _audio.Dispose();
                _audio = null;
            }
        }
    }
}
