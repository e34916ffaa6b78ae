/*
 * Drives the AI app's pages over HTTP as a logged-in admin. It creates a GGUF model from a small
 * file and a chat bot on that model, sends the bot a question, then reads the bot's reply from the
 * system log. Every click is a mode=AjaxUpdate POST naming a component by its generated gpc id,
 * which the test finds in the page or in the HTML of an earlier AJAX reply. Names carry a random
 * suffix so repeated runs do not clash.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The AI app used as a browser does: a GGUF model added on its models page with a typed file
/// path, an AI Chat bot on it, and a question sent to the bot from the app's Send page.
/// </summary>
[Collection("Server")]
public class AIAppTests
{
    private const string DataDir = "/var/lib/ozeki/Data";
    private readonly ServerFixture _server;

    public AIAppTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AdminAddsAGgufModelAndAChatBotThatAnswersAQuestion()
    {
        // TinyGguf writes a small model file to a temporary path, and that path is what the model
        // form is given.
        string model = Server.Unit.Tests.TinyGguf.Write(Path.Combine(Path.GetTempPath(), "ozeki-aiapp-test.gguf"));

        HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        // Six hex digits of a GUID keep this run's model and bot names apart from others in the
        // shared data.
        string s = Guid.NewGuid().ToString("N")[..6];

        const string Models = "AI/?a=AIModels";
        string form = await OpenNewForm(admin, Models, "Create new AI model", "GGUF Model");
        string box = Regex.Match(form, "<div id=\"(gpc\\d+)\" name=\"ModelPath\"").Groups[1].Value;
        // The path box is filled the way a typed value leaves it: an OnBlur carrying the text as
        // selectedValue, with selectedIndex -1 because no listed entry was chosen.
        await Ajax(admin, Models, new() { ["id"] = box, ["ca"] = "OnBlur", ["selectedValue"] = model, ["selectedIndex"] = "-1" });
        // The Ok click posts the rest of the form; temperature 0, a 256-token context and a
        // 16-token reply limit keep the answer small.
        await Ajax(admin, Models, new()
        {
            ["id"] = Ok(form), ["ca"] = "OnClick", ["Name"] = "tiny" + s, ["UseTemperature"] = "true", ["Temperature"] = "0",
            ["GPULayers"] = "0", ["GPUToUse"] = "0", ["ContextWindowSize"] = "256", ["ReplyTokenLimit"] = "16",
        });

        const string Bots = "AI/?a=AIBots";
        form = await OpenNewForm(admin, Bots, "Create new Chat bot", "AI Chat");
        // The model is picked by the value of the option whose label is the model's name.
        string option = Regex.Match(form, "<option [^>]*value=\"([^\"]*)\"[^>]*>tiny" + s + "</option>").Groups[1].Value;
        await Ajax(admin, Bots, new() { ["id"] = Ok(form), ["ca"] = "OnClick", ["Name"] = "chat" + s, ["AIModel"] = option });

        const string Send = "AI/?a=Send%20new%20message";
        string page = await (await _server.GetAsync(Send, admin)).Content.ReadAsStringAsync();
        // The text box takes the recipient, the bot's name, and the textarea takes the question;
        // each is set by an OnBlur before Send is clicked.
        await Ajax(admin, Send, new() { ["id"] = Regex.Match(page, "<input id=\"(gpc\\d+)\" type=\"text\"").Groups[1].Value, ["ca"] = "OnBlur", ["Text"] = "chat" + s });
        await Ajax(admin, Send, new() { ["id"] = Regex.Match(page, "<textarea id=\"(gpc\\d+)\"").Groups[1].Value, ["ca"] = "OnBlur", ["Text"] = "What is the capital of France?" });
        Assert.Contains("Message sent.", await Ajax(admin, Send, new() { ["id"] = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>\\s*(?:<[^>]*>\\s*)*Send").Groups[1].Value, ["ca"] = "OnClick" }));

        // The bot logs the reply it sends back to the admin.
        string reply = null;
        string log = Path.Combine(DataDir, "Logs", "System.txt");
        // Polls every half second, up to 180 times (90 seconds), because the answer comes after
        // Send returns. The file is opened with FileShare.ReadWrite because the server keeps
        // writing to it.
        for (int i = 0; i < 180 && reply == null; i++)
        {
            await Task.Delay(500);
            using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            reply = Regex.Match(await reader.ReadToEndAsync(), "chat" + s + "@localhost: Reply to admin@localhost: (.+)") is { Success: true } m ? m.Groups[1].Value : null;
        }
        Assert.False(string.IsNullOrWhiteSpace(reply));
        // A reply saying the model could not start would still be non-empty, so it is ruled out
        // here.
        Assert.DoesNotContain("could not start", reply);
    }

    /// <summary>
    /// Finds the form's Ok submit button by its value.
    /// </summary>
    private static string Ok(string form) => Regex.Match(form, "<input id=\"(gpc\\d+)\" type=\"submit\"[^>]*value=\"Ok\"").Groups[1].Value;

    private async Task<string> OpenNewForm(HttpClient admin, string page, string button, string kind)
    {
        string html = await (await _server.GetAsync(page, admin)).Content.ReadAsStringAsync();
        // The create button's label may sit inside nested tags, which the pattern skips.
        string create = Regex.Match(html, "<button id=\"(gpc\\d+)\"[^>]*>\\s*(?:<[^>]*>\\s*)*" + button).Groups[1].Value;
        string kinds = await Ajax(admin, page, new() { ["id"] = create, ["ca"] = "OnClick" });
        // With Singleline, the lookahead against </div> keeps the match inside one type-selector
        // item, so the id belongs to the item whose label is the wanted kind.
        string item = Regex.Match(kinds, "<div id=\"(gpc\\d+)\"[^>]*TypeSelectorItem[^>]*>(?:(?!</div>).)*?<label[^>]*>" + kind + "</label>", RegexOptions.Singleline).Groups[1].Value;
        return await Ajax(admin, page, new() { ["id"] = item, ["ca"] = "OnClick" });
    }

    private static async Task<string> Ajax(HttpClient browser, string page, Dictionary<string, string> fields)
    {
        // Every AJAX call names the update mode and a browser tab id. The reply is a JSON array in
        // which only Update entries carry HTML, and those are joined into one string.
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + page, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return string.Join("", JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString() ?? ""));
    }
}
