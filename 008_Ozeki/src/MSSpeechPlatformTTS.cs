using Microsoft.Speech.AudioFormat;
using Microsoft.Speech.Synthesis;
using Ozeki.Core;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.IO;
using ITTS = Ozeki.Media.ITextToSpeech;

namespace Ozeki
{
    /// <summary>
    /// Represents a the text to speech functionality that is provided by windows itself.
    /// </summary>
    public class MSSpeechPlatformTTS : ITTS
    {
        /// <summary>
        /// One synthesizer per instance; output target and events are switched on it for each call.
        /// </summary>
        SpeechSynthesizer _speech;
        SpeechAudioFormatInfo _format;
        string _path;
        public MSSpeechPlatformTTS()
                : this(new AudioFormat())
        {
        }

        public AudioFormat Format { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MSSpeechPlatformTTS(AudioFormat audioFormat)
        {
            _speech = new SpeechSynthesizer();
            _speech.SpeakProgress += Speech_SpeakProgress;
            _speech.SpeakCompleted += Speech_SpeakCompleted;
            // The platform format is built once from the given AudioFormat; the bit and channel
            // values are cast directly, so they must match the platform enums.
            _format = new SpeechAudioFormatInfo(
                   audioFormat.SampleRate,
                   (AudioBitsPerSample)audioFormat.BitRate,
                   (Microsoft.Speech.AudioFormat.AudioChannel)audioFormat.Channels);
            this.Format = audioFormat;
        }

        /// <summary>
        /// Event raised when the speak is finished.
        /// </summary>
        public event EventHandler<System.IO.FileSystemEventArgs> OnSpeakCompleted;

        /// <summary>
        /// Calling the Speak completed event.
        /// </summary>
        /// <param name="args"></param>
        private void CallOnSpeakCompleted(FileSystemEventArgs args)
        {

            // Subscriber exceptions are swallowed so a failing listener cannot break the
            // synthesizer's completion callback.
            try
            {
                OnSpeakCompleted?.Raise(this, args);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Event raised when speaking progress detected.
        /// </summary>
        public event EventHandler<Ozeki.Media.SpeakPositionChangedEventArgs> OnSpeakProgress;

        /// <summary>
        /// Calling the event of SpeakProgress.
        /// </summary>
        /// <param name="args"></param>
        private void CallOnSpeakProgress(Ozeki.Media.SpeakPositionChangedEventArgs args)
        {
            try
            {
                OnSpeakProgress?.Raise(this, args);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// OnSpeakProgress event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Speech_SpeakProgress(object sender, Microsoft.Speech.Synthesis.SpeakProgressEventArgs e)
        {
            // CharacterPosition is the offset into the spoken text, passed on unchanged as the
            // progress position.
            Ozeki.Media.SpeakPositionChangedEventArgs eventArgs =
                new Ozeki.Media.SpeakPositionChangedEventArgs(e.CharacterPosition);
            CallOnSpeakProgress(eventArgs);
        }

        /// <summary>
        /// OnSpeakCompleted event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Speech_SpeakCompleted(object sender, Microsoft.Speech.Synthesis.SpeakCompletedEventArgs e)
        {
            // Completion is reported as a file-created event for the last path passed to
            // SpeakAsyncIntoWavFile, whether or not speaking succeeded or was cancelled.
            FileSystemEventArgs eventArgs = new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Created, Path.GetDirectoryName(_path), Path.GetFileName(_path));
            CallOnSpeakCompleted(eventArgs);
        }

        /// <summary>
        /// Getter the name of the text to speech provider.
        /// </summary>
        public string Name
        {
            get
            {
                return "MSSpeechPlatform";
            }
        }


        /// <summary>
        /// Getter/Setter the rate of the speaking.
        /// </summary>
        public int Rate
        {
            get { return _speech.Rate; }
            set { _speech.Rate = value; }
        }

        /// <summary>
        /// Getter the current voice name. 
        /// </summary>
        public string Voice
        {
            get { return _speech.Voice.Name; }
        }

        /// <summary>
        /// Changes the voice
        /// </summary>
        /// <param name="voice"></param>
        /// <returns></returns>
        public bool ChangeVoice(string voice)
        {
            try
            {
                // A voice name that is not installed throws; it is logged and reported as false
                // instead.
                _speech.SelectVoice(voice);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ChangeVoice method with 1 parameter had error: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Chanes the language.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool ChangeLanguage(string language)
        {
            try
            {
                // The first installed voice whose culture name matches the language string is
                // selected.
                foreach (InstalledVoice IV in _speech.GetInstalledVoices())
                {
                    if (IV.VoiceInfo.Culture.ToString().Equals(language))
                    {
                        _speech.SelectVoice(IV.VoiceInfo.Name);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ChangeLanguage method with 1 parameter had error: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Changes the language and voice.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ChangeLanguage(string language, string name)
        {
            try
            {
                foreach (InstalledVoice IV in _speech.GetInstalledVoices())
                {
                    Console.WriteLine(IV.VoiceInfo.Culture.ToString());
                    // Compares against culture names such as "en-US"; the first installed voice
                    // with that culture triggers selecting the given name, not that voice.
                    if (IV.VoiceInfo.Culture.ToString().Equals(language))
                    {
                        _speech.SelectVoice(name);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ChangeLanguage method with 2 parameters had error: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Speak method to the given text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public Stream Speak(string text)
        {
            MemoryStream mStream = new MemoryStream();
            // Output is redirected to the memory stream, which stays the synthesizer's target
            // until the next output change.
            _speech.SetOutputToAudioStream(mStream, _format);
            _speech.Speak(text);
            // Rewound so callers read the audio from the start; Speak is synchronous, so the
            // stream is complete here.
            mStream.Position = 0;
            return mStream;
        }

        public virtual void Dispose()
        {
            if (_speech != null)
            {
                _speech.SpeakProgress -= Speech_SpeakProgress;
                _speech.SpeakCompleted -= Speech_SpeakCompleted;
            }
            _speech.Dispose();
        }

        /// <summary>
        /// Speak asynchronously the given text in to a wav file.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="path"></param>
        public void SpeakAsyncIntoWavFile(string text, string path)
        {
            // Stored for the completion event, which builds its file name from this path.
            _path = path;
            _speech.SetOutputToWaveFile(path);
            // Returns at once; the file is complete only when SpeakCompleted fires.
            _speech.SpeakAsync(text);
        }

        List<VoiceInfo> ITTS.GetAvailableVoices()
        {
            List<VoiceInfo> voices = new List<VoiceInfo>();

            try
            {
                foreach (InstalledVoice IV in _speech.GetInstalledVoices())
                {
                    // Each voice is reduced to its culture name and voice name, the pair the
                    // selectors match on.
                    VoiceInfo voice = new VoiceInfo(IV.VoiceInfo.Culture.ToString(), IV.VoiceInfo.Name);
                    voices.Add(voice);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("List exception: {0}", ex.Message);
            }
            return voices;
        }

        /// <summary>
        /// Releases the wave file target so the file can be read or deleted.
        /// </summary>
        public void SetOutputToNull()
        {
            _speech.SetOutputToNull();
        }
    }
}
