/*
 * Chooses which listener implementation CreateHttpListener builds. The static constructor stores a
 * creator for the platform, and MakeAsyncCapable replaces it so that later calls build
 * OzHttpListenerAsync instead. The choice lives in one static field shared by the whole process.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Picks the listener implementation once per process (System.Net's on every system).
    /// </summary>
    public static class OzHttpListenerFactory
    {
        private delegate IOzHttpListener CreateHttpListener_delegate(X509Certificate2? monoCert, OzHttpListenerAsync.RequestHandler? reqHandler = null);

        private static CreateHttpListener_delegate? innerCreateListener;

        static OzHttpListenerFactory()
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                innerCreateListener = _createMonoHttpListener;
            }
            else
            {
                innerCreateListener = _createDotNetHttpListener;
            }
        }

        public static void MakeAsyncCapable()
        {
            // Call this before the first CreateHttpListener whose listener should be async;
            // listeners built earlier keep their type.
            innerCreateListener = _createHttpListenerAsync;
        }

        public static IOzHttpListener CreateHttpListener(X509Certificate2? monoCert = null, OzHttpListenerAsync.RequestHandler? reqHandler = null) 
        {
            return innerCreateListener(monoCert, reqHandler);
        }

        private static IOzHttpListener _createMonoHttpListener(X509Certificate2? monoCert = null, OzHttpListenerAsync.RequestHandler reqHandler = null)
        {
            // SocketHttpListener is not available here; System.Net's listener serves Unix-like
            // systems too, so both arguments are ignored.
            return new OzHttpListenerDotNet();
        }

        private static IOzHttpListener _createDotNetHttpListener(X509Certificate2? monoCert = null, OzHttpListenerAsync.RequestHandler reqHandler = null)
        {
            return new OzHttpListenerDotNet();
        }

        /// <summary>
        /// This is the only creator that uses the request handler; it ignores the certificate and
        /// passes a null handler on as is.
        /// </summary>
        private static IOzHttpListener _createHttpListenerAsync(X509Certificate2? monoCert = null, OzHttpListenerAsync.RequestHandler reqHandler = null)
        {
            return new OzHttpListenerAsync(reqHandler);
        }
    }
}
