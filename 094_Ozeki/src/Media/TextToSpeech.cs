/*
 * Speaks queued texts by asking the selected engine, one of several registered by name, to render
 * each text into a stream that this wave playback then plays. AddText only queues, while
 * AddAndStartText, NextText and Start begin playback when idle. When a stream stops,
 * Stream_Stopped raises OnSpeakCompleted and moves on to the next text, or, with Loop set,
 * re-queues the last added text. The queue, the stream and the engine choice change under the base
 * Sync lock, which Start and NextText take reentrantly as they call each other.
 */
using Ozeki.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
#nullable enable
namespace Ozeki.Media
{
    public class TextToSpeech : WaveStreamPlayback, ITextToSpeechPlayback
    {
        private ConcurrentDictionary<string, ITextToSpeech> _ttsEngines;
        private ITextToSpeech? _tts;
        private string? _currentEngine;
        private Queue<string> _texts;
        /// <summary>
        /// Set first thing in Dispose, so that queueing methods reached from a late Stopped event
        /// return early.
        /// </summary>
        private bool underDisposing = false;
        /// <summary>
        /// Holds the most recently added text, which Loop replays; it is not necessarily the text
        /// that just finished.
        /// </summary>
        private string? text;
        public int Rate
        {
            get
            {
                lock (base.Sync)
                {
                    // With no engine selected, the rate reads as 0.
                    return _tts == null ? 0 : _tts.Rate;
                }
            }
            set
            {
                lock (base.Sync)
                {
                    int rate = value;
                    // The rate is clamped to -10..10, so 15 becomes 10. It is applied to every
                    // registered engine, so switching engines keeps the same rate.
                    rate = MathHelper.Clamp(rate, -10, 10);
                    foreach (ITextToSpeech ttsEngine in _ttsEngines.Values)
                    {
                        ttsEngine.Rate = rate;
                    }
                }
            }
        }

        public bool Loop { get; set; }

        public string Voice
        {
            get
            {
                lock (base.Sync)
                {
                    return _tts == null ? String.Empty : _tts.Voice;
                }
            }
        }

        public IEnumerable<string> Texts
        {
            get
            {
                lock (base.Sync)
                {
                    return _texts;
                }
            }
        }

        public TextToSpeech()
            : this(new AudioFormat())
        { }

        public TextToSpeech(AudioFormat format)
            : base(format.AsWaveFormat(), 20)
        {
            _ttsEngines = new ConcurrentDictionary<string, ITextToSpeech>();
            // If the default engine fails to construct, its exception is dropped and no engine is
            // registered, which leaves _tts null.
            try
            {
                // default text-to-speech
                DefaultTextToSpeech tts = new DefaultTextToSpeech(format);
                AddTTSEngine(tts);
            }
            catch { }

            Loop = false;
            _texts = new Queue<string>();
            MediaFormat = format;
            // Selects the engine registered under the name "Default"; if no engine has that name,
            // _tts stays null and NextText plays nothing.
            ChangeTTS("Default");
            
            Stopped += Stream_Stopped;

        }
        /// <summary>
        /// Adds a TTS engine to the playback.
        /// </summary>
        /// <param name="ttsEngine"></param>
        public bool AddTTSEngine(ITextToSpeech ttsEngine)
        {
            // Engines are keyed by Name; a duplicate name returns false and the first engine
            // stays.
            return _ttsEngines.TryAdd(ttsEngine.Name, ttsEngine);
        }

