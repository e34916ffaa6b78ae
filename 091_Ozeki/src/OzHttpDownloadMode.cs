namespace Ozeki
{
    /// <summary>
    /// HTTP download mode.
    /// </summary>
    public enum OzHttpDownloadMode
    {
        /// <summary>AJAX update.</summary>
        AjaxUpdate,

        /// <summary>HTTP websocket update.</summary>
        WebsocketUpdate,

        /// <summary>HTTP page download.</summary>
        PageDownload,

        /// <summary>A request whose answer is not shown (no redirection is applied).</summary>
        DontReturnAnything
    }
}
