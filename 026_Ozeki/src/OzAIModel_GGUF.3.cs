/*
 * Configures and runs a local GGUF chat model through the LLama library. Its editable settings are
 * persisted as data members and can also be exchanged as a string dictionary. Starting parses the
 * GGUF header, refuses flux architectures, loads the weights and builds a StatelessExecutorOzeki.
 * That start runs as a job on the feature's CUDA thread when one exists, and otherwise under a
 * lock on this instance. GenerateText starts the model on demand, flattens the chat history into
 * role-prefixed lines, runs inference with antiprompts and an optional temperature, and cleans the
 * reply. Stopping disposes the weights and clears the executor, so the next request loads the
 * model again.
 */
using LLama;
using LLama.Abstractions;
using LLama.Common;
using LLama.Native;
using LLama.Sampling;
using Microsoft.Extensions.Logging;
using System.Buffers.Text;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.Serialization;
using System.Text.Json;

namespace Ozeki;

[DataContract(Name = "OzAIModel_GGUF", Namespace = "Ozeki")]
[OzA_NiceTypeName("GGUF Model", ShortName = "GGUF")]
[OzA_Icon(Icon)]
[OzA_Description("The GGUF model is a local AI model that offer chat capability. It is in the GGUF format. It can be used to take input and convert it into an output using the selected neural network. GGUF models can be downloaded from <a href='https://huggingface.co'>huggingface.co</a>")]
public class OzAIModel_GGUF : OzAIModel, IOzAITemperature
{
	public const string Icon = "OzIcon_social_media/014-compass.svg";

	// 0. General

	// 0. General - Model

	private ILLamaExecutor? executor = null;
	/// <summary>
	/// Loaded weights, owned by this instance. They are disposed on stop, or right away when
	/// executor creation fails, and are non-null together with executor after a successful start.
	/// </summary>
	private LLamaWeights? model = null;
	/// <summary>
	/// Last start failure text, appended to the error GenerateText reports when no executor is
	/// available. It is reset to empty at each load attempt.
	/// </summary>
	private string? executorLoadError = null;
	/// <summary>
	/// Parsed header of the model file, used for the architecture check and cleared on stop.
	/// </summary>
	private OzGGUFFile? GGUFFile = null;
	/// <summary>
	/// Signalled by the CUDA-thread job when loading finishes, so PerformStartInThread can block
	/// until then.
	/// </summary>
	private ManualResetEvent? me = null;
	/// <summary>
	/// Shows only the file name of the model path, so "C:\AIModels\x.gguf" gives "x.gguf". It falls
	/// back to the base description when no path is set.
	/// </summary>
	protected override string GetDescription()
	{
		if (string.IsNullOrEmpty(modelPath))
			return base.GetDescription();

		return Path.GetFileName(modelPath);
	}

	[DataMember]
	[OzA_Form("ModelPath", Label = "Model",
		Order = 40,
		Type = typeof(OzGPC_ComboAIModels),
		GroupBox = "Model",
		TabPage = "General",
		Description = "Specify model file path. The model should be in GGUF format.",
		Below = "AI model files can be download in GGUF format from <a href='https://huggingface.co/models?library=gguf&sort=trending'>huggingface.co</a>. Save model files into C:\\AIModels ",
		LabelPosition = OzA.LabelPosition.Before)]
	public string modelPath { get; set; }

	/// <summary>
	/// Not a DataMember: a read-only empty value whose form entry only displays help text.
	/// </summary>
	[OzA_Form("ModelHelp", Label = "",
		Order = 45,
		Type = typeof(OzGPC_Label),
		GroupBox = "Model",
		TabPage = "General",
		Description = "Select a model designed for text generation. Text generation models can be used in conversations to provide responses to user questions.",
		LabelPosition = OzA.LabelPosition.Before)]
	public string ModelHelp => System.String.Empty;

	/// <summary>
	/// Semicolon-separated stop strings, parsed by configureInference_AntiPrompts; a backslash
	/// before a semicolon marks a literal semicolon.
	/// </summary>
	[DataMember]
	[OzA_Form("AntiPrompts", Label = "Response end signal words",
		Order = 90,
		Type = typeof(OzGPC_TextArea_3Lines),
		GroupBox = "Terminators",
		GroupBoxHidden = true,
		TabPage = "AI",
		Description = "Specify the words to used to terminate response generation.",
		Popup = "Separate words with a semicolon. These weres are called 'Antitokens' in AI.",
		Below = "Leave unchanged if unsure",
		LabelPosition = OzA.LabelPosition.Before)]
	public string AntiPrompts { get; set; }

