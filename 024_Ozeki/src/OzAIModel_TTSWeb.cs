/*
 * Produces speech by calling an external HTTP text to speech service and returns the downloaded
 * audio as a file attachment. The {prompt} placeholder in the configured URL template is replaced
 * with the URL-encoded message text. The query part is then sent as a form POST body to the path
 * part, and the response is saved as a wav file under the data directory. When UseMp3 is set, the
 * wav is re-encoded with LAME into an mp3 beside it. InSafe replies with a FILE_MESSAGE system
 * command pointing at whichever file it ends up with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.AI;
using Ozeki.Media;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This model is a Text to Speech Model. This type of model converts text into audio using a web service.
    /// </summary>
    [OzA_NiceTypeName("Text to Speech Web", ShortName = "TTS Web")]
    [OzA_Icon(Icon)]
    [OzA_Description("The text to speech model makes it possible to convert text files into audio files using a web service.")]
    [DataContract(Name = "OzAIModel_TTSWeb", Namespace = "Ozeki")]
    public class OzAIModel_TTSWeb : OzAIModel
    {
        /// <summary>
        /// Icon path of the type
        /// </summary>
        public const string Icon = "OzText2Speech.svg";

        /// <summary>
        /// Shared between threads.
        /// </summary>
        private ManualResetEvent waitForSpeech;

        /// <summary>
        /// Specifies the URL of the text to speech provider.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("TTSURL", Label = "Voice", Type = typeof(OzGPC_UrlBox), CSSStyle = "width:340px", GroupBox = "Speech", TabPage = "General", LabelPosition = OzA.LabelPosition.Above, Description = "Please provide the URL of the text to speech server.", Below = "{prompt} is replaced to the text", Popup = "The URL will be evaluated by replacing the prompt, and a wavfile will be downloaded from the TTS serice.")]
        public string TTSURL { get; set; }

        /// <summary>
        /// Specifies that speech should be converted into mp3 file.
        /// </summary>
        [DataMember]
        [OzA_Form("UseMp3", Label = "", Type = typeof(OzGPC_CheckBox), GroupBox = "File format", TabPage = "General", LabelPosition = OzA.LabelPosition.Above, Description = "By default audio is returned in .wav format, enable the following checkbox to use mp3 instead.", After = "Convert to mp3")]
        public bool UseMp3 { get; set; }

        /// <summary>
        /// The properties that an object should have to be created when it will be loaded can be stated here.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Only a newly created item gets the local service URL and mp3 output as defaults;
            // loaded items keep their stored values.
            if (createAction != OzCreateAction.Created)
                return;

            TTSURL = ("http://localhost:5002/api/tts?text={prompt}&speaker_id=p230");
            UseMp3 = true;
        }

        /// <summary>
        /// The model returns false
        /// </summary>
        /// <returns></returns>
        public override bool UseChatHistory()
        {
            return false;
        }

        /// <summary>
        /// The model always returns false.
        /// </summary>
        public override bool UsePatienceMessage()
        {
            return false;
        }

        /// <summary>
        /// The model always returns false.
        /// </summary>
        public override bool UseSystemPrompt()
        {
            return false;
        }

        /// <summary>
        /// This function makes it possible to convert incoming messages into speech a returns a reply message.
        /// </summary>
        /// <param name="receivedMessage"></param>
        /// <param name="chatHistory"></param>
        /// <param name="replyMessage"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool InSafe(OzMessage receivedMessage, OzChatHistory chatHistory, out OzMessage replyMessage, out string error)
        {
            var r = receivedMessage.Text;
            // A failed download ends the call with no reply and with the download error.
            if (!speak(r, out var absolutePath, out error))
            {
                replyMessage = null;
                return false;
            }

            // If the conversion fails, absolutePath still names the wav file and the reply sends
            // that file. The conversion error is dropped because error is reset to null below.
            if (UseMp3)
            {
                // Do not return when it is not possible to convert into mp3
                if (ConvertIntoMP3(absolutePath, out var mp3path, out error))
                    absolutePath = mp3path;
            }

            replyMessage = CreateReplyMessage(receivedMessage, null);

            // Send back the file as an attachment
            var convId = OzConversation.CreateID(replyMessage);
            // The serialized command names the file twice, as CONTENT and as StoredName, and
            // CONVID ties it to the reply's conversation. The path is also added as the first
            // attachment tag.
            var t = new OzMessageSystem()
            {
                Command = "FILE_MESSAGE",
            };
            t.Params.TryAdd("CONTENT", absolutePath);
            t.Params.TryAdd("CONVID", convId);
            t.Params.TryAdd("StoredName", absolutePath);
            replyMessage.Text = (t.ToString());
            replyMessage.Tags.AddTag("Attachment_Path__1", absolutePath);

            error = null;
            return true;
        }

        /// <summary>
        /// Say text via web service and return the location of the wav file in the file system.
        /// Prompt will be replaced in the TTSURL property.
        /// e.g.: Ask the web service to convert text into speach.
        /// "http://localhost:5002/api/tts?text={prompt}&speaker_id=p230";
        /// </summary>
        /// <param name="text"></param>
        /// <param name="absolutePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool speak(string text, out string absolutePath, out string error)
        {
            // The placeholder match ignores case, so {Prompt} is replaced as well. With the
            // default template, the encoded text becomes the text parameter and speaker_id=p230 is
            // left unchanged.
            var encoded = CyneTraStrings.UrlEncode(text);
            var a = TTSURL.Replace("{prompt}", encoded, StringComparison.CurrentCultureIgnoreCase);

            var folder = Path.Combine(ZenbeNex.DataDir, "AI", "TTSWeb");

            // If the folder cannot be created, the method fails before any request is sent, and
            // absolutePath is null.
            if (!ZenbeNex.CreateDirIfNe(folder, out var er))
            {
                error = ("Could not create directroy to store converted speach. " + er);
                absolutePath = null;
                return false;
            }

            // The file name joins the current time in file-name form with a random string. It
            // always ends in .wav, whatever format the service sends.
            absolutePath = Path.Combine(folder, OzDateTime.NowStringAsFileName + "_" + CyneTraStrings.RandomString() + ".wav");
            return HttpDownloadFile(a, text, absolutePath, out error);
        }

        private static bool HttpDownloadFile(string URL, string txt, string saveToPath, out string error)
        {
            var p = new OzHttpDownloadParams();
            // The URL is split at the first '?'. For example, a template ending in
            // /api/tts?text=hi&speaker_id=p230 is posted to the part before '?', with
            // text=hi&speaker_id=p230 as the form body.
            int idx = URL.IndexOf("?");
            var url = URL.Substring(0, idx);
            var rest = URL.Substring(idx + 1);
            p.Url = url;
            p.RequestMethod = HTTPRequestMethod.POST;
            p.SetContentTypeToForm();
            p.PostData = rest;
            // The response body is written straight to saveToPath. Success is judged only by
            // p.Error being empty after the call.
            p.ResponseFilePath = saveToPath;
            OzHttpClient.HttpDownloadFile(p);

            error = p.Error;
            if (!string.IsNullOrEmpty(error))
                return false;

            return true;
        }

        /// <summary>
        /// Converting into mp3 from a wav file.
        /// </summary>
        /// <param name="wavpath"></param>
        /// <param name="mp3path"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private static bool ConvertIntoMP3(string wavpath, out string mp3path, out string errorMessage)
        {
            errorMessage = null;

            // Only the last extension is swapped, so speech_ab.wav becomes speech_ab.mp3 in the
            // same folder.
            var ext = Path.GetExtension(wavpath);
            mp3path = wavpath.Substring(0, wavpath.Length - ext.Length) + ".mp3";
            try
            {
                using (var reader = new WaveFileReader(wavpath))
                {
                    // The mp3 writer is given the wav's own sample rate, bit depth and channel
                    // count, and LAME preset V1 sets the encoding quality.
                    var f = reader.Format;
                    var aWaveFormat = new AudioWaveFormat(f.SampleRate, f.BitsPerSample, f.Channels);
                    using (var writer = new LameMP3FileWriter(mp3path, aWaveFormat, LAMEPreset.V1))
                        reader.CopyTo(writer);
                }
                // Both files stay on disk. Failure is reported only when an exception is thrown,
                // and mp3path is still set in that case.
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ("Could not convert wav into mp3. " + ex.Message);
                return false;
            }
        }
    }
}
