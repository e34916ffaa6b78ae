/*
 * Holds the event that PerformStartInThread waits on until its job finishes.
 */
using LLama.Native;
using System.Threading;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel, IOzAITemperature
    {
        private ManualResetEvent startFinished;

    }
}
