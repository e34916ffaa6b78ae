namespace Ozeki
{
    /// <summary>
    /// Provides the GPC to the Ui for <see cref="OzC_SpeechToText_Web"/>.
    /// </summary>
    public class OzTrayIcon_SpeechToText : OzGPC_BrowserConnectionContainer<OzC_SpeechToText_Web>
    {
        /// <inheritdoc/>
        public OzTrayIcon_SpeechToText() { }
    }
}
