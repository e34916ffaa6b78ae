/*
 * Unloads a started model: it disposes the weights and clears the executor and header, then runs
 * the base stop logic.
 */
using LLama;
using LLama.Native;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel, IOzAITemperature
    {
        protected sealed override void PerformStop()
        {
            // Nothing is released when the model was not started.
            if (IsStarted == false)
                return;

            OzLogger.Log(LogSource, LogLevel.Information, "Unloading model");
            model.Dispose();
            model = null;
            executor = null;
            GGUFFile = null;
            base.PerformStop();
        }
    }
}