        /// <summary>
        /// Adds a given string to the queue.
        /// </summary>
        /// <param name="text"></param>
        public void AddText(string text)
        {
            if (underDisposing == true)
                return;

            lock (base.Sync)
            {
                this.text = text;
                _texts.Enqueue(text);
            }
        }
        public void AddAndStartText(string text)
        {
            if (underDisposing == true)
                return;

            lock (base.Sync)
            {
                this.text = text;
                _texts.Enqueue(text);
                // Playback starts only when idle; during playback the text waits for the Stopped
                // handler.
                if (!IsStreaming)
                    NextText();
            }
        }
        /// <summary>
        /// Sets the next queued text to be played as the stream
        /// and starts the playback.
        /// </summary>
        public void NextText()
        {
            if (underDisposing == true)
                return;
            lock (base.Sync)
            {
                // The previous stream is disposed before the queue is checked, so an empty queue
                // or a missing engine leaves Stream null.
                DisposeStream();
                if (_texts.Count == 0 || _tts == null)
                    return;

                string? speakText = _texts.Dequeue();
                if (speakText == null)
                    return;

                Stream = (_tts.Speak(speakText));
                // Start now sees the new Stream and passes on to the base playback.
                Start();
            }
        }
        /// <summary>
        /// Returns all availale voices.
        /// </summary>
        public List<VoiceInfo> GetAvailableVoices()
        {
            List<VoiceInfo> voiceInfos = new List<VoiceInfo>();
            // Voices are gathered from every registered engine, not only the selected one; an
            // engine returning null adds nothing.
            foreach (ITextToSpeech tts in _ttsEngines.Values)
            {
                List<VoiceInfo>? currentVoices = tts.GetAvailableVoices();
                if (currentVoices != null)
                    voiceInfos.AddRange(currentVoices);
            }
            return voiceInfos;
        }
        /// <summary>
        /// Changes the voice of the running TTS
        /// engine if there is such voice.
        /// </summary>
        /// <param name="name"></param>
        public bool ChangeVoice(string name)
        {
            return ChangeLanguage(null, name);
        }
        /// <summary>
        /// Changes the language of the running TTS
        /// engine if there is such language.
        /// </summary>
        /// <param name="language"></param>
        public bool ChangeLanguage(string language)
        {
            return ChangeLanguage(language, null);
        }
        /// <summary>
        /// Changes the language/name of the running TTS
        /// engine if there is such language and name.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="name"></param>
        public bool ChangeLanguage(string? language, string? name)
        {
            lock (base.Sync)
            {
                // The first engine that accepts the language and name becomes current.
                // ConcurrentDictionary enumeration order is not specified, so when several engines
                // match, which one is picked is not fixed.
                foreach (var kvp in _ttsEngines)
                {
                    if (kvp.Value.ChangeLanguage(language, name))
                    {
                        ChangeTTS(kvp.Value.Name);
                        return true;
                    }
                }
                return false;
            }
        }

        public override void Start()
        {
            lock (base.Sync)
            {
                if (IsStreaming)
                    return;
                // With no stream yet, NextText dequeues a text and calls Start again, and that
                // call reaches base.Start.
                if (Stream == null)
                {
                    NextText();
                    return;
                }
                base.Start();
            }
        }

        public void Clear()
        {
            lock (base.Sync)
            {
                // Only pending texts are dropped; a stream that is already playing keeps going.
                _texts = new Queue<string>();
            }
        }

        public ITextToSpeech? GetCurrentEngine()
        {
            return _tts;
        }



        protected override void Dispose(bool disposing)
        {
            underDisposing = true;
            Stopped -= Stream_Stopped;
            // Engines and the queue are cleared only when disposing is true.
            if (disposing)
            {
                foreach (var kvp in _ttsEngines)
                {
                    kvp.Value.Dispose();
                }
                _ttsEngines.Clear();
                _texts.Clear();
            }
            
            base.Dispose(disposing);
        }

        private void Stream_Stopped(object? sender, EventArgs e)
        {
            // Raised before the next text starts, so handlers see the end of each text.
            callOnSpeakCompleted();
            if (Loop == false)
            {
                NextText();
            }
            else // If loops, play back
            {
                // With Loop on, each finished playback appends the last added text and starts the
                // head of the queue if playback is idle; with a single text, that text repeats
                // indefinitely.
                AddAndStartText(text);
            }
        }

        private void ChangeTTS(string ttsEngineName)
        {
            // Skips the lookup when the same engine is already resolved; a missing name sets _tts
            // to null through TryGetValue.
            if (_currentEngine == ttsEngineName && _tts != null)
                return;

            _currentEngine = ttsEngineName;
            _ttsEngines.TryGetValue(ttsEngineName, out _tts);
        }
        private void DisposeStream()
        {
            lock (base.Sync)
            {
                if (Stream != null)
                {
                    Stream.Dispose();
                    Stream = null;
                }
            }
        }

        public event EventHandler<EventArgs>? OnSpeakCompleted;
        private void callOnSpeakCompleted()
        {
            OnSpeakCompleted?.Invoke(this, new EventArgs());
        }
    }
}
