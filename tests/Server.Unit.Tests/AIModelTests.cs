using System.Text;
using LLama;
using LLama.Common;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class AIModelTests
{
    // A 176 KB llama model with random weights and a ChatML chat template, written at run time
    // (the same layout as shared/tools/make_tiny_gguf.py).
    static readonly string TinyModel = TinyGguf.Write(Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-tiny.gguf"));

    static OzAIModel_GGUF CreateModel(string path) => new OzAIModel_GGUF
    {
        Name = "tiny",
        modelPath = path,
        ContextWindowSize = 256,
        ReplyTokenLimit = 16,
        GPULayers = 0,
        UseTemperature = true,
        Temperature = 0,
        AntiPrompts = "User:;Assistant:",
    };

    static OzMessage Question(string text) => new OzMessage("http1", "+3620111", "bot1", "bot1", text);

    [Fact]
    public void GgufHeaderIsRead()
    {
        Assert.True(OzGGUFFile.Create(TinyModel, out var file, out var error), error);
        Assert.Equal(3u, file.VersionNumber);
        Assert.Equal(21ul, file.TensorCount);
        Assert.Equal(19ul, file.MDCount);
        Assert.Equal("llama", file.Architecture);
        Assert.Contains("general.name: tiny-random", file.MetaDescriptions());
        Assert.Contains("tokenizer.ggml.tokens: [String x 331] <unk>, <s>, </s>", file.MetaDescriptions());

        string notGguf = Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-not.gguf");
        File.WriteAllText(notGguf, "not a model file");
        Assert.False(OzGGUFFile.Create(notGguf, out _, out error));
        Assert.Equal("Not a GGUF file: " + notGguf, error);
    }

    [Fact]
    public void PromptIsPutIntoTheModelsChatTemplate()
    {
        using var weights = LLamaWeights.LoadFromFile(new ModelParams(TinyModel) { ContextSize = 256, GpuLayerCount = 0 });
        var executor = new StatelessExecutorOzeki(weights, new ModelParams(TinyModel) { ContextSize = 256 }) { ApplyTemplate = true };
        Assert.Equal("<|im_start|>user\nUser: Hi\r\nAssistant:<|im_end|>\n<|im_start|>assistant\n", executor.GetModelPrompt("User: Hi\r\nAssistant:"));

        var plain = new StatelessExecutorOzeki(weights, new ModelParams(TinyModel) { ContextSize = 256 }) { ApplyTemplate = false };
        Assert.Equal("User: Hi", plain.GetModelPrompt("User: Hi"));
    }

    [Fact]
    public void GgufModelLoadsAndAnswersTheSameAtTemperatureZero()
    {
        var model = CreateModel(TinyModel);
        try
        {
            Assert.True(model.In(Question("What is the capital of France?"), new OzChatHistory(), out var first, out var error), error);
            Assert.True(model.IsStarted);
            Assert.False(string.IsNullOrWhiteSpace(first.Text));
            Assert.Equal("+3620111", first.ToAddress);

            Assert.True(model.In(Question("What is the capital of France?"), new OzChatHistory(), out var second, out error), error);
            Assert.Equal(first.Text, second.Text);
        }
        finally
        {
            model.Stop();
        }
    }

    // The model form's file box: a path typed in (not picked from the folder's files) is the
    // value the form writes into the model.
    [Fact]
    public void TypedModelPathIsTheFormsValue()
    {
        var box = new OzGPC_ComboAIModels();
        box.OnClientActionReceived(new OzHttpRequestParams(null, box, null, new Dictionary<string, string> { ["ca"] = "OnBlur", ["selectedValue"] = TinyModel, ["selectedIndex"] = "-1" }, null, box.ID));

        Assert.True(((IOzInputCollection)box).TryParse(null, null, new Dictionary<string, string>(), null, null, out object path, new List<OzInvalidValue>()));
        Assert.Equal(TinyModel, path);
    }

    [Fact]
    public void MissingModelFileIsReported()
    {
        string path = Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-missing.gguf");
        var model = CreateModel(path);

        Assert.False(model.Start(out var error));
        Assert.Equal("Model loaded failed. Model file not found: " + path, error);

        // A request to a model that cannot start is answered with the reason.
        Assert.True(model.In(Question("Hello"), new OzChatHistory(), out var reply, out _));
        Assert.Equal("The AI model executor could not start. Model loaded failed. Model file not found: " + path, reply.Text);
    }
}

// Chat bots on a GGUF model of the model manager.
[Collection("Connection manager")]
public class AIChatBotTests
{
    static T ReadBack<T>(T stored) => (T)OzSerialize.Deserialize_Env_FromBytes(OzSerialize.Serialize_Env_ToBytes(stored), false, null, out _);

    // After a restart the program reads the model and the bot back from their files (no
    // constructor runs): the bot still answers with the model.
    [Fact]
    public void ChatBotAndModelReadBackFromTheirStoreAnswer()
    {
        string path = TinyGguf.Write(Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-readback.gguf"));
        var model = ReadBack(new OzAIModel_GGUF { Name = "readback-" + Guid.NewGuid().ToString("N")[..6], modelPath = path, ContextWindowSize = 256, ReplyTokenLimit = 16, GPULayers = 0 });
        OzAIModelManager.Instance.Add(model);
        var bot = ReadBack(new OzC_ChatBotAI_Chat { Name = "readback", AIModel = model });
        bot.Start();
        OzFeatureBackground.Instance.Start(); // the bot answers on the computation thread
        var sent = new System.Collections.Concurrent.BlockingCollection<OzMessage>();
        bot.Msg.RegisterOutInterceptor(new OzMessageInterceptor("test", t => { sent.Add(t.Message); return true; }));
        try
        {
            bot.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", bot.ID, bot.ID, "Hello")));
            Assert.True(sent.TryTake(out var answer, 30000));
            Assert.False(string.IsNullOrWhiteSpace(answer.Text));
            Assert.True(model.IsStarted);
        }
        finally
        {
            model.Stop();
            OzAIModelManager.Instance.Remove(model);
        }
    }

    // The "What is" bot (044) answers a term with its patience message and then the model's
    // explanation; a term shorter than 2 characters is refused.
    [Fact]
    public void WhatIsBotExplainsATermAfterItsPatienceMessage()
    {
        string path = TinyGguf.Write(Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-whatis.gguf"));
        // The bot's default prompt is long: the context window holds it.
        var model = new OzAIModel_GGUF { Name = "whatis-" + Guid.NewGuid().ToString("N")[..6], modelPath = path, ContextWindowSize = 2048, ReplyTokenLimit = 16, GPULayers = 0 };
        OzAIModelManager.Instance.Add(model);
        var bot = new OzC_ChatBotAI_WhatIs { Name = "whatis", AIModel = model };
        bot.Start();
        OzFeatureBackground.Instance.Start(); // the bot answers on the computation thread
        var sent = new System.Collections.Concurrent.BlockingCollection<OzMessage>();
        bot.Msg.RegisterOutInterceptor(new OzMessageInterceptor("test", t => { sent.Add(t.Message); return true; }));
        try
        {
            bot.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", bot.ID, bot.ID, "photosynthesis")));
            Assert.True(sent.TryTake(out var patience, 30000));
            Assert.StartsWith("Please wait patiently. Your request to the question: **What is photosynthesis?**", patience.Text);
            Assert.True(sent.TryTake(out var answer, 30000));
            Assert.Equal("tester@localhost", answer.ToConnection);
            Assert.False(string.IsNullOrWhiteSpace(answer.Text));
            Assert.DoesNotContain("error", answer.Text, StringComparison.OrdinalIgnoreCase);

            bot.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", bot.ID, bot.ID, "x")));
            Assert.True(sent.TryTake(out var refused, 30000));
            Assert.Equal("Please write a longer question.", refused.Text);
        }
        finally
        {
            model.Stop();
            OzAIModelManager.Instance.Remove(model);
        }
    }
}

static class TinyGguf
{
    const uint U32 = 4, I32 = 5, F32 = 6, STR = 8, ARR = 9;

    public static string Write(string path)
    {
        var rnd = new Random(1);
        int nEmbd = 32, nFf = 64, nLayer = 2, nHead = 4, nCtx = 256;
        var toks = new List<string> { "<unk>", "<s>", "</s>" };
        var scores = new List<float> { 0, 0, 0 };
        var types = new List<int> { 2, 3, 3 };
        for (int b = 0; b < 256; b++) { toks.Add($"<0x{b:X2}>"); scores.Add(0); types.Add(6); }
        var words = new List<string> { "\u2581" };
        words.AddRange("the a is of and to in Paris capital France hello world yes no ok".Split(' ').Select(w => "\u2581" + w));
        words.AddRange("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ?.,!".Select(c => c.ToString()));
        for (int i = 0; i < words.Count; i++) { toks.Add(words[i]); scores.Add(-i); types.Add(1); }

        var kv = new List<byte[]>();
        void Add(string key, uint type, byte[] value) => kv.Add(Cat(Str(key), BitConverter.GetBytes(type), value));
        Add("general.architecture", STR, Str("llama"));
        Add("general.name", STR, Str("tiny-random"));
        Add("general.alignment", U32, BitConverter.GetBytes(32u));
        foreach (var (k, v) in new[] { ("context_length", nCtx), ("embedding_length", nEmbd), ("block_count", nLayer), ("feed_forward_length", nFf), ("attention.head_count", nHead), ("attention.head_count_kv", nHead), ("rope.dimension_count", nEmbd / nHead) })
            Add("llama." + k, U32, BitConverter.GetBytes((uint)v));
        Add("llama.attention.layer_norm_rms_epsilon", F32, BitConverter.GetBytes(1e-5f));
        Add("tokenizer.ggml.model", STR, Str("llama"));
        Add("tokenizer.chat_template", STR, Str("{% for m in messages %}{{'<|im_start|>' + m['role'] + '\\n' + m['content'] + '<|im_end|>\\n'}}{% endfor %}{% if add_generation_prompt %}{{'<|im_start|>assistant\\n'}}{% endif %}"));
        Add("tokenizer.ggml.tokens", ARR, Cat(BitConverter.GetBytes(STR), BitConverter.GetBytes((ulong)toks.Count), Cat(toks.Select(Str).ToArray())));
        Add("tokenizer.ggml.scores", ARR, Cat(BitConverter.GetBytes(F32), BitConverter.GetBytes((ulong)toks.Count), Cat(scores.Select(BitConverter.GetBytes).ToArray())));
        Add("tokenizer.ggml.token_type", ARR, Cat(BitConverter.GetBytes(I32), BitConverter.GetBytes((ulong)toks.Count), Cat(types.Select(BitConverter.GetBytes).ToArray())));
        foreach (var (k, v) in new[] { ("bos_token_id", 1u), ("eos_token_id", 2u), ("unknown_token_id", 0u) })
            Add("tokenizer.ggml." + k, U32, BitConverter.GetBytes(v));

        var tensors = new List<(string, ulong[])> { ("token_embd.weight", new ulong[] { (ulong)nEmbd, (ulong)toks.Count }), ("output_norm.weight", new ulong[] { (ulong)nEmbd }), ("output.weight", new ulong[] { (ulong)nEmbd, (ulong)toks.Count }) };
        for (int i = 0; i < nLayer; i++)
        {
            string p = $"blk.{i}.";
            ulong e = (ulong)nEmbd, f = (ulong)nFf;
            tensors.AddRange(new[] { (p + "attn_norm.weight", new[] { e }), (p + "attn_q.weight", new[] { e, e }), (p + "attn_k.weight", new[] { e, e }), (p + "attn_v.weight", new[] { e, e }), (p + "attn_output.weight", new[] { e, e }), (p + "ffn_norm.weight", new[] { e }), (p + "ffn_gate.weight", new[] { e, f }), (p + "ffn_up.weight", new[] { e, f }), (p + "ffn_down.weight", new[] { f, e }) });
        }
        var infos = new List<byte[]>();
        var datas = new List<byte[]>();
        ulong off = 0;
        foreach (var (name, dims) in tensors)
        {
            ulong n = dims.Aggregate(1ul, (a, d) => a * d);
            var data = new byte[n * 4];
            for (ulong j = 0; j < n; j++)
                BitConverter.GetBytes(name.EndsWith("norm.weight") ? 1f : (float)(rnd.NextDouble() * 0.4 - 0.2)).CopyTo(data, (int)(j * 4));
            infos.Add(Cat(Str(name), BitConverter.GetBytes((uint)dims.Length), Cat(dims.Select(BitConverter.GetBytes).ToArray()), BitConverter.GetBytes(0u), BitConverter.GetBytes(off)));
            int pad = (32 - data.Length % 32) % 32;
            datas.Add(Cat(data, new byte[pad]));
            off += (ulong)(data.Length + pad);
        }
        var hdr = Cat(Encoding.ASCII.GetBytes("GGUF"), BitConverter.GetBytes(3u), BitConverter.GetBytes((ulong)tensors.Count), BitConverter.GetBytes((ulong)kv.Count), Cat(kv.ToArray()), Cat(infos.ToArray()));
        hdr = Cat(hdr, new byte[(32 - hdr.Length % 32) % 32]);
        File.WriteAllBytes(path, Cat(hdr, Cat(datas.ToArray())));
        return path;
    }

    static byte[] Str(string s) { var b = Encoding.UTF8.GetBytes(s); return Cat(BitConverter.GetBytes((ulong)b.Length), b); }
    static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}
