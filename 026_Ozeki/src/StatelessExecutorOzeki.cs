using System.Collections.Generic;
using System.Text;
using System.Threading;
using LLama;
using LLama.Abstractions;
using LLama.Common;
using LLama.Native;
using LLama.Transformers;
using Microsoft.Extensions.Logging;

namespace Ozeki
{
    /// <summary>
    /// The stateless executor of the library (each request gets a fresh context) with a blocking
    /// call that also measures the request: tokenization of the prompt, then the generation of
    /// the reply (OzPerformanceReport).
    /// </summary>
    public class StatelessExecutorOzeki : StatelessExecutor
    {
        private readonly LLamaWeights _weights;
        private readonly IContextParams _params;

        public StatelessExecutorOzeki(LLamaWeights weights, IContextParams @params, ILogger logger = null)
            : base(weights, @params, logger)
        {
            _weights = weights;
            _params = @params;
        }

        /// <summary>
        /// Where the model runs: the main GPU and the offloaded layers, or the CPU when the loaded
        /// native library cannot offload to a GPU.
        /// </summary>
        public string StateInformation
        {
            get
            {
                if (!NativeApi.llama_supports_gpu_offload())
                    return "CPU (no GPU offload in the loaded inference library)";

                var mp = _params as IModelParams;
                if (mp == null)
                    return "GPU";
                return "GPU " + mp.MainGpu + ", " + mp.GpuLayerCount + " layers offloaded";
            }
        }

        /// <summary>
        /// The text the model receives for a prompt: with ApplyTemplate the prompt becomes the user
        /// message of the model's own chat template, followed by the start of the assistant's turn
        /// (as the library's executor does it); otherwise the prompt itself.
        /// </summary>
        public string GetModelPrompt(string prompt)
        {
            if (!ApplyTemplate)
                return prompt;

            var template = new LLamaTemplate(_weights.NativeHandle) { AddAssistant = true };
            if (SystemMessage != null)
                template.Add("system", SystemMessage);
            template.Add("user", prompt);
            return PromptTemplateTransformer.ToModelPrompt(template);
        }

        /// <summary>
        /// Generates the reply to the prompt and waits for it. The report tells how many tokens the
        /// prompt and the reply had and how long each step took.
        /// </summary>
        public string InferSync(string prompt, ChatHistory chatHistory, out OzPerformanceReport report, IInferenceParams inferenceParams = null)
        {
            report = new OzPerformanceReport();
            report.Start();

            int inputTokens = _weights.Tokenize(GetModelPrompt(prompt), true, true, Encoding.UTF8).Length;
            report.TokenizationComplete(inputTokens);

            var sb = new StringBuilder();
            int outputTokens = 0;
            foreach (var piece in InferAsync(prompt, inferenceParams, CancellationToken.None).ToBlockingEnumerable())
            {
                sb.Append(piece);
                outputTokens++;
            }

            report.InferenceComplete(outputTokens);
            return sb.ToString();
        }
    }
}