	[DataMember]
	[OzA_Form("UseTemperature", Label = "",
		Order = 95,
		GroupBox = "Creativity",
		GroupBoxHidden = true,
		Type = typeof(OzGPC_CheckBox),
		TabPage = "AI",
		After = "Enable temperature customization",
		Description = "You can customize the creativity level of your model, by setting a custom temperature value.",
		Popup = "Do not enable this if you are unsure",
		LabelPosition = OzA.LabelPosition.Before)]
	public bool UseTemperature { get; set; }

	/// <summary>
	/// Read only when UseTemperature is set; otherwise the sampler keeps its own default
	/// temperature.
	/// </summary>
	[DataMember]
	[OzA_Form("Temperature", Label = "Creativity",
		Order = 96,
		GroupBox = "Creativity",
		GroupBoxHidden = true,
		Type = typeof(OzGPC_TextBox),
		TabPage = "AI",
		CSSStyle = "Width:80px",
		After = "(0.00-3.00)",
		Description = "Set the creativity of the model (how much randomness should be added to the response). ",
		Popup = "0 means no randomness, the same (most probably the best) response will be returned every time.")]
	public float Temperature { get; set; }

	/// <summary>
	/// Not a DataMember, so it is not persisted; it is set from the creation defaults and from
	/// SetModelDescription.
	/// </summary>
	public int RepeatLastTokenCount { get; set; }

	//  0. General - Hardware

	[DataMember]
	[OzA_Form("GPULayers", Label = "GPU use",
		Order = 100,
		Type = typeof(OzGPC_NumberPickerInt),
		After = "layers",
		Description = "Specify how many layers to offload to GPU. Please adjust it according to your GPU memory. More information: <br><a href='https://docs.example/p_8458-gpulayers.html'>https://docs.example/p_8458-gpulayers.html</a>",
		Popup = "The more layers you assign to the GPU the faster the reply generation will be. If the GPU has small RAM and cannot handle the request, the reply generation will fail and no reply will be returned to the user. Start with a smaller number and increase gradually for best performance.",
		TabPage = "HW",
		GroupBox = "GPU")]
	public int GPULayers { get; set; }

	/// <summary>
	/// Cast to uint for ModelParams.ContextSize, so a negative value would wrap to a huge size.
	/// </summary>
	[DataMember]
	[OzA_Form("ContextWindowSize", Label = "Context window size",
		Order = 110,
		Type = typeof(OzGPC_NumberPickerInt),
		After = "tokens",
		Popup = "On average, one word is roughly equivalent to 1.3 tokens in English, \r\n            though this varies depending on the length and complexity of the word.\r\n            <b>Short words</b> like 'a,' 'is,' or 'I' often count as a single token.<BR>\r\n            <b>Longer words</b> or more complex words, like 'conversation' or 'transcript,' might take up multiple tokens.<BR>\r\n            <b>Punctuation and spaces</b> are also counted as tokens.",
		Description = "The context window is the short term memory of the AI. The AI will base his answer based the last words in the chat.",
		TabPage = "HW",
		GroupBox = "Context")]
	public int ContextWindowSize { get; set; }

	/// <summary>
	/// Becomes MaxTokens only when GetMaxCompletionTokens returns zero or less for the message.
	/// </summary>
	[DataMember]
	[OzA_Form("ReplyTokenLimit", Label = "Reply token limit",
		Order = 120,
		Type = typeof(OzGPC_NumberPickerInt),
		After = "tokens",
		Popup = "On average, one word is roughly equivalent to 1.3 tokens in English, \r\n                    though this varies depending on the length and complexity of the word.\r\n                    <b>Short words</b> like 'a,' 'is,' or 'I' often count as a single token.<BR>\r\n                    <b>Longer words</b> or more complex words, like 'conversation' or 'transcript,' might take up multiple tokens.<BR>\r\n                    <b>Punctuation and spaces</b> are also counted as tokens.",
		Description = "The maximum reply length should be limited. Set the maximum number of tokens the reply can contain.",
		TabPage = "HW",
		GroupBox = "Reply")]
	public int ReplyTokenLimit { get; set; }

