/*
 * Tests that a web post reaches the SMS Wall only while guest messages are allowed.
 * AllowGuestMessages reads the settings form, copies every field's current value and submits it
 * with the guest switch changed. PostToWall reports the text on blur and then clicks Post Message.
 * Shown messages are detected by counting trial-notice lines in the wall's log file, which is
 * polled until the count grows. The finally block always turns guest messages off again.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The SMS Wall app used as a browser does: its Message settings form, then its PostToWall page
/// (the text reported on blur, then the Post Message button).
/// </summary>
[Collection("Server")]
public class SmsWallTests
{
    private const string Settings = "SMS+Wall/?a=Message+settings", Post = "SMS+Wall/?a=PostToWall";
    /// <summary>
    /// The wall's log, read to tell whether a message was put on display.
    /// </summary>
    private static readonly string Log = Path.Combine("/var/lib/ozeki/Data", "Logs", "SMS Wall Messages.txt");
    private readonly ServerFixture _server;

    public SmsWallTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task AWebPostShowsOnTheWallAsTheTrialNoticeOnlyWhileGuestMessagesAreAllowed()
    {
        using HttpClient admin = ServerFixture.NewBrowser();
        await _server.GetAsync("", admin);
        await ServerFixture.PostFormAsync(admin, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        try
        {
            await AllowGuestMessages(admin, false);
            Assert.DoesNotContain("Message posted successfully", await PostToWall(admin, "Not shown"));

            await AllowGuestMessages(admin, true);
            // Counted before posting, so only a newer line proves this post was shown.
            int shown = Shown();
            Assert.Contains("Message posted successfully", await PostToWall(admin, "Hello wall"));
            // After the moderation delay the wall shows it; not activated, as the trial notice.
            for (int i = 0; i < 60 && Shown() == shown; i++)
                await Task.Delay(1000);
            Assert.True(Shown() > shown);
        }
        finally
        {
            await AllowGuestMessages(admin, false);
        }
    }

    /// <summary>
    /// Counts log lines for a displayed trial notice; a missing log counts as zero.
    /// </summary>
    private static int Shown() => File.Exists(Log)
        ? File.ReadAllLines(Log).Count(l => l.Contains("Message posted to display ('You are using") && l.Contains("trial version"))
        : 0;

    /// <summary>
    /// Sends the settings form with its fields as they stand, as the browser does (a check box as
    /// true/false), "Allow guest messages" set as given.
    /// </summary>
    private async Task AllowGuestMessages(HttpClient admin, bool allow)
    {
        string page = await Page(admin, Settings);
        var fields = new Dictionary<string, string>();
        // Group 4 holds the attributes after value, so a check box is true only when "checked"
        // follows its value.
        foreach (Match m in Regex.Matches(page, "<input id=\"gpc\\d+\" type=\"(checkbox|number|text)\" name=\"(\\w+)\" value=\"([^\"]*)\"([^>]*)>"))
            fields[m.Groups[2].Value] = m.Groups[1].Value != "checkbox" ? m.Groups[3].Value : m.Groups[4].Value.Contains("checked") ? "true" : "false";
        // The tempered part stops at </select>, so the selected option is taken from the same
        // select element; Singleline lets the match span lines.
        foreach (Match m in Regex.Matches(page, "<select id=\"gpc\\d+\" name=\"(\\w+)\"(?:(?!</select>).)*?<option[^>]*value=\"([^\"]*)\"[^>]*selected", RegexOptions.Singleline))
            fields[m.Groups[1].Value] = m.Groups[2].Value;
        fields["PostMessageEnabled"] = allow ? "true" : "false";
        // Clicking the Ok submit's id acts as the form's submission, carrying all the fields
        // gathered above.
        fields["id"] = Regex.Match(page, "<input id=\"(gpc\\d+)\" type=\"submit\" name=\"gpc\\d+ModifySubmit\" value=\"Ok\"").Groups[1].Value;
        fields["ca"] = "OnClick";
        await Ajax(admin, Settings, fields);
    }

    private async Task<string> PostToWall(HttpClient admin, string text)
    {
        string page = await Page(admin, Post);
        // The text is reported first, as a browser does on blur, so the click that follows posts
        // it.
        await Ajax(admin, Post, new() { ["id"] = Regex.Match(page, "<textarea id=\"(gpc\\d+)\"").Groups[1].Value, ["ca"] = "OnBlur", ["Text"] = text });
        string reply = await Ajax(admin, Post, new() { ["id"] = Regex.Match(page, "<button id=\"(gpc\\d+)\"[^>]*>Post Message<").Groups[1].Value, ["ca"] = "OnClick" });
        // Joins the data of every entry in the reply, whatever its type, so the caller can search
        // the result for the success text.
        return string.Concat(JsonDocument.Parse(reply).RootElement.EnumerateArray().Select(x => x.GetProperty("data").GetString()));
    }

    private async Task<string> Page(HttpClient browser, string query) =>
        await (await _server.GetAsync(query, browser)).Content.ReadAsStringAsync();

    private static async Task<string> Ajax(HttpClient browser, string query, Dictionary<string, string> fields)
    {
        fields["mode"] = "AjaxUpdate";
        fields["browsertabid"] = "T1";
        var response = await browser.PostAsync(ServerFixture.Url + query, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }
}
