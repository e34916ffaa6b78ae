using System;

namespace Ozeki
{
    /// <summary>
    /// Creates the worker threads of the protocol layers. The background feature installs the
    /// procedure (the kernel's thread modules) when it starts, before any protocol runs.
    /// </summary>
    public static class OzThreadFactory
    {
        public static Func<string, IOzThread> CreateThreadProcedure;

        public static IOzThread CreateThread(string name)
        {
            if (CreateThreadProcedure == null)
            {
                throw new InvalidOperationException("No thread procedure: the background feature has not been initialized.");
            }
            return CreateThreadProcedure(name);
        }
    }
}
