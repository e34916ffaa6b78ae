using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LLama;
using LLama.Sampling;
using LLama.Common;
using System.Text.Json;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        protected override bool AllowSecondTry()
        {
            return true;
        }

        public override bool UseGPU()
        {
            return true;
        }

        /// <summary>
        /// All inference goes through GenerateText.
        /// </summary>
        protected override bool InSafe(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
        {
            return GenerateText(input, chatHistory, out output, out errorMessage);
        }

        /// <summary>
        /// A negative value turns the custom temperature off and keeps the old Temperature; zero is
        /// accepted as a real setting.
        /// </summary>
        public void SetTemperature(float temperature)
        {
            if( temperature < 0f )
            {
                UseTemperature = false;
                return;
            }

            UseTemperature = true;
            Temperature = temperature;
        }

        /// <summary>
        /// Gets the model's response to the user's input.
        /// Makes a synchronous call to the AI processing service with a blocking wait.
        /// </summary>
        /// <param name="receivedMessage">Instance of ReceivedMessage</param>
        /// <param name="receivedChatHistory">Instance of ReceivedChatHistory/</param>
        /// <param name="reply">Instance of SentMessage</param>
        /// <param name="errorMessage">This is set to the error message if the call failed</param>
        /// <returns>Return true if the call succeeded and false otherwise.</returns>
        public bool GenerateText(OzMessage receivedMessage, OzChatHistory receivedChatHistory, out OzMessage reply, out string errorMessage)
        {
            // The start result is ignored here; a failed load shows up as a null executor below.
            Start(out string startErrorMessage);

            errorMessage = null;

            // If the status is startedwithwarnings it means the session could not be created
            // and the executor is null. The executorLoadError string contains more information.

            if (executor == null)
            {
                errorMessage = "The AI model executor could not start. " + this.executorLoadError;
                reply = CreateReplyMessage(receivedMessage, errorMessage);
                // A load failure returns true, with the error text sent back as the reply content.
                return true;
            }

            ChatHistory chatHistory = convertChatHistory(receivedChatHistory);

            // The new message is appended after the converted history, so it is always the last
            // turn in the prompt.
            chatHistory.AddMessage(AuthorRole.User, receivedMessage.Text);

            int maxCompletionTokens = GetMaxCompletionTokens(receivedMessage);

            var inferenceParams = configureInference(maxCompletionTokens);

            string replyText = getReplyText(executor, inferenceParams, chatHistory);

            if (string.IsNullOrEmpty(replyText))
            {
                errorMessage = "No response received from the model";
                reply = CreateReplyMessage(receivedMessage,errorMessage);
                // An empty reply, unlike a load failure, is reported as a failed call.
                return false;
            }

            reply = CreateReplyMessage(receivedMessage, replyText);
            return true;
        }

        private string getReplyText(StatelessExecutorOzeki executor, InferenceParams inferenceParams, ChatHistory chatHistory)
        {
            string replyText = waitForAIReplySync(executor, inferenceParams, chatHistory);

            return replyText;
        }

        private string waitForAIReplySync(StatelessExecutorOzeki executor,
                                          InferenceParams inferenceParams, ChatHistory chatHistory)
        {
            StringBuilder sb = new StringBuilder();

            string prompt = buildPromptWithHistory(chatHistory);

            // The trailing role label makes the model continue as the assistant, e.g. "User:
            // Hi\r\nAssistant:".
            prompt = prompt + "\r\nAssistant:";

            string response = executor.InferSync(prompt, chatHistory, out OzPerformanceReport report, inferenceParams); ;

            // Trimmed first so cleanReply's markers are found against the text itself.
            response = cleanReply(response.Trim());

            string performanceReportStr = report.StringReport();

            OzLogger.Log(LogSource, LogLevel.Information, performanceReportStr);

            return response;
        }
      

        /// <summary>
        /// Keeps only the text after a leading "assistant" or any "Assistant:" marker and drops everything
        /// from the last "\nUser" line on.
        /// </summary>
        private string cleanReply(string reply)
        {
            int assistantPos = reply.StartsWith("assistant", StringComparison.Ordinal) ? 0 : -1;
            if (assistantPos > -1)
                reply = reply.Substring(assistantPos + "assistant".Length);

            int assistantMarkerPos = reply.IndexOf("Assistant:");
            if (assistantMarkerPos > -1)
                reply = reply.Substring(assistantMarkerPos + 10);

            int lastUserPos = reply.LastIndexOf("\nUser");
            if (lastUserPos > 0)
                reply = reply.Substring(0, lastUserPos);
            


            return reply.Trim();
        }

        private string buildPromptWithHistory(ChatHistory chatHistory)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var message in chatHistory.Messages)
            {
                // One line per turn, e.g. "User: Hello"; the final Trim drops the last newline.
                sb.AppendLine(getRoleName(message.AuthorRole) + " " + message.Content);
            }

            return sb.ToString().Trim();
        }

        private string getRoleName(AuthorRole authorRole)
        {
            switch (authorRole)
            {
                case AuthorRole.User:
                    return "User:";

                case AuthorRole.Assistant:
                    return "Assistant:";

                // Any other role, System included, is labelled "System:".
                default:
                    return "System:";
            }
        }

        /// <summary>
        /// Creates an InferenceParams instance and populates its SamplingPipeline,
        /// AntiPrompts and MaxTokens properties with the value of the respective
        /// properties of this instance.
        /// </summary>
        private InferenceParams configureInference(int maxCompletionTokens)
        {
            // A positive per-message limit wins; 0 falls back to ReplyTokenLimit, which is 100000
            // by default.
            InferenceParams inferenceParams = new InferenceParams()
            {
                MaxTokens = maxCompletionTokens > 0 ? maxCompletionTokens : this.ReplyTokenLimit,
                AntiPrompts = configureInference_AntiPrompts().ToArray()
            };

            // No configured temperature means to not provide the property to the sampling pipeline
            // and use the default value, else provide it.
            if (this.UseTemperature)
            {
                inferenceParams.SamplingPipeline = new LLama.Sampling.DefaultSamplingPipeline()
                {
                    Temperature = this.Temperature
                };
            }
            else
            {
                // A pipeline is always set, so the library's own temperature applies when the
                // switch is off.
                inferenceParams.SamplingPipeline = new LLama.Sampling.DefaultSamplingPipeline();
            }

            return inferenceParams;
        }


        /// <summary>
        /// Convert OzChatHistory to native LLama chat history
        /// </summary>
        private ChatHistory convertChatHistory(OzChatHistory history)
        {
            ChatHistory chatHistory = new ChatHistory();

            foreach (var message in history.Messages)
            {
                chatHistory.AddMessage(autorRoleToInt(message.AuthorRole), message.Content);
            }

            return chatHistory;
        }

        private LLama.Common.AuthorRole autorRoleToInt( OzChatAuthorRole ozChatAuthor)
        {
            switch( ozChatAuthor )
            {
                case OzChatAuthorRole.System:
                    return AuthorRole.System;

                case OzChatAuthorRole.Assistant:
                    return AuthorRole.Assistant;

                case OzChatAuthorRole.User:
                    return AuthorRole.User;
                                       
                // Roles not listed above are sent as Assistant.
                default:
                    return AuthorRole.Assistant;
            }
        }

        /// <summary>
        /// Configures the anti prompts from the semicolon separated AntiPrompts parameter.
        /// </summary>
        private List<string> configureInference_AntiPrompts()
        {
            // The escape replacement is written back to AntiPrompts, so the stored text changes
            // after the first request.
            var antiPrompts = new List<string>();

            // Step 1: Temporarily replace escaped semicolons (`\;`) with a placeholder
            AntiPrompts = AntiPrompts.Replace(@"\;", "__SEMICOLON__");

            // Step 2: Split the string by semicolons
            var parts = AntiPrompts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Step 3: Process each part
            foreach (var part in parts)
            {
                var trimmedPart = part.Trim();

                // RemoveEmptyEntries only drops empty strings; whitespace-only parts are skipped
                // here after trimming.
                if (trimmedPart.Length == 0)
                    continue;

                // Only a part that is exactly an escaped semicolon becomes a lone ";" stop string.
                if (trimmedPart == "__SEMICOLON__")
                {
                    // If the placeholder is present, add the unescaped semicolon
                    antiPrompts.Add(";");
                }
                else if(trimmedPart.StartsWith(@"\"))
                {
                    // Parts starting with a backslash are added without the leading newline.
                    antiPrompts.Add(trimmedPart.Substring(2));
                }
                else
                {
                    // Otherwise, add the part with '\n' prepended
                    antiPrompts.Add("\n" + trimmedPart);
                }
            }

            // With no usable entries, generation still stops at a new "User:" line.
            if (antiPrompts.Count == 0)
                antiPrompts.Add("\nUser:");

            return antiPrompts;
        }

        /// <summary>
        /// For debug purposes only.
        /// </summary>
        private string messageToString(OzMessage m, bool useOriginal = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(m.FromAddress + "->" + m.ToAddress + "\n");

            // With useOriginal, the OriginalMessageText tag is shown instead of the current text
            // when present.
            if( useOriginal && m.Tags.ContainsTag("OriginalMessageText"))
            {
                string text = m.Tags.GetTag("OriginalMessageText");
                sb.AppendLine(text);
            }
            else
            {
                sb.AppendLine(m.Text);
            }

            return sb.ToString();
        }
    }
}
