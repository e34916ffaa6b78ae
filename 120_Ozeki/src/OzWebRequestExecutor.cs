using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Runs web requests; a platform may take over with its own executor (SetInstance). This
    /// default leaves the timeout to the request itself.
    /// </summary>
    public class OzWebRequestExecutor : IOzWebRequestExecutor
    {
        public static IOzWebRequestExecutor Instance { get; private set; } = new OzWebRequestExecutor();

        public static void SetInstance(IOzWebRequestExecutor executor)
        {
            if (executor != null)
                Instance = executor;
        }

        public WebResponse ExecuteRequest(WebRequest request)
        {
            return request.GetResponse();
        }

        public void ManageRequestTimeout(WebClientEx client)
        {
        }
    }
}
