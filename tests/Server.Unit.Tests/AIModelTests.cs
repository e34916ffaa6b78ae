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

    // The temperature check box stands in a GroupBoxHidden group ("Creativity"): the form shows
    // the group without its frame, so the box can be ticked.
    [Fact]
    public void TemperatureCheckBoxIsShownOnTheModelForm()
    {
        string html = OzFormFactory.CreateForm(new OzAIModel_GGUF()).GetHTML();
        string box = html[..html.IndexOf("name=\"UseTemperature\"")];
        string fieldset = box[box.LastIndexOf("<fieldset")..];
        Assert.DoesNotContain(" hidden", fieldset[..fieldset.IndexOf('>')]);
    }

    // The AI models list's Details link of a GGUF model opens the AI app's model details page,
    // which finds the model by the ID the link gives.
    [Fact]
    public void GgufModelsDetailsLinkOpensItsDetailsPage()
    {
        OzWebserverGui.Setup();
        OzFeatureAI.Instance.Initialize();
        OzFeatureAI.Instance.AddSitemapNodes();
        var root = new OzGSN(OzSiteMap.PageName_Home);
        root.AddDetailsPage<OzAIModel>(true);
        var model = CreateModel(TinyModel);
        model.Name = "details-" + Guid.NewGuid().ToString("N")[..6];
        OzAIModelManager.Instance.Add(model);
        try
        {
            CyneTraStrings.QueryStringToDictionary("?a=" + model.GetURL(), out var query, Encoding.UTF8);
            var request = new OzGSNRequest(null, query["a"]);
            Assert.NotNull(root.FindPage(ref request));
            var page = new Page_Details<OzAIModel>();
            var r = new OzHttpRequestParams(null, page, new OzHttpSession("details"), query, new OzHttpResp(), page.ID);
            page.IndexB(r);
            Assert.Contains(model.Name, page.GetHTML(r));
        }
        finally
        {
            OzAIModelManager.Instance.Remove(model);
        }
    }

    // The AI app's Advanced > Settings shows AI Studio's Settings page (an OzGPC_ItemManager,
    // which renders its settings grid in its Index) inside its navigation panel.
    [Fact]
    public void AISettingsPageShowsTheHardwareSettingsInsideAnotherPage()
    {
        var holder = new OzGPC_List();
        holder.Add(new Page_AIStudio_Settings());
        var r = new OzHttpRequestParams(null, holder, null, new Dictionary<string, string>(), new OzHttpResp(), holder.ID);

        Assert.Contains(">Select the hardware the AI models run on.<", holder.EvaluteToString(r));
    }

    // AI Studio > Settings: the hardware settings made on a fresh folder are the ones the AI
    // system looks up by their type, so they are stored and listed once, also after a restart.
    [Fact]
    public void HardwareSettingsAreStoredOnceAlsoAfterARestart()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-aiconf-" + Guid.NewGuid().ToString("N"));
        try
        {
            for (int start = 0; start < 2; start++)
            {
                var settings = (OzConfigManagerAI)Activator.CreateInstance(typeof(OzConfigManagerAI), nonPublic: true);
                settings.MakePersistent(new OzPersistenceFileConfig(dir, OzConfigManager.Prefix));
                settings.SelectByType<OzConf_AIHWSettings>();
                Assert.Single(settings.Select().Query());
            }
            Assert.Single(Directory.GetFiles(dir));
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch { }
        }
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
            Assert.True(sent.TryTake(out var answer, 90000));
            Assert.False(string.IsNullOrWhiteSpace(answer.Text));
            Assert.True(model.IsStarted);
        }
        finally
        {
            model.Stop();
            OzAIModelManager.Instance.Remove(model);
        }
    }

    // The AI home's models box counts the models it lists, not the chat bots.
    [Fact]
    public void ModelListFooterCountsTheInstalledModels()
    {
        typeof(OzConnectionManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        var model = new OzAIModel_GGUF { Name = "footer-" + Guid.NewGuid().ToString("N")[..6], modelPath = "footer.gguf" };
        OzAIModelManager.Instance.Add(model);
        try
        {
            int count = OzAIModelManager.Instance.Select().Query().Count;
            var box = new OzGPC_AIGateway_ModelList();
            var r = new OzHttpRequestParams(null, box, new OzHttpSession("footer"), new Dictionary<string, string>(), new OzHttpResp(), box.ID);
            box.IndexB(r);
            Assert.Contains(count + " AI model" + (count > 1 ? "s" : "") + " installed", box.GetHTML(r));
        }
        finally
        {
            OzAIModelManager.Instance.Remove(model);
        }
    }

    // The AI home with no chat bot shows the product's styled name as its caption, not its markup.
    [Fact]
    public void HomeWithoutChatBotsShowsTheStyledName()
    {
        typeof(OzConnectionManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
        var page = new Page_AI_Home();
        var r = new OzHttpRequestParams(null, page, new OzHttpSession("home"), new Dictionary<string, string>(), new OzHttpResp(), page.ID);
        Assert.Contains("><b><span style='color:red'>OZEKI</span> AI</b></label>", page.EvaluteToString(r));
    }

    // The AI app's chat page: its view of a bot (the bot is a chat account of its own) takes the
    // signed-in user's questions to the bot, and the bot's replies come into the conversation.
    [Fact]
    public void BotAnswersTheQuestionsTypedOnTheChatPage()
    {
        string path = TinyGguf.Write(Path.Combine(Path.GetTempPath(), "ozeki-ai-tests-chatpage.gguf"));
        var model = new OzAIModel_GGUF { Name = "chatpage-" + Guid.NewGuid().ToString("N")[..6], modelPath = path, ContextWindowSize = 256, ReplyTokenLimit = 16, GPULayers = 0, UseTemperature = true, Temperature = 0 };
        OzAIModelManager.Instance.Add(model);
        OzFeatureAI.Instance.Initialize();
        // The signed-in user hosts its conversations, as the admin does.
        var user = new AppConnectionTests.Phone { Name = "chatpageuser" };
        user.PowerHost.CreatePower<OzPowerChat_ConversationHost>();
        var bot = new OzC_ChatBotAI_Chat { Name = "chatpagebot" + Guid.NewGuid().ToString("N")[..6], AIModel = model };
        OzRouter.UpdateCache((OzRoutingRuleManager)Activator.CreateInstance(typeof(OzRoutingRuleManager), nonPublic: true));
        OzFeatureBackground.Instance.Start();
        foreach (var c in new OzC[] { user, bot, OzChatClient.Instance })
        {
            OzConnectionManager.Instance.Add(c);
            c.Start();
            c.Connect();
        }
        try
        {
            var chat = new OzGPC_ChatForC(bot);
            chat.IndexB(new OzHttpRequestParams(null, chat, new OzHttpSession("chatpage") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), chat.ID));
            var view = Assert.IsType<OzGPC_Conversation>(chat.Content);
            view.SendMessageFromGUI("What is the capital of France?");
            view.SendMessageFromGUI("Hello");

            List<OzMessage> Replies() => view.Conversation.Messages.ToList().Where(m => m.FromConnection == bot.ID).ToList();
            AppConnectionTests.WaitFor(() => Replies().Count >= 2, 120);
            Assert.All(Replies(), reply => Assert.False(string.IsNullOrWhiteSpace(reply.Text)));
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
            Assert.True(sent.TryTake(out var patience, 60000));
            Assert.StartsWith("Please wait patiently. Your request to the question: **What is photosynthesis?**", patience.Text);
            Assert.True(sent.TryTake(out var answer, 90000));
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
