/*
 * Defines a data-contract configuration class that adds one setting, the CORS allowed origins
 * text, to its base configuration. The setting is drawn as a multi-line text area in a hidden CORS
 * group box on the Advanced tab.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzConf_Mcp", Namespace = "Ozeki")]
internal class OzConf_Mcp : OzConf_C
{
    /// <summary>
    /// Marked as a data member, so the value is part of data-contract serialization. The text is
    /// stored as entered, and nothing in this class splits it on commas.
    /// </summary>
    [DataMember]
    [OzA_Form("CorsAllowedOrigins",
        Label = "CORS allowed origins",
        LabelPosition = OzA.LabelPosition.Before,
        Description = "Comma separated list of allowed origins for CORS.",
        Popup = "CORS (Cross-Origin Resource Sharing) is a security feature implemented by web browsers to restrict web pages from making requests to a different domain than the one that served the web page. By configuring allowed origins, you can control which domains are permitted to access the resources of this API. For example, if you want to allow any domain to access the API, you can set this value to '*'. If you want to allow only specific domains, you can provide a comma-separated list of those domains (e.g., 'https://example.com, https://anotherdomain.com'). To disable CORS, leave this field empty.",
        Type = typeof(OzGPC_TextArea),
        TabPage = "Advanced", GroupBox = "CORS", GroupBoxHidden = true)]
    public string CorsAllowedOrigins { get; set; }

    protected override void InitLoadedOrCreated2(OzCreateAction createAction)
    {
        // Only defers to the base initialization; this class adds no setup of its own.
        base.InitLoadedOrCreated2(createAction);
    }
}
