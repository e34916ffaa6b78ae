/*
 * Declares the model's settings. Members marked DataMember are stored, and the OzA_Form attributes
 * place them on the configuration form. Newly created instances get defaults in
 * InitLoadedOrCreated2. GetModelDescription and SetModelDescription export and import a subset of
 * the settings as string pairs. PerformStart turns these values into library parameters in
 * createSessionParameters, and configureInference turns them into inference parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using LLama;
using LLama.Common;
using LLama.Native;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        /// <summary>
        /// Get the file name of the model file.
        /// </summary>
        protected override string GetDescription()
        {
            // A null or empty path falls back to the base description. Otherwise only the file
            // name is shown, so "C:\AIModels\a.gguf" gives "a.gguf".
            if (String.IsNullOrEmpty(modelPath))
                return base.GetDescription();
            else
                return Path.GetFileName(modelPath);
        }

        /// <summary>
        /// Specify the path of the model file. If the model path has changed the old model will need to be restarted.
        /// </summary>
        [DataMember]
        [OzA_Form("ModelPath", GroupBox = "Model", TabPage = "General", Order = 40, Label = "Model", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_ComboAIModels), Description = "Specify model file path. The model should be in GGUF format.", Below = "AI model files can be download in GGUF format from <a href='https://huggingface.co/models?library=gguf&sort=trending'>huggingface.co</a>. Save model files into C:\\AIModels " )]
        public string modelPath
        {
            // PerformStartSafe reads this only while no executor exists, because it returns early
            // once one is loaded. A changed path therefore takes effect only after a stop and a
            // new start.
            get;
            set;
        }

        /// <summary>
        /// This is a label.
        /// </summary>
        [OzA_Form("ModelHelp", GroupBox = "Model", TabPage = "General", Order = 45, Label = "", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_Label), Description = "Select a model designed for text generation. Text generation models can be used in conversations to provide responses to user questions.")]
        public string ModelHelp
        {
            get
            {
                // The help text comes from the form attribute. There is no setter and no
                // DataMember, so nothing is stored for this property.
                return String.Empty;
            }
        }

        // AntiPrompts

        /// <summary>
        /// Antiprompt strings; a list of strings that should cause the model to stop extending an ongoing conversation.
        /// Return sequences, words that will flag the end of the model's output. There can be multiple sequences, and the 
        /// sequence parameter can include multiple words if you separate them with spaces.
        /// Note: the model can work without antitokens.
        /// </summary>
        [DataMember]
        [OzA_Form("AntiPrompts", GroupBox = "Terminators", TabPage = "AI", Order = 190, GroupBoxHidden = true, Description = "Specify the words to used to terminate response generation.", Popup = "Separate words with a semicolon. These weres are called 'Antitokens' in AI.", Below = "Leave unchanged if unsure", Label = "Response end signal words", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextArea_3Lines) )]
        public string AntiPrompts
        {
            // configureInference_AntiPrompts splits this on semicolons, with "\;" standing for a
            // literal semicolon. Each entry gets "\n" prepended, so "User:;Assistant:" gives
            // "\nUser:" and "\nAssistant:". An entry starting with a backslash loses its first two
            // characters and gets no newline. If no entries are left, the list is "\nUser:". That
            // method writes the placeholder replacement back into this property.
            get;
            set;
        }

    
        /// <summary>
        /// Use custom temperature or not
        /// </summary>
        [DataMember]
        [OzA_Form("UseTemperature", GroupBox = "Creativity", TabPage = "AI", Order = 95, GroupBoxHidden= true, Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Enable temperature customization", Description = "You can customize the creativity level of your model, by setting a custom temperature value.", Popup = "Do not enable this if you are unsure"  )]
        public bool UseTemperature
        {
            // When this is false, configureInference builds a DefaultSamplingPipeline without
            // setting Temperature, so the library default applies. SetTemperature with a negative
            // value clears it. A parsed "Temperature" key in SetModelDescription sets it.
            get;
            set;
        }

        /// <summary>
        /// The value to use for the creativity (Temperature setting).
        /// Higher values will make the output more random.
        /// </summary>
        [DataMember]
        [OzA_Form("Temperature", GroupBox = "Creativity", TabPage = "AI", Order = 96, GroupBoxHidden = true, Type = typeof(OzGPC_TextBox), CSSStyle = "Width:80px", Label = "Creativity", After = "(0.00-3.00)", Description = "Set the creativity of the model (how much randomness should be added to the response). ", Popup = "0 means no randomness, the same (most probably the best) response will be returned every time.")]
        public float Temperature
        {
            // configureInference passes this to the sampling pipeline only while UseTemperature is
            // true.
            get;
            set;
        }

        /// <summary>
        /// How many GPULayers to execute on the GPU. The rest will be executed on the CPU.
        /// </summary>
        [DataMember]
        [OzA_Form("GPULayers", GroupBox = "GPU", TabPage = "HW", Order = 100, Type = typeof(OzGPC_NumberPickerInt), Label = "GPU use", After = "layers", Description = "Specify how many layers to offload to GPU. Please adjust it according to your GPU memory. More information: <br><a href='https://docs.example/p_8458-gpulayers.html'>https://docs.example/p_8458-gpulayers.html</a>", Popup = "The more layers you assign to the GPU the faster the reply generation will be. If the GPU has small RAM and cannot handle the request, the reply generation will fail and no reply will be returned to the user. Start with a smaller number and increase gradually for best performance.")]
        public int GPULayers
        {
            // Copied to ModelParams.GpuLayerCount. New instances start at 200.
            get;
            set;
        }

        // ContextWindowSize

        /// <summary>
        /// The model's context window, or the number of tokens in the entire interaction, including the input and the completion output.
        /// </summary>
        [DataMember]
        [OzA_Form("ContextWindowSize", GroupBox = "Context", TabPage = "HW", Order = 110, Type = typeof(OzGPC_NumberPickerInt), Label = "Context window size", After = "tokens", Description = "The context window is the short term memory of the AI. The AI will base his answer based the last words in the chat.", Popup = @"On average, one word is roughly equivalent to 1.3 tokens in English, 
            though this varies depending on the length and complexity of the word.
            <b>Short words</b> like 'a,' 'is,' or 'I' often count as a single token.<BR>
            <b>Longer words</b> or more complex words, like 'conversation' or 'transcript,' might take up multiple tokens.<BR>
            <b>Punctuation and spaces</b> are also counted as tokens.")]
        public int ContextWindowSize
        {
            // Cast to uint for ModelParams.ContextSize in an unchecked conversion, so a negative
            // value such as -1 becomes 4294967295. When loading fails, the error text in
            // PerformStartSafe suggests reducing this value.
            get;
            set;
        }

        /// <summary>
        /// The maximum number of tokens to generate
        /// </summary>
        [DataMember]
        [OzA_Form("ReplyTokenLimit", GroupBox = "Reply", TabPage = "HW", Order = 120, Type = typeof(OzGPC_NumberPickerInt), Label = "Reply token limit", After = "tokens", Description = "The maximum reply length should be limited. Set the maximum number of tokens the reply can contain.", Popup = @"On average, one word is roughly equivalent to 1.3 tokens in English, 
                    though this varies depending on the length and complexity of the word.
                    <b>Short words</b> like 'a,' 'is,' or 'I' often count as a single token.<BR>
                    <b>Longer words</b> or more complex words, like 'conversation' or 'transcript,' might take up multiple tokens.<BR>
                    <b>Punctuation and spaces</b> are also counted as tokens.")]
        public int ReplyTokenLimit
        {
            // configureInference uses this as MaxTokens only when GetMaxCompletionTokens returns 0
            // or less. A positive per-message limit takes precedence.
            get;
            set;
        }

        /// <summary>
        /// Has no DataMember or form attribute, so it is neither stored nor shown. Only the
        /// creation defaults and SetModelDescription set it.
        /// </summary>
        public int RepeatLastTokenCount
        {
            get;
            set;
        }

        /// <summary>
        /// Specify which GPU should be used if you have multiple.
        /// </summary>
        [DataMember]
        [OzA_Form("GPUToUse", GroupBox = "GPU", TabPage = "HW", Order = 125, Type = typeof(OzGPC_NumberPickerInt), Label = "Main GPU", Description = "Specify which GPU to use as the main GPU", Popup = "If you have 2 NVidia GPUs in the system 0 is the first, 0 is the second")]
        public int GPUToUse
        {
            // Copied to ModelParams.MainGpu.
            get;
            set;
        }

        /// <summary>
        /// Specify if Flash Attention should be used or not.
        /// </summary>
        [DataMember]
        [OzA_Form("UseFlashAttention", GroupBox = "Attention", TabPage = "HW", Order = 126, GroupBoxHidden = true, Type = typeof(OzGPC_CheckBox), Description = "You can improve response times by enabling flash attention", After = "Use flash attention", Label = "", LabelPosition = OzA.LabelPosition.Before, Popup = @"Flash Attention is an IO-aware exact attention algorithm designed to optimize memory usage during model inference. It uses a technique called tiling to reduce the number of memory reads and writes between the GPU's high bandwidth memory (HBM) and its on-chip SRAM1. This results in faster processing and more efficient use of memory resources")]
        public bool UseFlashAttention
        {
            // Copied to ModelParams.FlashAttention.
            get;
            set;
        }

        /// <summary>
        /// How to split the model across multiple GPUs
        /// </summary>
        [DataMember]
        [OzA_Form("GPUSplitMode", GroupBox = "GPU", TabPage = "HW", Order = 127, GroupBoxHidden =false, Type =typeof(OzGPC_ComboBox_Enum<OzEnum_AIModelSplitMode>), Description = "Select how to split work among GPUs", Label = "GPU split mode")]
        public OzEnum_AIModelSplitMode GPUSplitMode
        {
            // createSessionParameters maps None, Rows and Layers to the library's None, Row and
            // Layer modes. Any other value leaves ModelParams.SplitMode unset. New instances start
            // with Layers.
            get;
            set;
        }

        /// <summary>
        /// The keys written here are the ones SetModelDescription reads back, apart from
        /// RepeatLastTokensCount and AntiPrompts, which are only read. The numbers use the current
        /// culture, and float.TryParse on import uses it too, so 0.3 may appear as "0.3" or "0,3".
        /// </summary>
        public override Dictionary<string, string> GetModelDescription()
        {
            return new Dictionary<string, string>()
            {
                { "Model", modelPath },
                { "ContextWindowSize", ContextWindowSize.ToString()},
                { "GPULayers",GPULayers.ToString()},
                { "ReplyTokenLimit",ReplyTokenLimit.ToString()},
                { "Temperature",Temperature.ToString() },
            };
        }

        public override void SetModelDescription(Dictionary<string, string> description)
        {
            // A null dictionary leaves every setting unchanged.
            if (description == null)
                return;

            // A missing key leaves the matching property as it was.
            if( description.ContainsKey("Model"))
                modelPath = description["Model"];
            
            // A value that does not parse, such as "abc", is ignored, and the old setting stays.
            if (description.ContainsKey("ContextWindowSize") && int.TryParse(description["ContextWindowSize"], out int contextWindowSize))
                ContextWindowSize = contextWindowSize;
           
            if (description.ContainsKey("GPULayers") && int.TryParse(description["GPULayers"], out int gpuLayers))
                GPULayers = gpuLayers;
           
            if (description.ContainsKey("ReplyTokenLimit") && int.TryParse(description["ReplyTokenLimit"], out int replyTokenLimit))
                ReplyTokenLimit = replyTokenLimit;

            // Importing a temperature also switches UseTemperature on, so configureInference will
            // pass the value.
            if (description.ContainsKey("Temperature") && float.TryParse(description["Temperature"], out float temperature))
            {
                Temperature = temperature;
                UseTemperature = true;
            }

            // The key is spelled "RepeatLastTokensCount", unlike the property name. A parsed value
            // also sets UseTemperature.
            if (description.ContainsKey("RepeatLastTokensCount") && int.TryParse(description["RepeatLastTokensCount"], out int repeatLastTokenCount))
            {
                RepeatLastTokenCount = repeatLastTokenCount;
                UseTemperature = true;
            }

            if (description.ContainsKey("AntiPrompts"))
            {
                // Stored verbatim, with no parsing here. It is split later by
                // configureInference_AntiPrompts in the semicolon format.
                string antiPromptsJSON = description["AntiPrompts"];
                AntiPrompts = antiPromptsJSON;
            }
        }

        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Loaded instances keep their stored values; defaults are applied only on creation.
            if (createAction != OzCreateAction.Created)
            {
                return;
            }

            // If this file does not exist at start, OzGGUFFile.Create fails with "Model file not
            // found" and PerformStartSafe returns false.
            modelPath = @"C:\AIModels\Meta-Llama-3.1-8B-Instruct-Q4_K_M.gguf";

            ContextWindowSize = 30000;
            ReplyTokenLimit = 100000;
            GPULayers = 200;
            GPUSplitMode = OzEnum_AIModelSplitMode.Layers;
            // UseTemperature keeps its default of false, so this value is not applied until
            // temperature customization is enabled.
            Temperature = 0.30f;
            RepeatLastTokenCount = 0;
            // Parsed at inference time into "\nUser:" and "\nAssistant:".
            AntiPrompts = "User:;Assistant:";
        }

    }
}
