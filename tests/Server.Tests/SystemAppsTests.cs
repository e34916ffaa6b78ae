/*
 * Drives Security and Diagnostics app pages with the same requests a browser sends. Each test logs
 * in, loads a page and polls until the app has rendered its controls. It finds control ids by
 * regex, then drives them with Ajax or uploads files through Upload. Results are checked in AJAX
 * updates, in a file the app writes, or in the rendered page.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The system apps used as a browser does: pages of the Security and Diagnostics apps, their
/// controls driven by mode=AjaxUpdate requests (a text box's value arrives with ca=OnBlur, a click
/// with ca=OnClick) and files uploaded to /upload/&lt;uploader id&gt;.
/// </summary>
[Collection("Server")]
public class SystemAppsTests
{
    private readonly ServerFixture _server;

    public SystemAppsTests(ServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task SecurityHashPageGivesTheMD5OfAText()
    {
        using HttpClient admin = await LoggedIn();
        const string page = "Security/?a=Hash";
        // The apps start after the web server answers; the page is there once the app runs.
        string html = await Page(admin, page);
        // Polls up to 40 × 500 ms, about 20 s.
        for (int i = 0; i < 40 && !html.Contains("<textarea id=\""); i++)
        {
            await Task.Delay(500);
            html = await Page(admin, page);
        }
        string text = Regex.Match(html, "<textarea id=\"(gpc\\d+)\"").Groups[1].Value;
        string generate = Regex.Match(html, "<button id=\"(gpc\\d+)\"").Groups[1].Value;

        await Ajax(admin, page, text, "OnBlur", ("Text", "abc"));
        string reply = await Ajax(admin, page, generate, "OnClick");

        // The expected value is the standard MD5 of "abc", compared without regard to case.
        Assert.Contains(Updates(reply), d => d.Contains("900150983CD24FB0D6963F7D28E17F72", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task SecurityConvertsAPemCertificateAndKeyToAPfx()
    {
        // A unique name lets this run's converted file be found by name. The self-signed
        // certificate is valid from a day before now until a day after.
        string name = "conv" + Guid.NewGuid().ToString("N")[..8];
        using RSA rsa = RSA.Create(2048);
        using X509Certificate2 cert = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

        using HttpClient admin = await LoggedIn();
        const string page = "Security/?a=Home";
        string html = await Page(admin, page);
        // Cutting the page at the converter's heading makes the first two file inputs and the
        // first text input below it the converter's own.
        html = html[html.IndexOf("SSL Certificate Converter")..];
        var uploaders = Regex.Matches(html, "<input id='(gpc\\d+)_input' type='file'").Select(m => m.Groups[1].Value).ToList();
        string password = Regex.Match(html, "<input id=\"(gpc\\d+)\" type=\"text\"").Groups[1].Value;
        string convert = Regex.Match(html, "<button id=\"(gpc\\d+)\"[^>]*>(<[^>]*>)*Convert to .PFX").Groups[1].Value;

        // The first uploader takes the PEM certificate and the second the PKCS#8 PEM private key.
        await Upload(admin, uploaders[0], name + ".crt", cert.ExportCertificatePem());
        await Upload(admin, uploaders[1], name + ".key", rsa.ExportPkcs8PrivateKeyPem());
        await Ajax(admin, page, password, "OnBlur", ("Text", "secret1"));
        await Ajax(admin, page, convert, "OnClick");

        // The converter writes name.pfx under Security/CertificateConvert; loading it with the
        // password fails unless the password was applied.
        string pfx = Path.Combine("/var/lib/ozeki/Data", "Security", "CertificateConvert", name + ".pfx");
        using X509Certificate2 converted = X509CertificateLoader.LoadPkcs12FromFile(pfx, "secret1");
        // A matching thumbprint shows the PFX holds the uploaded certificate, and HasPrivateKey
        // shows the key was joined to it.
        Assert.Equal(cert.Thumbprint, converted.Thumbprint);
        Assert.True(converted.HasPrivateKey);
    }

    [Fact]
    public async Task DiagnosticsUsedPortsListTheWebServersPort()
    {
        using HttpClient admin = await LoggedIn();
        // The page builds its panels in the background; the next request shows them.
        string html = await Page(admin, "Diagnostics/?a=Home");
        for (int i = 0; i < 20 && !html.Contains("Used TCP ports"); i++)
        {
            await Task.Delay(500);
            html = await Page(admin, "Diagnostics/?a=Home");
        }

        // The TCP section runs from its heading to the UDP heading. If either heading is missing,
        // IndexOf gives -1 and the slice throws.
        string tcpPorts = html[html.IndexOf("Used TCP ports")..html.IndexOf("Used UDP ports")];
        // The port number must appear as an element's whole text.
        Assert.Contains(">9513<", tcpPorts);
    }

    private async Task<HttpClient> LoggedIn()
    {
        HttpClient browser = ServerFixture.NewBrowser();
        await _server.GetAsync("", browser);
        await ServerFixture.PostFormAsync(browser, "", new() { ["Username"] = "admin", ["Password"] = "admin" });
        return browser;
    }

    private async Task<string> Page(HttpClient browser, string page) =>
        await (await _server.GetAsync(page, browser)).Content.ReadAsStringAsync();

    /// <summary>
    /// Builds the AJAX form with mode, id, ca and tab id. Extra fields are added afterwards and
    /// overwrite keys of the same name.
    /// </summary>
    private static Task<string> Ajax(HttpClient browser, string page, string id, string ca, params (string, string)[] fields)
    {
        var form = new Dictionary<string, string> { ["mode"] = "AjaxUpdate", ["id"] = id, ["ca"] = ca, ["browsertabid"] = "T1" };
        foreach (var (key, value) in fields)
            form[key] = value;
        return ServerFixture.PostFormAsync(browser, page, form);
    }

    private static async Task Upload(HttpClient browser, string uploader, string fileName, string content)
    {
        // Named with quotes, as browsers write them.
        var file = new StringContent(content);
        file.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"" + fileName + "\"" };
        using var form = new MultipartFormDataContent { file };
        var response = await browser.PostAsync(ServerFixture.Url + "upload/" + uploader, form);
        // When the upload is not accepted, the response body becomes the assertion message.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Keeps only the Update entries of the reply's JSON array and yields their data markup.
    /// </summary>
    private static IEnumerable<string> Updates(string reply) =>
        JsonDocument.Parse(reply).RootElement.EnumerateArray()
            .Where(x => x.GetProperty("type").GetString() == "Update")
            .Select(x => x.GetProperty("data").GetString());
}
