using System;

namespace Ozeki
{
    /// <summary>
    /// Provides authentication handling for network services.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Key features</b> include: Raises OnLoginRequest events for synchronous authentication handling, logs errors raised by the handlers via LogSource, and provides helper methods like CallOnLoginRequest to instantiate and raise events safely.
    /// </para>
    /// <para>
    /// <b>Framework integration</b>: Implements IOzLogSource for logging, used in network protocols like OzP_NetworkService.
    /// </para>
    /// </remarks>
    public class OzNetworkServiceAuthentication : IOzLogSource
    {
        public OzLogSource LogSource { get; set; }

        /// <summary>
        /// Occurs when login request is received.
        /// </summary>
        public event EventHandler<OzEventArgs<OzAuthenticationRequestSynchronized>> OnLoginRequest;

        public void CallOnLoginRequest(OzAuthenticationRequestSynchronized request)
        {
            // Exceptions from handlers are logged under LogSource instead of being passed to
            // whoever raised the request.
            OnLoginRequest.Raise(this, new OzEventArgs<OzAuthenticationRequestSynchronized>(request),
                                 (exp)=>OzLoggerAdvanced.LogException(LogSource, exp, "Error during login request " + request.ToString() + ". "));
        }

        /// <summary>
        /// Wraps the credentials in a request and raises it synchronously. When this returns, the
        /// handlers have already set the result on the returned request.
        /// </summary>
        public OzAuthenticationRequestSynchronized CallOnLoginRequest(string username, string password, object stateObject)
        {
            OzAuthenticationRequestSynchronized request = new OzAuthenticationRequestSynchronized
            {
                Request = new OzAuthenticationRequest
                {
                    Username = username,
                    Password = password,
                    StateObject = stateObject
                }
            };
            CallOnLoginRequest(request);
            return request;
        }
    }
}
