// Stand-in for the absent media SDK's text-to-speech interfaces, and for the default engine of
// 094's TextToSpeech (094's DefaultTextToSpeech speaks through Windows' System.Speech). Here the
// default engine runs espeak-ng (Debian package espeak-ng) and hands on its PCM in the asked format;
// without espeak-ng a text gives silence. A text is also spoken into a WAV file (the AI text-to-speech
// model's way).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ozeki.Media
{
    public interface ITextToSpeech : IDisposable
    {
        string Name { get; }
        int Rate { get; set; }
        string Voice { get; }
        Stream Speak(string text);
        List<VoiceInfo> GetAvailableVoices();
        bool ChangeLanguage(string language, string name);
        void SpeakAsyncIntoWavFile(string text, string path);
        void SetOutputToNull();
        event EventHandler<FileSystemEventArgs> OnSpeakCompleted;
    }

    public interface ITextToSpeechPlayback
    {
        void AddText(string text);
        void AddAndStartText(string text);
        bool ChangeLanguage(string language);
        bool ChangeVoice(string name);
        List<VoiceInfo> GetAvailableVoices();
    }

    public class DefaultTextToSpeech : ITextToSpeech
    {
        public const string InnerName = "Default";
        private readonly AudioFormat _format;
        private string _voice = "en";

        public DefaultTextToSpeech(AudioFormat mediaFormat)
        {
            _format = mediaFormat;
        }

        public string Name { get { return InnerName; } }
        public int Rate { get; set; }
        public string Voice { get { return _voice; } }

        /// <summary>The text as raw 16-bit PCM of the engine's format.</summary>
        public Stream Speak(string text)
        {
            var output = new MemoryStream();
            try
            {
                var start = new ProcessStartInfo("espeak-ng")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false
                };
                start.ArgumentList.Add("--stdout");
                start.ArgumentList.Add("-v");
                start.ArgumentList.Add(_voice);
                // espeak-ng's speed is words per minute (175 by default); Rate runs -10..10.
                start.ArgumentList.Add("-s");
                start.ArgumentList.Add((175 + Rate * 15).ToString());
                using var process = Process.Start(start);
                process.StandardInput.Write(text);
                process.StandardInput.Close();
                var wav = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(wav);
                process.WaitForExit();
                wav.Position = 0;
                using var reader = new NAudio.Wave.WaveFileReader(wav);
                var provider = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(
                    NAudio.Wave.WaveExtensionMethods.ToSampleProvider(reader), _format.SampleRate);
                var pcm = new NAudio.Wave.SampleProviders.SampleToWaveProvider16(provider);
                var buffer = new byte[4096];
                int read;
                while ((read = pcm.Read(buffer.AsSpan())) > 0)
                    output.Write(buffer, 0, read);
            }
            catch (Exception)
            {
                // No espeak-ng: half a second of silence stands for the text.
                output.Write(new byte[_format.SampleRate], 0, _format.SampleRate);
            }
            output.Position = 0;
            return output;
        }

        /// <summary>The text as a WAV file of the engine's format, written in the background; OnSpeakCompleted tells when it is there.</summary>
        public void SpeakAsyncIntoWavFile(string text, string path)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                using (var pcm = Speak(text))
                using (var writer = new NAudio.Wave.WaveFileWriter(path, new NAudio.Wave.WaveFormat(_format.SampleRate, 16, _format.Channels)))
                    pcm.CopyTo(writer);
                OnSpeakCompleted?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(path), Path.GetFileName(path)));
            });
        }

        /// <summary>The file output ends with each file; nothing stays open.</summary>
        public void SetOutputToNull() { }

        public event EventHandler<FileSystemEventArgs> OnSpeakCompleted;

        public List<VoiceInfo> GetAvailableVoices()
        {
            return new List<VoiceInfo> { new VoiceInfo(_voice, InnerName) };
        }

        public bool ChangeLanguage(string language, string name)
        {
            if (name != null && name != InnerName)
                return false;
            if (!string.IsNullOrEmpty(language))
                _voice = language;
            return true;
        }

        public void Dispose() { }
    }
}
