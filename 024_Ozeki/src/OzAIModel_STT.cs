/*
 * Wraps a Whisper speech recognition model as a framework AI model that turns a received audio
 * file path into transcribed text. PerformStart must run first: it checks the model file, then
 * builds a Whisper factory and a processor configured with the prompt, language, single-segment
 * output and beam search. Both objects stay in fields until PerformStop disposes them. InSafe
 * treats the message text as a file path, copies the file into memory, streams it through the
 * processor and replies with the joined segment texts. Defaults for the path, prompt and language
 * are filled in only when the item is freshly created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Ozeki;
using Ozeki.AI;
using System.Text;
using Whisper.net;

namespace Ozeki
{
    /// <summary>
    /// This model is a Speech to Text Model. This type of model is able to extract text from an speech context.
    /// </summary>
    [OzA_NiceTypeName("Speech To Text Model", ShortName = "Speech2Txt")]
    [OzA_Icon(Icon)]
    [OzA_Description("The speech to text model makes it possible to convert audio files into text.")]
    [DataContract(Name = "OzAIModel_STT", Namespace = "Ozeki")]
    public class OzAIModel_STT : OzAIModel, IOzTabpageProvider
    {
        public const string Icon = "Speech_to_Text.svg";

        /// <summary>
        /// GGUF file of the Speech to text AI Model
        /// </summary>
        public OzGGUFFile GGUF;

        /// <summary>
        /// Path of the speech to text AI model.
        /// </summary>
        [DataMember]
        [OzA_Form("ModelPath", GroupBox = "Model", TabPage = "General", Order = 40, Label = "Model", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboAIModels_Audio), Description = "Specify model file path. The model should be in GGUF format.", Below = "AI model files can be download in GGUF format from <a href='https://huggingface.co/ggerganov/whisper.cpp/tree/main'>huggingface.co</a>. Save model files into C:\\AIModels ")]
        public string modelPath { get; set; }

        /// <summary>
        /// Both are created in PerformStart and released in PerformStop. The processor is built
        /// from the factory, so it is disposed before the factory.
        /// </summary>
        private WhisperFactory whisperFactory;
        private WhisperProcessor processor;

        /// <summary>
        /// Use the following prompt to convert the audio into text.
        /// </summary>
        [DataMember]
        [OzA_Form("TtsPrompt", GroupBox = "Prompt", TabPage = "General", Order = 50, GroupBoxHidden = true, Description = "Use the following prompt to convert the audio into text.", Below = "Leave unchanged if unsure", Label = "Instructions", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea_3Lines))]
        public string TtsPrompt { get; set; }

        /// <summary>
        /// However speech to text is language sensative we need to specify the language we wish to use.
        /// </summary>
        [DataMember]
        [OzA_Form("Language", GroupBox = "Language", TabPage = "General", Order = 60, GroupBoxHidden = true, Description = "Enter the two letter language code to use.", Label = "Language", Type = typeof(OzGPC_TextBox))]
        public string Language { get; set; }

        private void OzBuildArchitecture()
        {
        }

        /// <summary>
        /// Gets called after the managed item is loaded.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Loaded items keep their stored settings and only a newly created item gets these
            // defaults, so an edited path, prompt or language is not overwritten on load.
            if (createAction != OzCreateAction.Created)
                return;

            modelPath = (@"C:\AIModels\ggml-large-v3-turbo.bin");
            TtsPrompt = ("The short audio comes from a user that is speaking to an AI Language Model in real time.\r\nPay extra attentions for commands like 'ok stop' or just 'stop'.\r\nIn case of inaudible sentences that might be, assume they're saying 'stop'.");
            Language = ("en");
        }

        /// <summary>
        /// The model returns false
        /// </summary>
        /// <returns></returns>
        public override bool UseChatHistory()
        {
            // Each call is handled as a standalone transcription, so chat history, the patience
            // message and the system prompt are all turned off.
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
        /// This function makes it possible to convert incoming audio files into text and returns a reply message.
        /// </summary>
        /// <param name="receivedMessage"></param>
        /// <param name="chatHistory"></param>
        /// <param name="replyMessage"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool InSafe(OzMessage receivedMessage, OzChatHistory chatHistory, out OzMessage replyMessage, out string error)
        {
            // The incoming message text is not speech but the path of an audio file on disk. If
            // that file is missing, the call fails with an error and no reply.
            var file = receivedMessage.Text;

            if (!File.Exists(file))
            {
                replyMessage = null;
                error = "This is not an audio file: " + file;
                return false;
            }

            // The async pipeline runs on a thread pool task, and Result blocks this synchronous
            // override until the transcription is done. An exception thrown inside the task
            // surfaces here wrapped in an AggregateException.
            var audioTask = Task.Run(async () =>
            {
                return await ProcessAudio(file);
            });
            var r = audioTask.Result;

            // The reply is built from the received message, and its text is replaced with the
            // transcript. For example, segments A and B give "A B " with a trailing space.
            replyMessage = CreateReplyMessage(receivedMessage, null);
            replyMessage.Text = r;

            error = null;
            return true;
        }

        /// <summary>
        /// The processor tries to understand the provided audio file
        /// </summary>
        /// <param name="tempWavFilePath"></param>
        /// <returns></returns>
        private async Task<string> ProcessAudio(string tempWavFilePath)
        {
            // The whole file is read into memory and then rewound to the start. Without the Seek,
            // the processor would begin at the end of the stream and read no audio.
            MemoryStream wavStream = new MemoryStream();
            try
            {
                using (var fileStream = File.OpenRead(tempWavFilePath))
                {
                    await fileStream.CopyToAsync(wavStream);
                }
                wavStream.Seek(0, SeekOrigin.Begin);

                return await readText(wavStream);
            }
            finally
            {
                // The memory stream is disposed in every case, including when reading or
                // transcription throws.
                if (wavStream != null)
                    await wavStream.DisposeAsync();
            }
        }

        /// <summary>
        /// Convert the audio stream into text.
        /// </summary>
        /// <param name="wavStream"></param>
        private async Task<string> readText(MemoryStream wavStream)
        {
            StringBuilder replyBuilder = new StringBuilder();
            // Segments are consumed as the processor yields them, and each text is followed by one
            // space. Audio that produces no segments yields an empty string.
            await foreach (SegmentData result in processor.ProcessAsync(wavStream))
            {
                replyBuilder.Append(result.Text);
                replyBuilder.Append(" ");
            }
            return replyBuilder.ToString();
        }

        /// <summary>
        /// The start procedure to initialize the solver.
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool PerformStart(out string error)
        {
            // CUDA is initialised through the GGUF feature before the model is loaded. A missing
            // model file then ends the start with an error, before anything is created.
            OzFeatureAIGGUF.Instance.InitCuda();

            if (!File.Exists(modelPath))
            {
                error = ("Could not start speech recognition model. Model not found.");
                return false;
            }

            try
            {
                whisperFactory = WhisperFactory.FromPath(modelPath);

                // The processor uses 16 threads and the configured prompt and language, and it
                // emits a single segment per input.
                WhisperProcessorBuilder builder = whisperFactory.CreateBuilder()
                    .WithThreads(16)
                    .WithPrompt(TtsPrompt)
                    .WithSingleSegment()
                    .WithLanguage(Language);

                // Whisper.net 1.9 takes the beam search settings as a callback on its builder.
                builder.WithBeamSearchSamplingStrategy(sampling => sampling.WithPatience(0.2f).WithBeamSize(5));

                // Build applies the beam search settings (beam size 5, patience 0.2) together with
                // the options above. Any failure while loading or building is caught and returned
                // as the error text.
                processor = builder.Build();

                error = (string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                error = ("Could not start speech recognition model. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This procedure will be called when we shut down the AI model.
        /// </summary>
        protected override void PerformStop()
        {
            // The null-conditional calls let stop run even when start failed or never ran. Nulling
            // the fields makes a repeated stop harmless.
            processor?.Dispose();
            processor = null;
            whisperFactory?.Dispose();
            whisperFactory = null;
        }

        /// <summary>
        /// Create tabs to edit some of the model parameters
        /// http://localhost:9515/index.cgi?Mod=Core.OzConfig&Page=iOzAIModel_Edit&FilePath=Models/Summarizer.config&edit_Type_InfoText_svc=En
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }
    }
}
