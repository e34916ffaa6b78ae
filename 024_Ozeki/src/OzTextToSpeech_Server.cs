using System.Collections.Concurrent;
using NAudio.Wave;
using Ozeki.Ext.AI;
using Ozeki.Media;

namespace Ozeki
{
    /// <summary>
    /// Speaks text one item at a time: the model turns each queued string into an audio file, and
    /// that file is played.
    /// </summary>
    public class OzTextToSpeech_Server : IOzSpeakerAudioQueue_Handler
    {
        public OzAIModel Model;
        public OzConf_TextToSpeech_Server Config;

        private ConcurrentDictionary<string, string> _textSavedAsFile;


        private Speaker configuredSpeaker;

        public OzLogSource LogSource { get; set; }

        public OzTextToSpeech_Server()
        {
        }

        protected bool PlaySound(string filePath, string to = "")
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (!File.Exists(filePath))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not find audio file to play '" + filePath + "'.");
                return false;
            }

#if WINMM
            while (speaker.PlaybackState != NAudio.Wave.PlaybackState.Stopped)
            {
                Thread.Sleep(50);
            }

            // The previous file has finished playing, so its reader is released here.
            reader?.Dispose();
            reader = new AudioFileReader(filePath);
            speaker.Init(reader);
            speaker.Play();
#endif

            return true;
        }


        public void QueueAudio(string absolutePath, string toAddress = "")
        {
        }


        private void setupSpeaker()
        {
#if WINMM
            speaker = new WaveOutEvent();
#endif
        }

        public bool DeleteAfterPlayback
        {
            get
            {
                if (Config == null)
                {
                    return false;
                }


                return Config.DeleteAfterPlayback;
            }
        }

        public void SendComplete()
        {
        }

        public event EventHandler<OzEventArgs<string>> OnAudioPlaybackCompleted;

        public void CallOnAudioPlaybackCompleted(string path)
        {
            OnAudioPlaybackCompleted.Raise(this, new OzEventArgs<string>(path));
        }

        /// <summary>
        /// New configurations start with the ID of the current default output device.
        /// </summary>
        public static OzConf_TextToSpeech_Server GetDefaultConf()
        {
            var conf = new OzConf_TextToSpeech_Server();

            var speaker = Speaker.GetDefaultDevice();
            conf.AudioDevice = speaker?.DeviceInfo.DeviceID;

            return conf;
        }

        /// <summary>
        /// Empty or no longer present device IDs fall back to the default device.
        /// </summary>
        private void setupConfiguredSpeaker()
        {
            var savedDevice = Config.AudioDevice;

            if (string.IsNullOrEmpty(savedDevice))
            {
                configuredSpeaker = Speaker.GetDefaultDevice();
                return;
            }

            var foundDeviceInfo = Speaker.GetDevices().FirstOrDefault(x => x.DeviceID == savedDevice);
            if (foundDeviceInfo == null)
            {
                configuredSpeaker = Speaker.GetDefaultDevice();
                return;
            }

            configuredSpeaker = Speaker.GetDevice(foundDeviceInfo);
        }


#if WINMM
        private WaveOutEvent speaker;
        private AudioFileReader reader;
#endif
        private List<string> _textQueue;
        private bool _isSavingToFile;

        /// <summary>
        /// Returns false before Start. It also returns false while another item is being converted,
        /// but then the text is still queued and the running loop picks it up.
        /// </summary>
        public bool Say(string text)
        {
            if (_textQueue == null)
            {
                return false;
            }

            lock (_textQueue)
            {
                _textQueue.Add(text);
            }

            if (_isSavingToFile)
            {
                return false;

            }

            SaveNext();

            return true;
        }

        /// <summary>
        /// SaveNext and saveIntoFile call each other until the queue is empty, so a long queue is
        /// drained by one call chain.
        /// </summary>
        private void SaveNext()
        {
            if (_textQueue == null || _textQueue.Count == 0)
            {
                _isSavingToFile = false;
                return;
            }

            var nextText = string.Empty;
            // The count is checked again under the lock because the earlier check ran without it.
            lock (_textQueue)
            {
                if (_textQueue.Count == 0)
                {
                    return;
                }

                if (string.IsNullOrEmpty(nextText))
                {
                    nextText = _textQueue[0];
                    _textQueue.RemoveAt(0);
                }
            }
            
            saveIntoFile(nextText);
        }

        private void saveIntoFile(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                _isSavingToFile = false;
                return;
            }   

            // Set before the model call so concurrent Say calls only add to the queue.
            _isSavingToFile = true;

            var msg = new OzMessage();
            msg.Text = text;

            // A failed conversion drops this item and moves on to the next one.
            if (!Model.In(msg, new OzChatHistory(), out OzMessage outMsg, out string err))
            {
                SaveNext();
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Trace, "<~~~", text, false, false);

            // The model's reply text is taken as the path of the produced audio file; a missing
            // file is skipped.
            var filePath = outMsg.Text;

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                PlaySound(filePath);
            }

            SaveNext();
        }

        public bool Start(out string error)
        {
            // The queue is created only after the model starts, so Say keeps returning false after
            // a failed start.
            if (!Model.Start(out error))
            {
                error = "Could not start text to speech model. " + Model.ToString() + ". " + error;
                return false;
            }


            setupSayer();
            error = "";
            return true;
        }

        private void setupSayer()
        {

            _textQueue = new List<string>();
            _isSavingToFile = false;

            setupConfiguredSpeaker();
            setupSpeaker();
        }

        /// <summary>
        /// Only discards pending text; a conversion or playback in progress is not interrupted.
        /// </summary>
        public void Stop()
        {
            if (_textQueue != null)
            {
                _textQueue.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