	/// <summary>
	/// Passed unchanged as ModelParams.MainGpu.
	/// </summary>
	[DataMember]
	[OzA_Form("GPUToUse", Label = "Main GPU",
		Order = 125,
		Type = typeof(OzGPC_NumberPickerInt),
		Popup = "If you have 2 NVidia GPUs in the system 0 is the first, 0 is the second",
		Description = "Specify which GPU to use as the main GPU",
		TabPage = "HW",
		GroupBox = "GPU")]
	public int GPUToUse { get; set; }

	[DataMember]
	[OzA_Form("UseFlashAttention", Label = "",
		Order = 126,
		GroupBox = "Attention",
		GroupBoxHidden = true,
		Type = typeof(OzGPC_CheckBox),
		Description = "You can improve response times by enabling flash attention",
		After = "Use flash attention",
		Popup = "Flash Attention is an IO-aware exact attention algorithm designed to optimize memory usage during model inference. " +
		"It uses a technique called tiling to reduce the number of memory reads and writes between the GPU's high bandwidth memory (HBM) and its on-chip SRAM1. " +
		"This results in faster processing and more efficient use of memory resources",
		TabPage = "HW",
		LabelPosition = OzA.LabelPosition.Before)]
	public bool UseFlashAttention { get; set; }

	/// <summary>
	/// Mapped onto the library's split mode in createSessionParameters; new instances get Layers
	/// when more than one CUDA device is counted.
	/// </summary>
	[DataMember]
	[OzA_Form("GPUSplitMode", Label = "GPU split mode",
		Order = 127,
		GroupBoxHidden = false,
		Type = typeof(OzGPC_ComboBox_Enum<OzEnum_AIModelSplitMode>),
		Description = "Select how to split work among GPUs",
		TabPage = "HW",
		GroupBox = "GPU")]
	public OzEnum_AIModelSplitMode GPUSplitMode { get; set; }


	/// <summary>
	/// Exports the core settings as strings with current-culture formatting. SetModelDescription
	/// reads the same keys back, plus RepeatLastTokensCount and AntiPrompts, which are not exported
	/// here.
	/// </summary>
	public override Dictionary<string, string> GetModelDescription()
	{
		return new Dictionary<string, string>()
		{
		{ "Model", modelPath },
		{ "ContextWindowSize",  ContextWindowSize.ToString() },
		{ "GPULayers",  GPULayers.ToString() },
		{ "ReplyTokenLimit",  ReplyTokenLimit.ToString() },
		{ "Temperature",  Temperature.ToString() },
		};
	}


	/// <summary>
	/// Applies only keys that are present and parse; a number that fails to parse leaves the
	/// current value. Parsing uses the current culture, matching the ToString calls in
	/// GetModelDescription.
	/// </summary>
	public override void SetModelDescription(Dictionary<string, string> description)
	{
		if (description == null)
			return;

		if (description.ContainsKey("Model"))
			modelPath = description["Model"];

		if (description.ContainsKey("ContextWindowSize"))
		{
			if (int.TryParse(description["ContextWindowSize"], out int v1))
				ContextWindowSize = v1;
		}

		if (description.ContainsKey("GPULayers"))
		{
			if (int.TryParse(description["GPULayers"], out int v2))
				GPULayers = v2;
		}

		if (description.ContainsKey("ReplyTokenLimit"))
		{
			if (int.TryParse(description["ReplyTokenLimit"], out int v3))
				ReplyTokenLimit = v3;
		}

		if (description.ContainsKey("Temperature"))
		{
			if (float.TryParse(description["Temperature"], out float v4))
			{
				Temperature = v4;
				// A parsed temperature also turns custom temperature sampling on.
				UseTemperature = true;
			}
		}
		if (description.ContainsKey("RepeatLastTokensCount"))
		{
			if (int.TryParse(description["RepeatLastTokensCount"], out int v5))
			{
				RepeatLastTokenCount = v5;
				// The key spelling differs from the property name; a parsed value here also sets
				// UseTemperature.
				UseTemperature = true;
			}
		}

		if (description.ContainsKey("AntiPrompts"))
		{
			// Taken verbatim; escapes and splitting are handled later, when inference is
			// configured.
			var v6 = description["AntiPrompts"];

			AntiPrompts = v6;
		}
	}


