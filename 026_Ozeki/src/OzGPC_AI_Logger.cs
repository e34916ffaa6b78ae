/*
 * Log viewer preset to the shared OzAILogger.LogSourceGy source.
 */
using Ozeki.GGUF.AI;

namespace Ozeki
{
    public class OzGPC_AI_Logger : OzGPC_Logviewer
    {
        public OzGPC_AI_Logger() : base(OzAILogger.LogSourceGy, 500) { }
    }
}
