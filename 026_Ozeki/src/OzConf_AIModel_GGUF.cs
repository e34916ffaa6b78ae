using System;

namespace Ozeki
{
    /// <summary>
    /// Configuration for AI model GGUF
    /// </summary>
    [OzA_NiceTypeName("AI model GGUF")]
    public class OzConf_AIModel_GGUF : OzConfItem
    {
        /// <summary>
        /// path to the model file on the disk 
        /// </summary>
        [OzA_Doc("Path to the model")]
        [OzA_Config(DataTransformation.TrimData)]
        public string ModelPath
        {
            get { return GetConfigData<string>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// Finetune of the AI model
        /// </summary>
        [OzA_Doc("Finetune of the AI model.")]
        [OzA_Config(DataTransformation.TrimData)]
        public string ModelFinetune
        {
            get { return GetConfigData<string>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// number of gpu layers
        /// </summary>
        [OzA_Doc("Number of gpu nlayers")]
        [OzA_Config(DataTransformation.None)]
        public int GPUNumLayers
        {
            // Read as an int with no range check here; what zero or a negative value means is
            // decided by the code that uses it.
            get { return GetConfigData<int>(); }
            set { SetConfigData(value); }
        }

        

        /// <summary>
        /// Number of CPU threads
        /// </summary>
        [OzA_Doc("Number of CPU threads. Undefined negative values are intpreted as auto.")]
        [OzA_Config(DataTransformation.None)]
        public int CPUThreads
        {
            // Per the doc text, negative values that are not otherwise defined mean the thread
            // count is chosen automatically.
            get { return GetConfigData<int>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// number of paralell conversations at most
        /// </summary>
        [OzA_Doc("How many simultaneous conversations to process")]
        [OzA_Config(DataTransformation.None)]
        public int ParalellConversations
        {
            // A count of conversations handled at the same time; each one competes for the same
            // context and memory.
            get { return GetConfigData<int>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// Controls the context length.
        /// </summary>
        [OzA_Doc("Context length in KiloTokens.")]
        [OzA_Config(DataTransformation.None)]
        public int ContextLength
        {
            // The unit is thousands of tokens, so a value of 4 means a context of about 4,096
            // tokens if a kilotoken is 1,024, not 4 tokens.
            get { return GetConfigData<int>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// Determines if the model should run and take advantage of GPU.
        /// </summary>
        [OzA_Doc("Determines if the model should run and take advantage of GPU.")]
        [OzA_Config(DataTransformation.None)]
        public bool UseGPU
        {
            // The GPU is not used when no CUDA device is found at load time, because the AVX2 path
            // is then chosen whatever this says.
            get { return GetConfigData<bool>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// How available memory is used
        /// </summary>
        [OzA_Doc("How available memory is used")]
        [OzA_Config(DataTransformation.None)]
        public OzEnum_AIModelSplitMode LlamaSplitMode
        {
            // The Layers and Rows modes only make a difference with more than one GPU.
            get { return GetConfigData<OzEnum_AIModelSplitMode>(); }
            set { SetConfigData(value); }
        }

        /// <summary>
        /// Determines if tensors are checked when the model is loaded.
        /// </summary>
        [OzA_Doc("If to load ")]
        [OzA_Config(DataTransformation.None)]
        public Boolean CheckTensors
        {
            get { return GetConfigData<Boolean>(); }
            set { SetConfigData(value); }
        }

        

        /// <summary>
        /// Determine number of batches, relative to number of tokens processed
        /// .
        /// </summary>
        [OzA_Doc("Ratio of batches per token. High number like 20x means large GPU usage, low like 0.2x means low GPU usage.")]
        [OzA_Config(DataTransformation.None)]
        public float BatchToTokenRatio
        {
            // A multiplier on the number of tokens: 20 gives batches 20 times the token count and
            // high GPU use, 0.2 gives one fifth of it and low GPU use.
            get { return GetConfigData<float>(); }
            set { SetConfigData(value); }
        }
    }
}
