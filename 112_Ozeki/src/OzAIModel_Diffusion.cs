/*
 * Runs FLUX text-to-image generation through StableDiffusion.NET as a configurable AI model that
 * answers each message with a saved PNG. PerformStart locks the instance and calls
 * PerformStartSafe. That method reads the main GGUF file's header, checks that its architecture or
 * file name says flux, and builds a DiffusionModel from the main, CLIP, T5XXL and AE files. The
 * model field then stays non-null until PerformStop disposes it. Incoming messages pass from
 * InSafe to GenerateImage and TryGenerateImage, which render the text at the configured size,
 * write the PNG under the data directory, and reply with a FILE_MESSAGE system message naming the
 * file.
 */
using HPPH.System.Drawing;
using StableDiffusion.NET;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Diffusion Model", ShortName = "Diffusion")]
    [OzA_Icon("OzIcon_social_media/039-image.svg")]
    [OzA_Description("Diffusion offers text to image capability. This AI requires multiple model files. Learn what you need at: <a href='https://docs.example/p_8537-flux.html'>https://docs.example/p_8537-flux.html</a>.")]
    [DataContract(Name = "OzAIModel_Diffusion", Namespace = "Ozeki")]
    public class OzAIModel_Diffusion : OzAIModel, IOzTabpageProvider, IOzLogSource, IOzConfigProvider
    {
        public const string Icon = "OzIcon_social_media/039-image.svg";
        /// <summary>
        /// Holds the header of the main model file from the last successful load. Its Architecture
        /// drives the flux check, and PerformStop clears it.
        /// </summary>
        private OzGGUFFile GGUFFile;
        /// <summary>
        /// Holds the loaded pipeline; non-null means started. While it is set, PerformStartSafe
        /// returns early and keeps using it, until PerformStop disposes it and sets it back to
        /// null.
        /// </summary>
        private DiffusionModel model;
        /// <summary>
        /// Holds the text of the last start failure. It is cleared to empty at each real load
        /// attempt and set by PerformStart when a start fails.
        /// </summary>
        private string executorLoadError;

        /// <summary>
        /// Shows only the file name of the main model, so C:\AIModels\flux1-dev-Q3_K.gguf gives
        /// flux1-dev-Q3_K.gguf. With no path set, the base description is used.
        /// </summary>
        protected override string GetDescription()
        {
            if (String.IsNullOrEmpty(ModelPath))
            {
                return base.GetDescription();
            }
            else
            {
                return Path.GetFileName(ModelPath);
            }
        }

        /// <summary>
        /// The Type combo decides which listed file is marked preferred; here names containing
        /// lower-case "flux" win. The other three paths use the clip_l, T5XXL and ae.safe combos.
        /// </summary>
        [DataMember]
        [OzA_Form("ModelPath", GroupBox = "Model", TabPage = "General",Order=40, Label = "FLUX model", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboAIModels_Flux), Description = "Specify Flux model file path. AI model files can be download in GGUF format from <a href='https://huggingface.co/models?library=gguf&pipeline_tag=text-to-image&sort=trending'>huggingface.co</a>. Save model files into C:\\AIModels", Popup= "e.g.: flux1-dev-Q3_K.gguf<BR><B>Flux Model:</B> The Flux model integrates and orchestrates the work of the following image generation models, \r\nensuring they work together seamlessly.")]
        public string ModelPath { get; set; }

        [DataMember]
        [OzA_Form("ClipModelPath", GroupBox = "Model", TabPage = "General", Order = 42,Label = "Clip model", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboAIModels_Clip), Popup="e.g.: clip_l.safetensors<br><b>CLIP Model:</B> This model is used to encode the text input, capturing key features and semantic information.\r\nIt helps the system understand the context and details of the text prompt")]
        public string ClipModelPath { get; set; }

        [DataMember]
        [OzA_Form("T5xxlModelPath", GroupBox = "Model", TabPage = "General", Order = 44, Label = "T5XXL model", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboAIModels_T5xxl), Popup= "e.g.: t5xxl_fp16.safetensors<br><B>T5XXL Model:</B> This large language model processes the text input to expand or refine the descriptions, \r\nproviding richer semantic information. It enhances the text understanding, making the generated \r\nimages more accurate and detailed")]
        public string T5xxlModelPath { get; set; }

        [DataMember]
        [OzA_Form("AEModelPath", GroupBox = "Model", TabPage = "General", Order = 46, Label = "AE model path", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboAIModels_AE), Popup= "e.g.: ae.safetensors<BR><b>AE Model (Autoencoder):</b> The AE model, often referred to as a VAE (Variational Autoencoder), \r\nis used for generating the actual images It takes the processed text information and converts it into a visual representation")]
        public string AEModelPath { get; set; }

        /// <summary>
        /// Width and height go to WithSize on every generation, so a change applies to the next
        /// image without reloading the model.
        /// </summary>
        [DataMember]
        [OzA_Form("ImageWidth", GroupBox = "Image", TabPage = "General", Order = 48, Label ="Width", LabelPosition=OzA.LabelPosition.Before,After="pixels",Type = typeof(OzGPC_NumberPickerInt), Description = "Please specify the image dimensions used to create the image. Some models are only capable of generating a certain image size. Most models are best at 1024x1024.")]
        public int ImageWidth { get; set; }

        [DataMember]
        [OzA_Form("ImageHeight", GroupBox = "Image", TabPage = "General", Order = 50, Label = "Height", LabelPosition = OzA.LabelPosition.Before, After = "pixels", Type = typeof(OzGPC_NumberPickerInt))]
        public int ImageHeight { get; set; }

        /// <summary>
        /// Only the main model path travels in this description, under the key "Model". The CLIP,
        /// T5XXL and AE paths and the image size are not included.
        /// </summary>
        public override Dictionary<string, string> GetModelDescription()
        {
            return new Dictionary<string, string>() { { "Model", ModelPath } };
        }

        /// <summary>
        /// A null dictionary, or one without "Model", leaves the current path unchanged.
        /// </summary>
        public override void SetModelDescription(Dictionary<string, string> description)
        {
            if (description == null)
            {
                return;
            }

            if (description.ContainsKey("Model"))
            {
                ModelPath = description["Model"];
            }
        }

        /// <summary>
        /// Defaults are applied only to newly created instances, so loaded configurations keep
        /// their stored values. The CLIP, T5XXL and AE paths get no default and stay null until
        /// set.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction != OzCreateAction.Created)
            {
                return;
            }

            ModelPath = @"C:\AIModels\flux1-dev-Q3_K.gguf";
            ImageWidth = 1024;
            ImageHeight = 1024;
        }

        /// <summary>
        /// Each prompt is rendered on its own: no chat history, patience message or system prompt
        /// is used.
        /// </summary>
        public override bool UseChatHistory()
        {
            return false;
        }

        public override bool UsePatienceMessage() 
        { 
            return false; 
        }

        public override bool UseSystemPrompt() 
        { 
            return false; 
        }

        public override bool UseGPU() { return true; }

        protected override bool InSafe(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string error)
        {
            return GenerateImage(input, chatHistory, out output, out error);
        }
        
        /// <summary>
        /// If the first attempt fails, one retry is made, and the caller receives the reply and
        /// error of that second attempt. Failure is carried in the reply text and errorMessage, not
        /// in the return value, which is true on every path.
        /// </summary>
        public bool GenerateImage(OzMessage receivedMessage, OzChatHistory receivedChatHistory, out OzMessage reply, out string errorMessage)
        {
            if (!TryGenerateImage(receivedMessage, receivedChatHistory, out reply, out errorMessage))
            {
                TryGenerateImage(receivedMessage, receivedChatHistory, out reply, out errorMessage);
            }
            return true;
        }

        /// <summary>
        /// Makes one generation attempt. Any exception, whether from starting, rendering or writing
        /// the file, becomes an error reply and a false result.
        /// </summary>
        public bool TryGenerateImage(OzMessage receivedMessage, OzChatHistory receivedChatHistory, out OzMessage reply, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                base.Start(out var error);
                
                string prompt = receivedMessage.Text;
                // Takes the loaded model's default parameters and overrides only the size, for
                // example 1024 by 1024 for a new instance.
                DiffusionParameter param = model.GetDefaultParameter().WithSize(this.ImageWidth, this.ImageHeight);

                var image = model.TextToImage(prompt, param);
                byte[] bytes = image.ToPng();

                // The timestamp plus a random string makes a clash unlikely when several images
                // are produced in the same moment.
                string storedName = OzDateTime.NowStringAsFileName + "_" + CyneTraStrings.RandomString() + ".png";

                // Images are stored in AI\GenImgs under the data directory, which is created if it
                // does not exist yet.
                string dataDir = Path.Combine(ZenbeNex.DataDir, "AI", "GenImgs");
                ZenbeNex.CreateDirIfNe(dataDir);

                string savedFilePath = Path.Combine(dataDir, storedName);
                File.WriteAllBytes(savedFilePath, bytes);

                string replyTxt = "Image generated";
                reply = base.CreateReplyMessage(receivedMessage, replyTxt);

                // The reply text is replaced by this serialized FILE_MESSAGE command, so the
                // receiver gets the file reference rather than the plain "Image generated" text.
                // CONTENT and StoredName both carry the full saved path, and CONVID ties the file
                // to the reply's conversation.
                OzMessageSystem oms = new OzMessageSystem()
                {
                    Command = "FILE_MESSAGE"
                };
                oms.Params.TryAdd("CONTENT", savedFilePath);
                string convID = OzConversation.CreateID(reply);
                oms.Params.TryAdd("CONVID", convID);
                oms.Params.TryAdd("StoredName", savedFilePath);

                reply.Text = oms.ToString();

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is prefixed and placed in the reply, so the user sees why
                // generation failed.
                errorMessage = "Image generation error. " + ex.Message;
                reply = base.CreateReplyMessage(receivedMessage, errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Serialises starts on this instance. On failure, the error is logged at Error level and
        /// kept in executorLoadError.
        /// </summary>
        protected override bool PerformStart(out string error)
        {
            lock (this)
            {
                var ok = PerformStartSafe(out error);
                if (!ok)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, error);
                    executorLoadError = error;
                }

                return ok;
            }
        }

        /// <summary>
        /// Loads the model once. It returns true at once when a model is already built; otherwise
        /// it validates the main path, reads its header and builds the pipeline under a per-path
        /// lock.
        /// </summary>
        protected bool PerformStartSafe(out string error)
        {
            // CUDA initialisation runs on every call, even before the already-loaded check.
            OzFeatureAIGGUF.Instance.InitCuda();

            error = null;
            if (model != null)
            {
                return true;
            }

            executorLoadError = "";

            try
            {
                // An empty main path or a missing file is reported at Info level and fails the
                // start, without any of the other three files being examined.
                if (String.IsNullOrEmpty(ModelPath))
                {
                    error = "Cannot start. No model is configured.";
                    OzLogger.Log(LogSource, LogLevel.Info, error);
                    return false;
                }

                if (!File.Exists(ModelPath))
                {
                    error = "Cannot start. Model file not found. " + ModelPath;
                    OzLogger.Log(LogSource, LogLevel.Info, error);
                    return false;
                }

                OzLogger.Log(LogSource, LogLevel.Info, "Using model: " + ModelPath);

                // The lock comes from GetModelFileLock for this path, so loads that receive the
                // same lock object run one at a time.
                lock (GetModelFileLock(ModelPath))
                {
                    
                    if (!loadModel(ModelPath, out this.GGUFFile, out error))
                    {
                        error = "Model loaded failed. " + error;
                        return false;
                    }

                    // The check passes if either the header says flux or the path contains flux in
                    // any case. For example, a file with architecture llama named My-FLUX.gguf is
                    // accepted, and a flux header passes under any name.
                    if (this.GGUFFile.Architecture != "flux" && !ModelPath.Contains("flux", StringComparison.InvariantCultureIgnoreCase))
                    {
                        error = "Only flux model achitecture is supported.";
                        return false;
                    }

                    // The pipeline reads ClipModelPath, T5xxlModelPath and AEModelPath at this
                    // point, so edits to them take effect only after a stop and start.
                    model = startModel(ModelPath);
                }

                OzLogger.Log(LogSource, LogLevel.Info, "Model loaded successfully.");
                return true;
            }
            catch (Exception ex)
            {
                // After a failure, each of the three secondary paths is checked in turn, logging
                // at most one warning per file: empty path, file missing on disk, or a name
                // lacking the expected text ('clip_', 'ae' or 'T5xx', in any case). These checks
                // run only here, after the exception.
                error = "Model load error. " + ex.Message;
                if (String.IsNullOrEmpty(ClipModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. No clipmodel is configured.");
                }
                else if (!   File.Exists(ClipModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. The clip model file cannot be found. " + ClipModelPath);
                }
                else if (!ClipModelPath.Contains("clip_", StringComparison.InvariantCultureIgnoreCase))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The clip model file might not be correct. It does not have 'clip' in the file name. " + ClipModelPath);
                }

                if (String.IsNullOrEmpty(AEModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. No AE is configured.");
                }
                else if (!File.Exists(AEModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. The AE model file cannot be found. " + AEModelPath);
                }
                else if (!AEModelPath.Contains("ae", StringComparison.InvariantCultureIgnoreCase))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The ai model file might not be correct. It does not have 'ae' in the file name. " + AEModelPath);
                }

                if (String.IsNullOrEmpty(T5xxlModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. No T5 is configured.");
                }
                else if (!File.Exists(T5xxlModelPath))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The model cannot be started. The T5 model file cannot be found. " + T5xxlModelPath);
                }
                else if (!T5xxlModelPath.Contains("T5xx", StringComparison.InvariantCultureIgnoreCase))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The T5XXL model file might not be correct. It does not have 'T5XXL' in the file name. " + T5xxlModelPath);
                }

                return false;
            }
        }

        /// <summary>
        /// Builds the multithreaded Flux pipeline from the main GGUF file plus the CLIP, T5XXL and
        /// AE files.
        /// </summary>
        private DiffusionModel startModel(string ggufPath)
        {
            return ModelBuilder
                .Flux(ggufPath, ClipModelPath, T5xxlModelPath, AEModelPath)
                .WithMultithreading()
                .Build();
        }

        /// <summary>
        /// Parses the GGUF header through OzGGUFFile.Create, then logs its version, metadata count,
        /// tensor count, architecture and full metadata. If parsing fails, it returns false with
        /// Create's error.
        /// </summary>
        private bool loadModel(string path,out OzGGUFFile GGUFFile,out string error)
        {
            if (!OzGGUFFile.Create(path, out GGUFFile,out error))
            {
                return false;
            }

            OzLogger.Log(LogSource, LogLevel.Info, "[GGUF] Version: " + GGUFFile.VersionNumber);
            OzLogger.Log(LogSource, LogLevel.Info, "[GGUF] Metas: " + GGUFFile.MDCount);
            OzLogger.Log(LogSource, LogLevel.Info, "[GGUF] Tensors: " + GGUFFile.TensorCount);
            OzLogger.Log(LogSource, LogLevel.Info, "[GGUF] Architecture: " + GGUFFile.Architecture);

            string allMetaData = GGUFFile.MetaDescriptions();
            OzLogger.Log(LogSource, LogLevel.Info, "[GGUF]", allMetaData, false, false);

            return true;
        }

        /// <summary>
        /// Disposes the native model and clears both fields, so the next start rebuilds from the
        /// current paths. base.PerformStop runs last.
        /// </summary>
        protected override void PerformStop()
        {
            OzLogger.Log(LogSource, LogLevel.Info, "Stopping model");
            model.Dispose();
            model = null;
            GGUFFile = null;
            base.PerformStop();
        }

        /// <summary>
        /// Everyone gets the configure, events and unload tabs; the uninstall tab is added only
        /// when the session user is an admin.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tps = new List<OzProvidedTabPage>();

            tps.Add(OzGPC_EntityDetails.createTab_Configure(this));
            tps.Add(OzGPC_EntityDetails.createTab_Events(this));

            tps.Add(createTabUnload());

            if (OzFeatureAuthentication.Instance.IsAdmin(r.Session.UserID))
            {
                tps.Add(createTabUninstall());
            }

            return tps;
        }

        /// <summary>
        /// Creates a button-style entry with its tab hidden, ordered at 1000. Clicking it raises a
        /// button event handled by Unload_OnButtonClick.
        /// </summary>
        public OzProvidedTabPage createTabUnload()
        {
            var gpcStatistics = new OzGPC_Null();

            var ret = new OzProvidedTabPage("Unload", gpcStatistics, "OzIcon_Essentials/dislike.svg", OzVisibility.Visible, "OzOrangeControlButton OzControlButton")
            {
                RaiseButtonEvent = true,
                Order = 1000,
                TabVisible = OzVisibility.Hidden,
            };
            ret.OnButtonClick += Unload_OnButtonClick;
            return ret;
        }

        /// <summary>
        /// Unloading is done by stopping the model through the base Stop.
        /// </summary>
        private void Unload_OnButtonClick(object sender, OzAjaxUpdateArgs e)
        {
           base.Stop();
        }
    }
}
