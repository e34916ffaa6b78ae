namespace Ozeki
{
    /// <summary>
    /// Provides the GPC to the Ui for <see cref="OzC_TextToSpeech_Web"/>.
    /// </summary>
    public class OzTrayIcon_TextToSpeech : OzGPC_BrowserConnectionContainer<OzC_TextToSpeech_Web>
    {
        /// <inheritdoc/>
        public OzTrayIcon_TextToSpeech() { }
    }
}
