namespace Ozeki
{
    /// <summary>Embedded browser types.</summary>
    public enum OzEmbeddedBrowserType : byte
    {
        /// <summary>CEF sharp brwoser.</summary>
        [OzA_NiceTypeName("CEF")]
        CefSharp = 0x00,

        /// <summary>Android webview</summary>
        [OzA_NiceTypeName("ANDROID")]
        AndroidWebView = 0x01,

        /// <summary>IOS (iPhone) Webview</summary>
        [OzA_NiceTypeName("IOS")]
        iOSWebView = 0x02,

        /// <summary>OS macintosh webview</summary>
        [OzA_NiceTypeName("MAC")]
        MacWebview = 0x03
    }
}
