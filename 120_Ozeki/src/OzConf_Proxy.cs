/*
 * Serializable proxy settings for the HTTP client. They hold two independent choices: whether the
 * environment-based default proxy is used, with optional credentials, and whether a custom proxy
 * host and port replace it. ToWebProxy turns only the custom-proxy half into an IWebProxy and
 * returns null whenever no usable custom proxy is configured. The default-proxy flag is stored in
 * inverted form, and IsDefaultProxyEnabled is the non-serialized view of it that the form binds
 * to.
 */
using System.Net;
using System.Runtime.Serialization;

namespace Ozeki;

[Serializable]
[DataContract(Name = "OzConf_Proxy", Namespace = "Ozeki")]
public class OzConf_Proxy
{
    private const string TABPAGE_ADVANCED = "Advanced";
    private const string GROUPBOX_PROXY_SERVER = "HTTP Proxy";

    /// <summary>
    /// This is the persisted field. A false value means the default proxy is in use, so a stored
    /// false and a freshly constructed object agree.
    /// </summary>
    [DataMember]
    public bool IsDefaultProxyDisabled { get; set; }

    /// <summary>
    /// This property is not a DataMember, so it only reads and writes IsDefaultProxyDisabled.
    /// Setting it to true stores false, and setting it to false stores true.
    /// </summary>
    [OzA_Form("IsDefaultProxyEnabled", Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Enable default proxy", Description = "If enabled, the application will use the default proxy settings provided through environment variables.", Popup = "If you are not sure, make sure this is checked.<br><br>" +
"The environment variables used for default initialization on Windows and Unix-based platforms are: <code>HTTP_PROXY</code>, <code>HTTPS_PROXY</code>, <code>ALL_PROXY</code>, <code>NO_PROXY</code>.<br>" +
"For more information, see the .NET documentation:<br>" +
"<a href=\"https://learn.microsoft.com/en-us/dotnet/api/system.net.http.httpclient.defaultproxy#remarks\" target=\"_blank\">HttpClient.DefaultProxy Property</a>.<br><br>" +
"<b>Important:</b> If these environment variables are modified, the service must be restarted for the changes to take effect.<br><br>" +
"If the proxy requires authentication, the corresponding username and password must be provided in the fields below.", TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER, GroupBoxHidden = true)]
    public bool IsDefaultProxyEnabled { get => !IsDefaultProxyDisabled; set => IsDefaultProxyDisabled = !value; }

    [DataMember]
    [OzA_Form("DefaultProxyUsername", Label = "Username", InitParameters = new object[] { "", "", "Default proxy username" }, TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER, GroupBoxHidden = true)]
    public string? DefaultProxyUsername { get; set; }

    [DataMember]
    [OzA_Form("DefaultProxyPassword", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple), InitParameters = new object[] { "Default proxy password" }, TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER, GroupBoxHidden = true)]
    public string? DefaultProxyPassword { get; set; }

    [DataMember]
    [OzA_Form("ProxyEnabled", Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Enable custom proxy", Popup = "If you are not sure, make sure this is NOT checked.<br><br>" +
"- If the proxy is not enabled on the form and no OS‑level proxy is configured, the request is sent directly.<br>" +
"- If the proxy is not enabled on the form but an OS‑level proxy is configured, the request is sent through the OS proxy.<br>" +
"- If the proxy is enabled on the form, the request is always sent through the specified proxy, regardless of whether an OS‑level proxy is configured.", GroupBoxHidden = true, Description = "If your organization operates a HTTP Proxy server, that is used to access the Internet, please provide it's details.", TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER)]
    public bool IsProxyEnabled { get; set; }

    [DataMember]
    [OzA_Form("Proxy", Label = "Proxy host", GroupBoxHidden = true, TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER)]
    public string? ProxyHost { get; set; }

    [DataMember]
    [OzA_Form("ProxyPort", Label = "Proxy port", GroupBoxHidden = true, TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER, CSSStyle = "width: 60px;")]
    public int ProxyPort { get; set; }

    [DataMember]
    [OzA_Form("ProxyUser", Label = "Username", GroupBoxHidden = true, InitParameters = new object[] { "", "", "Proxy username" }, TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER)]
    public string? ProxyUsername { get; set; }

    [DataMember]
    [OzA_Form("ProxyPassword", Type = typeof(OzGPC_PasswordBoxSimple), GroupBoxHidden = true, InitParameters = new object[] { "Proxy password" }, Label = "Password", TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_PROXY_SERVER)]
    public string? ProxyPassword { get; set; }

    /// <summary>
    /// The defaults are the default proxy on, the custom proxy off, and port 8080 ready in case a
    /// host is later entered.
    /// </summary>
    public OzConf_Proxy()
    {
        IsDefaultProxyEnabled = true;
        IsProxyEnabled = false;
        ProxyPort = 8080;
    }

    public IWebProxy? ToWebProxy()
    {
        if (!IsProxyEnabled)
            return null;

        if (string.IsNullOrEmpty(ProxyHost))
            return null;

        // A credential is always attached, even when the username and password are null.
        var credential = new NetworkCredential(ProxyUsername, ProxyPassword);

        // Because BypassProxyOnLocal is true, requests to local addresses skip this proxy and go
        // directly.
        var proxy = new WebProxy(ProxyHost, ProxyPort)
        {
            BypassProxyOnLocal = true,
            Credentials = credential
        };

        return proxy;
    }
}
