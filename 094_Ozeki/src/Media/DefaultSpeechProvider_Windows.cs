namespace Ozeki.Media
{
    /// <summary>
    /// Default speech creator for .Net Framework
    /// </summary>
    public class DefaultSpeechProvider_Windows : DefaultSpeechProvider
    {
        /// <summary>
        /// Returns the default Speech-To-Text engine
        /// </summary>
        /// <returns>Returns an instance of ISpeechToText</returns>
        public override ISpeechToText GetDefaultSTT()
        {
            return new DefaultSpeechToText();
        }
    }
}