	/// <summary>
	/// Fills defaults only for a freshly created instance; loaded instances keep their persisted
	/// values.
	/// </summary>
	protected override void InitLoadedOrCreated2(OzCreateAction createAction)
	{
		if (createAction != OzCreateAction.Created)
			return;

		modelPath = @"C:\AIModels\Meta-Llama-3.1-8B-Instruct-Q4_K_M.gguf";
		ContextWindowSize = 2000;
		GPULayers = 200;
		// Layer splitting is chosen only when two or more CUDA devices are reported; otherwise the
		// enum keeps its default value.
		if (hasMultipleCUDADevices())
			GPUSplitMode = OzEnum_AIModelSplitMode.Layers;

		ReplyTokenLimit = 1000;
		Temperature = 0.3f;
		RepeatLastTokenCount = 0;

		// After parsing, this yields the stop strings "\nUser:" and "\nAssistant:", ending the
		// reply when the model starts a new turn.
		AntiPrompts = "User:;Assistant:";
	}

	/// <summary>
	/// A count of 2 or more gives true; 0, 1 or a negative count gives false.
	/// </summary>
	private bool hasMultipleCUDADevices()
	{
		if (OzFeatureAIGGUF.CudaDeviceCount <= 1)
			return false;

		return true;
	}


	protected override bool AllowSecondTry()
	{
		return true;
	}


	public override bool UseGPU()
	{
		return true;
	}


	protected override bool InSafe(OzMessage input, OzChatHistory chatHistory, out OzMessage output, out string errorMessage)
	{
		return GenerateText(input, chatHistory, out output, out errorMessage);
	}

	/// <summary>
	/// State text comes from the executor only when it is a StatelessExecutorOzeki; before a start
	/// it is "No information".
	/// </summary>
	[OzA_Details_ControlTable("GPU info", Section = "State", Order = 10)]
	public string GPUInformation
	{
		get
		{
			{
				var e = executor as StatelessExecutorOzeki;
				if (e == null)
					return "No information";

				if (e == null)
					return "GPU not assigned";

				return e.StateInformation;
			}
		}
	}




	/// <summary>
	/// A negative value switches custom temperature off and keeps the stored Temperature. Zero or
	/// more enables it, so -1 disables it and 0.7 enables it with 0.7.
	/// </summary>
	public void SetTemperature(float temperature)
	{
		if (temperature < 0)
		{
			UseTemperature = false;
			return;
		}

		UseTemperature = true;
		Temperature = temperature;
	}




	/// <summary>
	/// Returns true even when the executor could not start, with the error text as the reply; it
	/// returns false only when the cleaned reply is empty.
	/// </summary>
	public bool GenerateText(OzMessage receivedMessage,
						OzChatHistory receivedChatHistory,
						out OzMessage reply,
						out string errorMessage)
	{
		// Start runs before every request; once an executor exists, PerformStartSafe returns
		// early. The error from Start is discarded in favour of executorLoadError.
		Start(out string ignore);

		errorMessage = null;
		if (executor == null)
		{
			errorMessage = "The AI model executor could not start. " + executorLoadError;
			reply = CreateReplyMessage(receivedMessage, errorMessage);
			return true;
		}

		// The copy is made before the user message is added to receivedChatHistory, so the prompt
		// holds that message once: buildPromptWithHistory appends it to the copy.
		var chatHistory = convertChatHistory(receivedChatHistory);
		receivedChatHistory.AddMessage(OzChatAuthorRole.User, receivedMessage.Text);

		// A positive per-message limit overrides ReplyTokenLimit in configureInference.
		var maxCompletionTokens = this.GetMaxCompletionTokens(receivedMessage);

		var inferenceParams = configureInference(maxCompletionTokens);

		string reply_text = null;

		// The synchronous path serves the executor this class creates; the async branch covers any
		// other ILLamaExecutor and blocks on Result.
		if (executor is StatelessExecutorOzeki)
		{
			var sle = executor as StatelessExecutorOzeki;
			reply_text = waitForAIReplySync(sle, inferenceParams, chatHistory, receivedMessage);
		}
		else
		{
			// Task.Run runs the async enumeration on the thread pool, so the blocking Result does
			// not wait on a captured synchronization context.
			var task = Task.Run(async () => await waitForAIReply(executor, inferenceParams, chatHistory, receivedMessage));
			reply_text = task.Result;
		}

		// A reply that is empty after cleaning counts as no response, for example a model output
		// of just "assistant".
		if (string.IsNullOrEmpty(reply_text))
		{
			errorMessage = "No response received from the model";
			reply = CreateReplyMessage(receivedMessage, errorMessage);
			return false;
		}

		reply = CreateReplyMessage(receivedMessage, reply_text);

		return true;
	}

