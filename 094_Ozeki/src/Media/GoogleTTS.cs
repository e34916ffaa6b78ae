/*
 * Turns text into speech audio by downloading MP3 clips from a remote translate_tts endpoint. The
 * clips play through an MP3StreamPlayback connected to this handler, which passes the decoded
 * audio downstream while running. The constructor probes the endpoint once to learn the output
 * format and falls back to 24 kHz mono 16-bit. AddAndStartText splits text into pieces of at most
 * 200 characters and downloads each one. The first piece plays and the rest wait in playlist,
 * which the player's Stopped event drains one stream at a time. With Cache on, downloads are
 * shared across instances through the static cache.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Ozeki;
using System.Collections.Concurrent;

namespace Ozeki.Media
{
    /// <summary>
    /// Ozeki speech synthesizer using Google API 
    /// </summary>
    public class GoogleTTS : AudioHandler
    {
        private bool _cache;
        /// <summary>
        /// The code and the enum are kept in step: setting either one updates the other.
        /// </summary>
        private string _languageCode;
        private GoogleLanguage _language;

        /// <summary>
        /// Turns on caching
        /// </summary>
        public bool Cache
        {
            get { return _cache; ; }
            set { _cache = value; }
        }

        /// <summary>
        /// Code of the language
        /// </summary>
        public string LanguageCode
        {
            get { return _languageCode; }
            set
            {
                _languageCode = value;
                _language = _languageCode.GetEnumFromAttributeName<GoogleLanguage>();
            }
        }

        /// <summary>
        /// Language to which speech will be generated
        /// </summary>
        public GoogleLanguage Language
        {
            get { return _language; }
            set
            {
                _language = value;
                _languageCode = _language.Get();
            }
        }

        /// <summary>
        /// Use of https protocol
        /// </summary>
        public bool UseHttps = true;

        /// <summary>
        /// Routes audio from the current player to this handler's OnDataReceived.
        /// </summary>
        private MediaConnector connector;
        private MP3StreamPlayback mp3player;
        /// <summary>
        /// Downloaded clips that wait while the player is busy. They are played front first.
        /// </summary>
        private List<Stream> playlist;

        /// <summary>
        /// Initializes the TextToSpeecGoogleAAPI class with default settings
        /// set Language to English
        /// </summary>
        public GoogleTTS()
            : base(null)
        {
            connector = new MediaConnector();
            playlist = new List<Stream>();
            Cache = false;
            // Init always probes in English, so the constructors that take a language set it only
            // after Init.
            Init();
        }

        /// <summary>
        /// Initializes the TextToSpeecGoogleAAPI class with default settings
        /// </summary>
        /// <param name="languageCode">Language of the TTS engine</param>
        public GoogleTTS(string languageCode)
            : this()
        {
            LanguageCode = languageCode;
        }

        /// <summary>
        /// Initializes the TextToSpeecGoogleAAPI class with default settings
        /// </summary>
        /// <param name="language">Language of the TTS engine</param>
        public GoogleTTS(GoogleLanguage language)
            : this()
        {
            Language = language;
        }

        private void Init()
        {
            Language = GoogleLanguage.English;
            try
            {
                using (var wc = new WebClient())
                {
                    // Downloads a sample clip so the MP3 decoder can report the format this
                    // handler will receive. The player is disposed right after.
                    var stream = GetMp3DataStreamFromText(wc, "test");
                    mp3player = new MP3StreamPlayback(stream);
                    try
                    {
                        SetReceiveFormats(mp3player.OutputFormat);
                    }
                    finally
                    {
                        if (mp3player != null)
                            (mp3player as IDisposable).Dispose();
                    }
                }
            }
            catch
            {
                // Setting Default ReceiveFormat if unable to determine format from Internet
                SetReceiveFormats(new AudioFormat(24000, 1, 16));
            }
        }

        /// <summary>
        /// Playes text
        /// </summary>
        /// <param name="text">Text to speech</param>
        public void AddAndStartText(string text)
        {
            // Start must come first, or OnDataReceived drops the audio of the new text.
            Start();
            NextText(text);
        }


        /// <summary>
        /// Break characters are tried in this order. The first one found anywhere in the window
        /// wins, not the one nearest its end.
        /// </summary>
        private const string pattern = ".?!, ";
        /// <summary>
        /// Each 200-character window is cut just after its last '.' if it has one, else after its
        /// last '?', and so on down to space. With none of these it is cut at 200. For example, a
        /// 450-character text whose first window has its last '.' at index 150 gives a
        /// 151-character first piece, and the next window starts at index 151.
        /// </summary>
        private List<string> TextSplitter(string text)
        {
            List<string> splittedText = new List<string>();

            int txtLen = text.Length;
            // A text of exactly 200 characters also becomes one piece, through the final-piece
            // step, because the loop needs more than 200 characters remaining.
            if (txtLen < 200)
            {
                splittedText.Add(text);
            }
            else
            {
                int nextSplitterStartPos = 0;
                while (txtLen > nextSplitterStartPos + 200) //Overflow
                {
                    int splitterPos = 200;

                    string splitter = text.Substring(nextSplitterStartPos, splitterPos);
                    foreach (char item in pattern)
                    {
                        int pos = splitter.LastIndexOf(item);
                        if (pos != -1)
                        {
                            splitterPos = pos + 1;
                            break;
                        }
                    }

                    splittedText.Add(text.Substring(nextSplitterStartPos, splitterPos));
                    nextSplitterStartPos += splitterPos;
                }

                // Whatever remains after the loop, at most 200 characters, becomes the final
                // piece.
                int lastPieceSplitter = txtLen - nextSplitterStartPos;
                splittedText.Add(text.Substring(nextSplitterStartPos, lastPieceSplitter));
            }

            return splittedText;
        }

        /// <summary>
        /// With Cache on, the exact text is looked up first. A fresh download is stored for later
        /// calls from any instance.
        /// </summary>
        private Stream GetMp3DataStreamFromText(WebClient client, string text)
        {
            byte[] buffer = null;

            if (Cache)
            {
                if (!TextToSpeech_GoogleAPI_Cache.TryGet(text, out buffer))
                {
                    buffer = GetMp3Array(client, text);
                    TextToSpeech_GoogleAPI_Cache.TryAdd(text, buffer);
                }

            }
            else
            {
                buffer = GetMp3Array(client, text);
            }

            return new MemoryStream(buffer);
        }

        private void NextText(string text)
        {
            // An idle player from an earlier text is released. A playing one is kept so the new
            // pieces queue behind it.
            Mp3PlayerDispose();

            if (string.IsNullOrEmpty(text)) return;

            using (var wc = new WebClient())
            {
                // Any failure while splitting, downloading or starting ends the loop silently.
                // Pieces handled before it keep playing or stay queued.
                try
                {
                    // Pieces are downloaded one after another on the caller's thread before this
                    // method returns.
                    List<string> splittedText = TextSplitter(text);
                    foreach (string item in splittedText)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            var stream = GetMp3DataStreamFromText(wc, item);
                            // While a clip plays, later clips only join the queue. Otherwise a new
                            // player is created, wired to Stopped and to this handler, and
                            // started.
                            if (mp3player != null && mp3player.IsStreaming)
                            {
                                playlist.Add(stream);
                            }
                            else
                            {
                                mp3player = new MP3StreamPlayback(stream);
                                mp3player.Stopped += Mp3player_Stopped;

                                connector.Connect(mp3player, this);
                                mp3player.Start();
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Chains the queue. Each time a clip ends, the oldest queued stream is loaded into the
        /// same player and started. When the queue is empty, the handler detaches.
        /// </summary>
        private void Mp3player_Stopped(object sender, EventArgs e)
        {
            if (playlist.Count > 0)
            {
                mp3player.LoadStream(playlist[0]);
                mp3player.Start();
                playlist.RemoveAt(0);
            }
            else
            {
                mp3player.Stopped -= Mp3player_Stopped;
            }
        }

        /// <summary>
        /// Builds a GET query with the text length, the escaped text and the language code. Returns
        /// the response bytes, or null on any error.
        /// </summary>
        private byte[] GetMp3Array(WebClient webClient, string item)
        {
            try
            {
                var textLength = item.Length;
                string escapedItem = Uri.EscapeDataString(item);
                string protocol = UseHttps ? "https" : "http";
                string url = protocol + "://translate.google.com/translate_tts?ie=UTF-8&total=1&idx=0&client=tw-ob&textlen=" + textLength + "&q=" + escapedItem + "&tl=" + LanguageCode;
                var data = webClient.DownloadData(url);
                return data;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Mp3PlayerDispose()
        {
            if (mp3player != null && mp3player.IsStreaming == false)
            {
                connector.Disconnect(mp3player, this);
                mp3player.Stop();
                mp3player.Dispose();
                mp3player = null;
            }
        }

        /// <summary>
        /// Receives data
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="data">Audio data</param>
        public override void OnDataReceived(object sender, AudioData data)
        {
            // While stopped, decoded audio still arrives but is discarded instead of sent on.
            if (!IsRunning) return;
            SendData(data);
        }

        /// <summary>
        /// Returns if the component is working
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Starts working of the component
        /// </summary>
        public virtual void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
        }

        /// <summary>
        /// Returns the audio format of the generated speech
        /// </summary>
        /// <returns>Returns audio format</returns>
        public override AudioFormat GetAudioFormat()
        {
            // Returns the format found by the probe in Init, or a default AudioFormat if none is
            // set.
            if (ReceiveFormats != null && ReceiveFormats.Count > 0) return ReceiveFormats[0];
            return new AudioFormat();
        }

        /// <summary>
        /// Stops working of the component
        /// </summary>
        public virtual void Stop()
        {
            if (!IsRunning) return;
            IsRunning = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (mp3player != null)
            {
                // Stopped is detached before Stop so that stopping here cannot start the next
                // queued clip.
                mp3player.Stopped -= Mp3player_Stopped;
                connector.Disconnect(mp3player, this);
                mp3player.Stop();
                mp3player.Dispose();
                mp3player = null;
            }
            if (playlist != null)
            {
                playlist.Clear();
                playlist = null;
            }
            if (connector != null)
            {
                connector.Dispose();
                connector = null;
            }

            base.Dispose(disposing);
        }
    }
}
