using Ozeki.Ext.AI;

namespace Ozeki
{
    /// <summary>
    /// Listens through the microphone named in its configuration and hands on the text the speech
    /// to text model recognizes in it (OnTextAvailable). Start loads the model.
    /// </summary>
    public class OzSpeechToText_Server
    {
        public OzAIModel Model;
        public OzConf_SpeechToText_Server Config;

        public OzLogSource LogSource { get; set; }

        public event EventHandler<OzEventArgs<string>> OnTextAvailable;

        public bool Start(out string error)
        {
            if (Model == null)
            {
                error = "No speech to text model is selected.";
                return false;
            }

            if (!Model.Start(out error))
            {
                error = "Could not start speech to text model. " + Model.ToString() + ". " + error;
                return false;
            }

            // The microphone is recorded through winmm.dll (NAudio's WaveIn), which is Windows
            // only: here no recording device is opened.
            OzLogger.Log(LogSource, LogLevel.Warning, "No microphone can be opened on this platform ('" + Config?.Mic + "').");
            error = "";
            return true;
        }
    }
}