	/// <summary>
	/// Streams tokens into one string, then trims and cleans it; unlike the sync path it adds no
	/// trailing "Assistant:" cue.
	/// </summary>
	private async Task<string> waitForAIReply(ILLamaExecutor executor, InferenceParams inferenceParams, LLama.Common.ChatHistory chatHistory, OzMessage message)
	{
		string userinput = message.Text;
		StringBuilder replyBuilder = new StringBuilder();
		string fullPrompt = buildPromptWithHistory(userinput, chatHistory).Trim();

		await foreach (var text in executor.InferAsync(fullPrompt, inferenceParams))
		{
			replyBuilder.Append(text);
		}

		var reply = replyBuilder.ToString();

		reply = reply.Trim();
		reply = cleanReply(reply);
		return reply;
	}

	/// <summary>
	/// Adds an "Assistant:" line so the model continues as the assistant, then logs the report the
	/// executor returns.
	/// </summary>
	private String waitForAIReplySync(StatelessExecutorOzeki executor, InferenceParams inferenceParams, LLama.Common.ChatHistory chatHistory, OzMessage message)
	{
		string userinput = message.Text;
		StringBuilder replyBuilder = new StringBuilder();
		string fullPrompt = buildPromptWithHistory(userinput, chatHistory).Trim();
		fullPrompt += "\r\nAssistant:";

		var reply = executor.InferSync(fullPrompt, chatHistory, out var report, inferenceParams);
		reply = reply.Trim();
		reply = cleanReply(reply);

		var rep = report.StringReport();
		OzLogger.Log(LogSource, LogLevel.Information, rep);

		return reply;
	}


	/// <summary>
	/// Keeps only the text after a leading "assistant" or any "Assistant:" marker and drops anything
	/// from a later "\nUser" line onward. The offset of 10 is the length of "Assistant:". Because of
	/// the "&gt; 0" test, a "\nUser" at position 0 is kept.
	/// </summary>
	private string cleanReply(string reply)
	{
		// Matches only an exact lowercase "assistant" prefix; "Assistant:" is handled by the next
		// step.
		int index = reply.StartsWith("assistant", StringComparison.Ordinal) ? 0 : -1;
		if (index > -1)
			reply = reply.Substring(index + "assistant".Length);

		index = reply.IndexOf("Assistant:");
		if (index > -1)
			reply = reply.Substring(index + 10);

		// Example: "Assistant: Hi\nUser: next" becomes " Hi\nUser: next" after the marker step;
		// the last "\nUser" is at index 3, so the result is "Hi".
		index = reply.LastIndexOf("\nUser");

		if (index > 0)
			reply = reply.Substring(0, index);


		return reply.Trim();
	}

	/// <summary>
	/// Mutates the passed history by appending the user input, then writes one line per message, so
	/// a user message "Hello" becomes "User: Hello".
	/// </summary>
	private string buildPromptWithHistory(string userinput, LLama.Common.ChatHistory chatHistory)
	{
		StringBuilder sb = new StringBuilder();
		chatHistory.AddMessage(LLama.Common.AuthorRole.User, userinput);
		foreach (var msg in chatHistory.Messages)
		{
			sb.AppendLine(getRoleName(msg.AuthorRole) + " " + msg.Content);
		}

		return sb.ToString();

	}

	/// <summary>
	/// System and any other role are written as "System:".
	/// </summary>
	private string getRoleName(AuthorRole authorRole)
	{
		switch (authorRole)
		{
			case AuthorRole.User:
				return "User:";

			case AuthorRole.Assistant:
				return "Assistant:";

			default:
				return "System:";

		}
	}

	/// <summary>
	/// Example: a per-message limit of 0 with ReplyTokenLimit 1000 gives MaxTokens 1000. A
	/// temperature is set on the sampling pipeline only when UseTemperature is on.
	/// </summary>
	private InferenceParams configureInference(int maxCompletionTokens)
	{
		InferenceParams inferenceParams = new InferenceParams()
		{
			MaxTokens = maxCompletionTokens > 0 ? maxCompletionTokens : this.ReplyTokenLimit,
			AntiPrompts = configureInference_AntiPrompts().ToArray(), // model specific end of text signal

			SamplingPipeline = UseTemperature == false ?
			new DefaultSamplingPipeline()
			: new DefaultSamplingPipeline()
			{ Temperature = (this.Temperature) }, // 0 is the most conservative

		};
		return inferenceParams;
	}

