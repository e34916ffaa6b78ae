using Microsoft.Speech.Synthesis;
using Ozeki.Core;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TxtS = Ozeki.Media.TextToSpeech;

namespace Ozeki
{
    /// <summary>
    /// An A_audio File class to support with a windows text to speech feature. 
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Text to speech", ShortName = "Text to Speech")]
    [OzA_Icon(Big_icon, Mini16x16 = Mini_icon)]
    [DataContract(Name = "OzAudioFile_TextToSpeech", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the text you wish to convert into speech, then click on the 'Convert text to speech' button.")]
    [XmlType("TTSAudioFile")]
    public class OzAudioFile_TextToSpeech : OzAudioFile
    {
        public const string Big_icon = "OzAudioFile_TextToSpeech.svg";

        public const string Mini_icon = "OzAudioFile_TextToSpeechMini.png";

        /// <summary>
        /// The save directory
        /// </summary>
        public string SaveDir { get; set; }


        [OzA_Validator(typeof(OzValidator_Extension), Parameters = new object[] { ".wav" })]
        [DataMember]
        [OzA_Form("AudioFile", Label = "Audio file", GroupBox = "Text to speech", TabPage = "General", Type = typeof(OzGPC_AudioTextToSpeech), LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%")]
        public OzTextToSpeechDetails Details { get; set; }

        /// <summary>
        /// Download link of field
        /// </summary>
        [OzA_List("Download", Type = typeof(OzGPC_Downloadlink))]
        public override string AbsolutePath
        {
            get
            {
                // Details is assumed non-null here, while the setter ignores writes when it is
                // null.
                return Details.AbsolutePath;
            }
            set
            {
                if (Details == null)
                {
                    return;
                }
                Details.AbsolutePath = value;
            }
        }

        /// <summary>
        /// Speed of the playback.
        /// </summary>
        [DataMember]
        public int SpeechSpeed { get; set; }


        /// <summary>
        /// The text to speecher.
        /// </summary>
        TxtS _txts;

        /// <summary>
        /// The text to speech engine.
        /// </summary>
        Ozeki.Media.ITextToSpeech engine;

        /// <summary>
        /// Default constructor
        /// </summary>
        public OzAudioFile_TextToSpeech() : this("Uploads")
        {
        }

        /// <summary>
        /// Constructor with custom directory
        /// </summary>
        /// <param name="saveDir">the uploading directory</param>
        public OzAudioFile_TextToSpeech(string saveDir = "Uploads")
        {
            Details = new OzTextToSpeechDetails();
            SaveDir = saveDir;
            _txts = SpeechFactory.CreateTextToSpeech();
            // SpeechSpeed is still its default 0 at this point, so the initial rate is the
            // platform's normal rate.
            _txts.Rate = SpeechSpeed;
        }


        /// <summary>
        /// Convert the given text to audio.
        /// </summary>
        /// <param name="text">the text</param>
        /// <param name="info">the voice info</param>
        public void ConvertToAudio(string text, Ozeki.Media.VoiceInfo info)
        {

            Details.Voice = info;
            Details.Text = text;

            // Name uses month, day, 12-hour hour and minute plus four random characters, e.g.
            // txt-03150342-Ab3x.wav; the random part keeps conversions within the same minute
            // apart.
            string fileName = $"txt-{DateTime.Now.ToString("MMddhhmm")}-{CyneTraStrings.RandomString(4)}.wav";
            AbsolutePath = System.IO.Path.Combine(ZenbeNex.DataDir, SaveDir, fileName);
            ZenbeNex.CreateDirIfNe(System.IO.Path.Combine(ZenbeNex.DataDir, SaveDir));


            // Detaches the previous engine and releases its output file before new handlers are
            // attached, so repeated conversions do not raise duplicate events.
            UnSubscribeEngine();

            if (Details.Voice != null)
            {
                _txts.ChangeLanguage(Details.Voice.Language, Details.Voice.Name);
            }

            _txts.Rate = SpeechSpeed;

            // The engine is fetched after the voice change so the subscriptions go to the engine
            // that will speak.
            engine = _txts.GetCurrentEngine();

            engine.OnSpeakCompleted += _txts_OnSpeakIntoWavFileCompleted;
            engine.OnSpeakProgress += _txts_OnSpeakIntoWavFileProgress;
            engine.SpeakAsyncIntoWavFile(text, AbsolutePath);
        }

        /// <summary>
        /// Progress changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _txts_OnSpeakIntoWavFileProgress(object sender, Ozeki.Media.SpeakPositionChangedEventArgs e)
        {
            CallOnWavFileProgress(e);
        }

        /// <summary>
        /// Helper method to unsubscribe from the engine events.
        /// </summary>
        void UnSubscribeEngine()
        {
            if (engine == null)
            {
                return;
            }
            engine.SetOutputToNull();
            engine.OnSpeakCompleted -= _txts_OnSpeakIntoWavFileCompleted;
            engine.OnSpeakProgress -= _txts_OnSpeakIntoWavFileProgress;
        }

        /// <summary>
        /// Speak completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _txts_OnSpeakIntoWavFileCompleted(object sender, System.IO.FileSystemEventArgs e)
        {
            // Unsubscribing here also sets the output to null, which closes the WAV file before
            // listeners use it.
            UnSubscribeEngine();

            // Takes the path reported by the engine, rebuilt from directory and file name.
            AbsolutePath = e.FullPath;
            FileUploadEventArgs uploadEventArgs = new FileUploadEventArgs(e.FullPath, e.Name);
            CallOnWavFileUploaded(uploadEventArgs);
        }


        /// <summary>
        /// The Event that is raised when the file is fully uploaded.
        /// </summary>
        public event EventHandler<FileUploadEventArgs> OnWavFileUploaded;

        void CallOnWavFileUploaded(FileUploadEventArgs args)
        {
            // Listener errors are logged, yet the success message below is written either way.
            OnWavFileUploaded?.Raise(this, args, exp =>
            {
                OzLoggerAdvanced.LogException(ZenbeNex.LogSourceFileManager, exp, $"Could not handle OnWavFileUploaded event ");
            });
            OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Info, "The text to speech converting was successful");

        }

        /// <summary>
        /// Event that is raised when the T2S in progress
        /// </summary>
        public event EventHandler<Ozeki.Media.SpeakPositionChangedEventArgs> OnWavFileProgress;

        /// <summary>
        /// Calls the event.
        /// </summary>
        /// <param name="args"></param>
        void CallOnWavFileProgress(Ozeki.Media.SpeakPositionChangedEventArgs args)
        {

            try
            {
                OnWavFileProgress?.Raise(this, args);
            }
            catch
            {

            }
        }


        /// <summary>
        /// Inherited method to create tags from the file.
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> ToTags()
        {
            Dictionary<string, string> tags = base.ToTags();

            // Without text no TTS tags are added, even when a voice is set.
            if (string.IsNullOrEmpty(Details.Text))
            {
                return tags;
            }

            if (tags == null)
            {
                tags = new Dictionary<string, string>();
            }
            // Dictionary.Add throws if the base tags already hold these keys.
            tags.Add("TTS", Details.Text);
            if (Details.Voice != null)
            {
                tags.Add("VoiceLanguage", Details.Voice.Language);
                tags.Add("VoiceName", Details.Voice.Name);
            }

            return tags;
        }

        /// <summary>
        /// Dispose method to class.
        /// </summary>
        protected override void SafeDispose()
        {
            // Unsubscribing first stops completion events during disposal.
            UnSubscribeEngine();

            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }

            if (_txts != null)
            {
                _txts.Dispose();
                _txts = null;
            }

            base.SafeDispose();
        }
    }
}
