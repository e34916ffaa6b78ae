using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;

namespace Ozeki.Media
{
    /// <summary>
    /// Default Text-To-Speech engine for .Net Framework
    /// </summary>
    public class DefaultTextToSpeech : ITextToSpeech
    {
        private string _path;

        /// <summary>
        /// Name of the default text-to-speech engine
        /// </summary>
        public const string InnerName = "Default";

        private readonly SpeechSynthesizer speech;
        /// <summary>
        /// Built once from the constructor format and reused for every stream output.
        /// </summary>
        private readonly SpeechAudioFormatInfo format;

        /// <summary>
        /// Gets the name of the text-to-speech engine
        /// </summary>
        public string Name { get { return InnerName; } }

        /// <summary>
        /// Gets or sets the text-to-speech engine rate
        /// </summary>
        public int Rate { get { return speech.Rate; } set { speech.Rate = value; } }

        /// <summary>
        /// Gets the current voice
        /// </summary>
        public string Voice { get { return speech.Voice.Name; } }

        /// <summary>
        /// Gets the audio format
        /// </summary>
        public AudioFormat Format { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="Ozeki.Media.DefaultTextToSpeech"/>.
        /// </summary>
        /// <param name="mediaFormat">The audio file's format</param>
        public DefaultTextToSpeech(AudioFormat mediaFormat)
        {
            Format = mediaFormat;
            speech = new SpeechSynthesizer();

            speech.SpeakProgress += Speech_SpeakProgress;
            speech.SpeakCompleted += Speech_SpeakCompleted;

            format = new SpeechAudioFormatInfo(
                mediaFormat.SampleRate,
                (AudioBitsPerSample)mediaFormat.BitRate,
                (AudioChannel)mediaFormat.Channels);
        }

        /// <summary>
        /// Converts to speech the provided text
        /// </summary>
        /// <param name="text">The input text</param>
        /// <returns>A stream of sound</returns>
        public Stream Speak(string text)
        {
            var streamSound = new MemoryStream();

            // Each call writes to a fresh MemoryStream; the caller owns it and must dispose it.
            speech.SetOutputToAudioStream(streamSound, format);
            // The synchronous Speak blocks until the whole text is rendered.
            speech.Speak(text);
            
            // Rewound so the caller reads from the start, not from the end of the written audio.
            streamSound.Position = 0;
            return streamSound;
        }

        /// <summary>
        /// Converts provided text into sound and saves as wav
        /// </summary>
        /// <param name="text">The input text</param>
        /// <param name="path">Path</param>
        public void SpeakAsyncIntoWavFile(string text, string path)
        {
            // Stored for the completion event; another call before completion replaces the path
            // that gets reported.
            _path = path;
            speech.SetOutputToWaveFile(path);
            speech.SpeakAsync(text);
        }

        private void Speech_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {
            SpeakPositionChangedEventArgs args = new SpeakPositionChangedEventArgs(e.CharacterPosition);
            CallOnSpeakProgress(args);
        }

        private void Speech_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            speech.SetOutputToNull();
            // Raised as a Created event for the target file, whether the synthesis finished or was
            // cancelled.
            FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(_path), Path.GetFileName(_path));
            CallOnSpeakCompleted(args);
        }

        /// <summary>
        /// Occurs, when the speak is completed
        /// </summary>
        public event EventHandler<FileSystemEventArgs> OnSpeakCompleted;

        private void CallOnSpeakCompleted(FileSystemEventArgs args)
        {
            EventHandler<FileSystemEventArgs> handler = OnSpeakCompleted;
            if (handler != null)
            {
                // Exceptions from subscribers are swallowed so they cannot escape into the
                // synthesizer's event thread.
                try
                {
                    handler(this, args);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Occurs, when the speak is progressing
        /// </summary>
        public event EventHandler<SpeakPositionChangedEventArgs> OnSpeakProgress;

        private void CallOnSpeakProgress(SpeakPositionChangedEventArgs args)
        {
            EventHandler<SpeakPositionChangedEventArgs> handler = OnSpeakProgress;
            if (handler != null)
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Gets all available voices
        /// </summary>
        /// <returns>A list of voices</returns>
        public List<VoiceInfo> GetAvailableVoices()
        {
            var list = new List<VoiceInfo>();
            try
            {
                // Any failure gives an empty list instead of an exception.
                var voices = speech.GetInstalledVoices();
                foreach (var voice in voices)
                {
                    list.Add(new VoiceInfo(voice.VoiceInfo.Culture.ToString(), voice.VoiceInfo.Name));
                }
            }
            catch (Exception)
            { }
            return list;
        }

        /// <summary>
        /// Changes voice
        /// </summary>
        /// <param name="name">Name of the voice. If the param. is not defined the is changed to the first one</param>
        /// <returns>Returns true when the voice is changed correctly, otherwise false</returns>
        public bool ChangeVoice(string name)
        {
            return ChangeLanguage(null, name);
        }

        /// <summary>
        /// Changes language
        /// </summary>
        /// <param name="language">Name of the language</param>
        /// <returns>Returns true when the language is changed correctly, otherwise false</returns>
        public bool ChangeLanguage(string language)
        {
            return ChangeLanguage(language, null);
        }

        /// <summary>
        /// Changes voice and language
        /// </summary>
        /// <param name="language">Name of the language</param>
        /// <param name="name">Name of the voice</param>
        /// <returns>Returns true when the language and name are changed correctly, otherwise false</returns>
        public bool ChangeLanguage(string language, string name)
        {
            try
            {
                // Culture must match exactly, ignoring case, while the name needs only to contain
                // the text; a null filter matches all, and the first match wins.
                var installedVoice = speech.GetInstalledVoices()
                    ?.Where(item => language == null || item.VoiceInfo.Culture.ToString().ToLower() == language.ToLower())
                    ?.Where(item => name == null || item.VoiceInfo.Name.ToLower().Contains(name.ToLower()))
                    ?.FirstOrDefault();

                if (installedVoice == null) return false;
                // The voice is selected by its full installed name, not by the partial name given.
                speech.SelectVoice(installedVoice.VoiceInfo.Name);
                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        public void Dispose()
        {
            speech.Dispose();
        }

        /// <summary>
        /// If output is not defined, use it to set the output to Null
        /// </summary>
        public void SetOutputToNull()
        {
            speech.SetOutputToNull();
        }
    }
}