	/// <summary>
	/// Copies each message in order into a new library history, mapping roles through
	/// autorRoleToInt.
	/// </summary>
	private LLama.Common.ChatHistory convertChatHistory(OzChatHistory history)
	{
		LLama.Common.ChatHistory res = new LLama.Common.ChatHistory();
		var messages = history.Messages;
		foreach (OzChatMessage m in messages)
		{
			res.AddMessage(autorRoleToInt(m.AuthorRole), m.Content);
		}

		return res;
	}

	/// <summary>
	/// Documents map to System; any role not listed falls back to Assistant.
	/// </summary>
	private AuthorRole autorRoleToInt(OzChatAuthorRole ozChatAuthor)
	{
		switch (ozChatAuthor)
		{
			case OzChatAuthorRole.Documents:
				return AuthorRole.System;

			case OzChatAuthorRole.Assistant:
				return AuthorRole.Assistant;

			case OzChatAuthorRole.User:
				return AuthorRole.User;

			default:
				return AuthorRole.Assistant;
		}
	}

	/// <summary>
	/// Example: "User:;Assistant:" gives "\nUser:" and "\nAssistant:". An entry starting with a
	/// backslash loses its first two characters and gets no newline prefix, so "\#END" gives "END".
	/// </summary>
	private List<string> configureInference_AntiPrompts()
	{
		List<string> antiPrompts = new List<string>();

		// The replacement is stored back into AntiPrompts, so the saved setting then holds the
		// placeholder instead of "\;". The placeholder becomes ";" again only when it forms a
		// whole entry.
		AntiPrompts = AntiPrompts.Replace(@"\;", "__SEMICOLON__");



		var ss = AntiPrompts.Split(';', StringSplitOptions.RemoveEmptyEntries);

		foreach (var s in ss)
		{
			var ss2 = s.Trim();
			if (ss2.Length == 0)
				continue;

			if (ss2 == "__SEMICOLON__")
			{
				antiPrompts.Add(";");
				continue;
			}

			if (ss2.StartsWith(@"\"))
			{
				antiPrompts.Add(ss2.Substring(2));
				continue;
			}


			antiPrompts.Add("\n" + ss2);
		}

		// An empty or whitespace-only setting falls back to a single "\nUser:" stop string.
		if (antiPrompts.Count == 0)
			antiPrompts.Add("\nUser:");

		return antiPrompts;
	}

	/// <summary>
	/// Writes "from-&gt;to" followed by the message text. When useOriginal is set and the
	/// OriginalMessageText tag exists, the tag's text is used instead.
	/// </summary>
	private string messageToString(OzMessage m, bool useOriginal = false)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(m.FromAddress + "->" + m.ToAddress + "\n");

		if (useOriginal && m.Tags.ContainsTag("OriginalMessageText"))
		{
			var text = m.Tags.GetTag("OriginalMessageText");
			sb.AppendLine(text);
		}
		else
			sb.AppendLine(m.Text);

		return sb.ToString();

	}





	/// <summary>
	/// Loading runs as a job on the feature's CUDA thread when one is provided; otherwise it runs
	/// on the caller's thread.
	/// </summary>
	protected override bool PerformStart(out string errorMessage)
	{
		if (OzFeatureAIGGUF.Instance.CUDAThread != null)
		{
			return PerformStartInThread(out errorMessage);
		}

		return PerformStartNormal(out errorMessage);
	}





	/// <summary>
	/// The lock on this instance keeps concurrent starts from both building an executor; the second
	/// caller finds executor set and gets true.
	/// </summary>
	protected bool PerformStartNormal(out string errorMessage)
	{
		lock (this)
		{
			var ret = this.PerformStartSafe(out errorMessage);
			if (ret == false)
			{
				executorLoadError = errorMessage;
				OzLogger.Log(LogSource, LogLevel.Warning, "Model startup failed. Check the LLama logs by clicking on Tools in the Ozeki AI studio app");
			}
			return ret;
		}
	}

	/// <summary>
	/// Queues the load as a job and waits on me until the job signals; ret and errorMessage are
	/// captured by the lambda and read after WaitOne. A thrown exception is logged and leaves ret
	/// false with a null error.
	/// </summary>
	protected bool PerformStartInThread(out string error)
	{
		OzFeatureAIGGUF.Instance.Initialize();

		bool ret = false;
		string errorMessage = null;

		me = new ManualResetEvent(false);
		OzFeatureAIGGUF.Instance.CUDAThread.RunJobSync("OzAIModel_GGUF/PerformStart", () =>
		{
			lock (this)
			{
				try
				{
					ret = this.PerformStartSafe(out errorMessage);

					if (ret == false)
					{
						executorLoadError = errorMessage;
						OzLogger.Log(LogSource, LogLevel.Warning, "Model startup failed. Check the LLama logs by clicking on Tools in the Ozeki AI studio app.");
					}
				}
				catch (Exception ex)
				{
					OzLogger.Log(LogSource, LogLevel.Error, "Model startup error. " + ex.Message);
				}
			}
			// Set after the catch and outside the lock, so the waiter is released whether the load
			// succeeded, failed or threw.
			me.Set();
		});

		me.WaitOne();
		error = errorMessage;
		return ret;
	}


	protected bool PerformStartSafe(out string error)
	{
		// CUDA initialisation is requested on every start, before the early return for an existing
		// executor.
		OzFeatureAIGGUF.Instance.InitCuda();

		error = null;
		if (executor != null)
		{
			return true;
		}

		// Cleared so that a failure text from an earlier attempt is not reported after a retry.
		executorLoadError = "";

		try
		{
			OzLogger.Log(LogSource, LogLevel.Information, "Using model: " + modelPath);

			// Serialises loading on the lock object GetModelFileLock returns for this path.
			lock (OzAIModel.GetModelFileLock(modelPath))
			{
				if (!loadModel(modelPath, out GGUFFile, out string gufError))
				{
					error = "Model loaded failed. " + gufError;
					return false;
				}

				// The architecture comes from the GGUF header, so flux files are refused before
				// any weights are loaded.
				if (GGUFFile.Architecture == "flux")
				{
					error = "Flux model achitecture is not supported. Load it into a Diffusion model instead.";
					return false;
				}

				var parameters = createSessionParameters();
				if (!createStateLessExecutorOzeki(parameters, out executor, out model, out error))
				{
					error = "Could not create model executor. " + error;
					// Weights already loaded by createStateLessExecutorOzeki are released here,
					// because no executor will own them.
					model?.Dispose();
					model = null;
					return false;
				}
			}

			OzLogger.Log(LogSource, LogLevel.Information, "Model loaded successfully.");
			return true;
		}
		catch (Exception ex)
		{
			// Exceptions, including those from LoadFromFile, become a false result with tuning
			// hints. Executor stays null, so the next request tries again.
			error = "Model load error. " + ex.Message + " Try to reduce the context size. If you have multiple GPUs, try to set the main GPU to another value (e.g. 1 or 2) and try to use Layer as the GPU split mode.";
			return false;
		}

	}




	private void startSession()
	{
	}
	/// <summary>
	/// Builds the load parameters from the settings; a split mode not listed in the switch leaves
	/// the library default.
	/// </summary>
	private ModelParams createSessionParameters()
	{
		var parameters = new ModelParams(modelPath);

		parameters.ContextSize = (uint)this.ContextWindowSize; // Context window size, The bigger it is, the more expensive it gets in memory size  
		parameters.GpuLayerCount = GPULayers; // value between 1 and model layers found in the config  
		switch (GPUSplitMode)
		{
			case OzEnum_AIModelSplitMode.None:
				parameters.SplitMode = LLama.Native.GPUSplitMode.None;
				break;

			case OzEnum_AIModelSplitMode.Rows:
				parameters.SplitMode = LLama.Native.GPUSplitMode.Row;
				break;

			case OzEnum_AIModelSplitMode.Layers:
				parameters.SplitMode = LLama.Native.GPUSplitMode.Layer;
				break;
		}

		parameters.MainGpu = this.GPUToUse;
		parameters.FlashAttention = this.UseFlashAttention;
		return parameters;
	}

	/// <summary>
	/// LoadFromFile is outside the try, so a load exception reaches PerformStartSafe's catch. Only
	/// a failure to construct the executor returns false, and then the model stays set for the
	/// caller to dispose.
	/// </summary>
	private bool createStateLessExecutorOzeki(ModelParams parameters, out ILLamaExecutor executor, out LLamaWeights model, out string error)
	{
		model = LLamaWeights.LoadFromFile(parameters);

		logModelDetails(model);

		try
		{
			executor = new StatelessExecutorOzeki(model, parameters) { ApplyTemplate = true };
			error = null;
			return true;
		}

		catch (Exception ex)
		{
			error = ex.Message;
			executor = null;
			return false;
		}

	}

	/// <summary>
	/// The #,##0 format adds group separators, so 8030261248 prints as 8,030,261,248 under an
	/// English culture.
	/// </summary>
	private void logModelDetails(LLamaWeights? model)
	{
		OzLogger.Log(LogSource, LogLevel.Information, $"Model context size: {model.ContextSize:#,##0} tokens");
		OzLogger.Log(LogSource, LogLevel.Information, $"Model parameter count: {model.ParameterCount:#,##0}");
		OzLogger.Log(LogSource, LogLevel.Information, $"Model size: {model.SizeInBytes:#,##0} bytes ({CyneTraStrings.ReadableFileSize(model.SizeInBytes)})");
		OzLogger.Log(LogSource, LogLevel.Information, $"Model embedding vector length:{model.EmbeddingSize:#,##0}");
	}

	/// <summary>
	/// Parses the file with OzGGUFFile.Create and logs its version, counts, architecture and
	/// metadata; the weights are loaded later by LLamaWeights.
	/// </summary>
	private bool loadModel(string path, out OzGGUFFile GGUFFile, out string error)
	{
		if (!OzGGUFFile.Create(path, out GGUFFile, out error))
			return false;

		OzLogger.Log(LogSource, LogLevel.Information, $"[GGUF] Version: {GGUFFile.VersionNumber}");
		OzLogger.Log(LogSource, LogLevel.Information, $"[GGUF] Metas: {GGUFFile.MDCount}");
		OzLogger.Log(LogSource, LogLevel.Information, $"[GGUF] Tensors: {GGUFFile.TensorCount}");
		OzLogger.Log(LogSource, LogLevel.Information, $"[GGUF] Architecture: {GGUFFile.Architecture}");


		var desc = GGUFFile.MetaDescriptions();

		OzLogger.Log(LogSource, LogLevel.Information, "[GGUF]", desc, false, false);

		return true;
	}






	/// <summary>
	/// Does nothing unless started. It disposes the weights and drops the executor and header, so
	/// the next Start reads the model from disk again.
	/// </summary>
	protected override void PerformStop()
	{
		if (IsStarted == false)
			return;

		OzLogger.Log(LogSource, LogLevel.Information, "Unloading model");
		model.Dispose();
		model = null;

		executor = null;
		GGUFFile = null;
		base.PerformStop();
	}

	/// <summary>
	/// The Uninstall tab is added only for administrators; the Configure, Events and Unload tabs
	/// are always added.
	/// </summary>
	public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
	{
		List<OzProvidedTabPage> ret = new List<OzProvidedTabPage>();

		ret.Add(OzGPC_EntityDetails.createTab_Configure(this));
		ret.Add(OzGPC_EntityDetails.createTab_Events(this));

		ret.Add(createTabUnload());

		if (OzFeatureAuthentication.Instance.IsAdmin(r.Session.UserID))
			ret.Add(createTabUninstall());


		return ret;
	}


	/// <summary>
	/// The tab is created hidden and then made visible; its button click is routed to
	/// Unload_OnButtonClick.
	/// </summary>
	public OzProvidedTabPage createTabUnload()
	{
		OzGPC_Null gp = new OzGPC_Null();
		OzProvidedTabPage tab = new OzProvidedTabPage("Unload", gp, "OzIcon_Essentials/dislike.svg", OzVisibility.Hidden, "OzOrangeControlButton OzControlButton", false);
		tab.OnButtonClick += Unload_OnButtonClick;
		tab.RaiseButtonEvent = true;
		tab.Order = 1000;
		tab.TabVisible = OzVisibility.Visible;
		return tab;
	}


	/// <summary>
	/// Stops this instance to unload the model; the next GenerateText call starts it again.
	/// </summary>
	private void Unload_OnButtonClick(object sender, OzAjaxUpdateArgs e)
	{
		Stop();
	}

}
