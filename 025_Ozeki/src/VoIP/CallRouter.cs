/*
 * Routes a call through a dialplan to an extension, and routes it again when the target is missing
 * or unavailable. Route sets a per-session logger, and RouteOnce asks the dialplan for a
 * destination, then applies defaults and the loop and depth checks. RouteToDestination then looks
 * up the extension and its status. ProcessRoutingResult turns not-found and not-available outcomes
 * into a recursive Route call, using a cloned RouteParams that carries the new state and error.
 * The _routes list is instance state shared by every call, so each re-route sees the destinations
 * already tried.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class CallRouter
    {
        private const string SessionLoggerPrefix = "PBX.Session";
        /// <summary>
        /// Ring times at or below this value are replaced by the default ring time in
        /// SetDestinationDefaults. For example, a dialplan ring time of 5 becomes the default,
        /// while 6 is kept.
        /// </summary>
        private const int MinRingTime = 5;
        /// <summary>
        /// Upper bound on entries in _routes. Once it is reached, RouteOnce stops with
        /// MaxDepthReached, which bounds the Route/ReRoute recursion.
        /// </summary>
        private const int MaxRoutingDepth = 50;
        /// <summary>
        /// Limit on the session calls the routing container counts for the master and parent
        /// session IDs.
        /// </summary>
        private const int MaxSessionCalls = 10;

        /// <summary>
        /// Codes passed to LogManager.LogWithCode, one for each logged routing event.
        /// </summary>
        private const int LogDialEmpty = 83503;
        private const int LogMaxDepth = 83505;
        private const int LogRoutingStarted = 83506;
        private const int LogExtensionNotFound = 83507;
        private const int LogRejectDestination = 83508;
        private const int LogLoopDetected = 83509;
        private const int LogNullDestination = 83510;
        private const int LogDialplanNullDestination = 83511;
        private const int LogGetDestination = 83520;
        private const int LogDialplanDestination = 83521;
        private const int LogRedirectionFound = 83523;
        private const int LogNextDestination = 83524;

        private IDialplanProvider _dialplanProvider;
        private IRoutingContainer _routingContainer;
        private int _defaultRingTime;
        /// <summary>
        /// Destinations already routed to, plus any preexisting route set. It grows on every
        /// RouteToDestination call, even when the extension is then not found, and it feeds both
        /// the depth limit and loop detection. Nothing here clears it.
        /// </summary>
        private List<Destination> _routes;
        /// <summary>
        /// Logger named after the session ID. Route and RouteOnce set it, so RouteToDestination
        /// logs to whichever session was set last.
        /// </summary>
        private ILog _sLogger;

        /// <summary>
        /// The params behind the most recent result built by CreateRoutingResult, including any
        /// error written into them.
        /// </summary>
        public RouteParams LastRouteParams { get; private set; }

        public CallRouter(int defaultRingTime, IRoutingContainer routingContainer, IDialplanProvider dialplanProvider)
        {
            _routingContainer = routingContainer;
            _dialplanProvider = dialplanProvider;
            _defaultRingTime = defaultRingTime;
            _routes = new List<Destination>();
        }

        /// <summary>
        /// Params without session IDs are rejected first, because the logger name and the depth
        /// check read them. The method runs one routing step and passes the result to
        /// ProcessRoutingResult, which may call back into this method.
        /// </summary>
        public RoutingResult Route(RouteParams routeParams)
        {
            if (routeParams.SessionIds == null)
            {
                return new RoutingResult(RoutingResultStatus.Error);
            }

            _sLogger = LogManager.GetLogger($"{SessionLoggerPrefix}.{routeParams.SessionIds.SessionId}");
            var routingRes = RouteOnce(routeParams);
            return ProcessRoutingResult(routingRes, routeParams);
        }

        /// <summary>
        /// Skips the dialplan for the first hop only. If the given destination is not found or not
        /// available, the re-route goes through Route and so through the dialplan.
        /// </summary>
        public RoutingResult RouteWithoutDialplan(RouteParams routeParams, Destination destination)
        {
            if (routeParams.SessionIds == null)
            {
                return new RoutingResult(RoutingResultStatus.Error);
            }

            if (destination == null)
            {
                return new RoutingResult(RoutingResultStatus.Error);
            }

            var routingRes = RouteToDestination(routeParams, destination);
            return ProcessRoutingResult(routingRes, routeParams);
        }

        private RoutingResult ProcessRoutingResult(RoutingResult result, RouteParams routeParams)
        {
            // Only ExtensionNotFound and ExtensionNotAvailable cause a re-route. Every other
            // status, including Connect, is returned unchanged.
            switch (result.Status)
            {
                case RoutingResultStatus.ExtensionNotFound:
                    return ReRoute(routeParams, RoutingState.NotFound, result, result.Error);

                case RoutingResultStatus.ExtensionNotAvailable:
                    // Worked case: a busy extension gives ExtensionStatus.Busy, so the re-route
                    // runs in RoutingState.Busy. Without a status result, the state stays Error.
                    var routingState = RoutingState.Error;
                    if (result.ExtensionStatus != null)
                    {
                        if (result.ExtensionStatus.Status == ExtensionStatus.Busy)
                        {
                            routingState = RoutingState.Busy;
                        }

                        if (result.ExtensionStatus.Status == ExtensionStatus.NotFound)
                        {
                            routingState = RoutingState.NotFound;
                        }

                    }

                    return ReRoute(routeParams, routingState, result, result.Error);
            }

            return result;
        }

        /// <summary>
        /// Clone keeps the session IDs, the source and the shared PreExistingRouteSet, but sets the
        /// new state and error. The failed result and its destination are attached so the dialplan
        /// can choose a fallback. With DefaultDialplanProvider, any state other than Calling
        /// returns null, so the re-route ends in DialplanAbort.
        /// </summary>
        private RoutingResult ReRoute(RouteParams routeParams, RoutingState state, RoutingResult prevResult, RoutingErrorResponse error = null)
        {
            var newParams = routeParams.Clone(state, error);
            newParams.PrevResult = prevResult;
            newParams.PrevDialedDestination = prevResult.DialplanDestination;
            return Route(newParams);
        }

        public RoutingResult RouteToDestination(RouteParams routeParams, Destination nextDestination)
        {
            if (nextDestination == null || nextDestination.ExtensionID == null)
            {
                LogManager.LogWithCode(_sLogger, LogNullDestination);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams, nextDestination);
            }

            // Recorded before the extension lookup, so even a missing extension counts toward the
            // depth limit and is caught as a loop if the dialplan returns it again.
            _routes.Add(nextDestination.Clone());
            IExtensionBase destExtension = _routingContainer.GetExtension(nextDestination.ExtensionID);

            if (destExtension == null)
            {
                LogManager.LogWithCode(_sLogger, LogExtensionNotFound, nextDestination.ExtensionID);
                return CreateRoutingResult(RoutingResultStatus.ExtensionNotFound, routeParams, nextDestination);
            }

            // SIP addresses are filled in for SIP-client extensions before the RouteInfo used for
            // the status check is built.
            nextDestination = SetDestinationSIPValues(nextDestination, routeParams, destExtension);
            var routeInfo = RouteInfo.FromRouteParams(routeParams, nextDestination);
            ExtensionStatusResult extensionStatusResult = _routingContainer.CheckExtensionStatus(routeInfo);

            // A null status result counts as available, and the call connects.
            if (extensionStatusResult != null && extensionStatusResult.Status != ExtensionStatus.Available)
            {
                RoutingErrorResponse response = null;
                if (extensionStatusResult.Status != ExtensionStatus.Available)
                {
                    // Only a positive error code produces a response; otherwise the result keeps
                    // the NotFound error set by the RoutingResult constructor. For example, Busy
                    // created through the status constructor has code 486, which gives a 486
                    // response with the status's reason phrase.
                    if (extensionStatusResult.ErrorCode > 0)
                    {
                        response = new RoutingErrorResponse(extensionStatusResult.ErrorCode, extensionStatusResult.ReasonPhrase);
                    }
                }

                var result = CreateRoutingResult(RoutingResultStatus.ExtensionNotAvailable, routeParams, response, nextDestination);
                result.ExtensionStatus = extensionStatusResult;
                return result;
            }

            var resultFinal = CreateRoutingResult(RoutingResultStatus.Connect, routeParams, nextDestination);
            // DestinationExtension is set only on this Connect result.
            resultFinal.DestinationExtension = destExtension;
            return resultFinal;
        }

        /// <summary>
        /// Works on a clone, so the dialplan's Destination is left unchanged. Dialed falls back to
        /// the source's initial dialed number. Caller ID falls back to the initial caller ID and
        /// then to the source extension ID. Caller display is not defaulted, and the SIP addresses
        /// are kept as given.
        /// </summary>
        private Destination SetDestinationDefaults(Destination dest, RouteParams routeParams)
        {
            var tmpDest = dest.Clone();

            if (dest.RingTime <= MinRingTime)
            {
                tmpDest.RingTime = _defaultRingTime;
            }

            var callerDisplay = (string)null;
            var callerID = (string)null;
            var dialed = (string)null;
            var destSIPCallerID = (SIPAddress)null;
            var destSIPDialed = (SIPAddress)null;

            if (dest.DialInfo != null)
            {
                callerDisplay = dest.DialInfo.CallerDisplay;
                callerID = dest.DialInfo.CallerID;
                dialed = dest.DialInfo.Dialed;
                destSIPCallerID = dest.DialInfo.SIPCallerID;
                destSIPDialed = dest.DialInfo.SIPDialed;
            }

            var srcDialInfo = routeParams.SourceInitialDialInfo;

            if (string.IsNullOrEmpty(dialed))
            {
                dialed = srcDialInfo.Dialed;
            }

            if (string.IsNullOrEmpty(callerID))
            {
                callerID = srcDialInfo.CallerID;
            }

            if (string.IsNullOrEmpty(callerID))
            {
                callerID = routeParams.SourceExtensionID;
            }

            tmpDest.DialInfo = ExDialInfo.Create(dialed, callerDisplay, callerID, destSIPDialed, destSIPCallerID);

            return tmpDest;
        }

        /// <summary>
        /// An extension that is not a SIP client gets the same destination instance back. For a SIP
        /// client, each SIP address comes from the destination, or else from the source's initial
        /// dial info, or else is built by the client from the plain string.
        /// </summary>
        private Destination SetDestinationSIPValues(Destination dest, RouteParams routeParams, IExtensionBase destExtension)
        {
            var destSIPClient = destExtension as IPBXSIPClient;
            if (destSIPClient == null)
            {
                return dest;
            }

            var tmpDest = dest.Clone();
            var srcDialInfo = routeParams.SourceInitialDialInfo;

            var callerDisplay = (string)null;
            var callerID = (string)null;
            var dialed = (string)null;
            var destSIPCallerID = (SIPAddress)null;
            var destSIPDialed = (SIPAddress)null;

            if (dest.DialInfo != null)
            {
                callerDisplay = dest.DialInfo.CallerDisplay;
                callerID = dest.DialInfo.CallerID;
                dialed = dest.DialInfo.Dialed;
                destSIPCallerID = dest.DialInfo.SIPCallerID;
                destSIPDialed = dest.DialInfo.SIPDialed;
            }


            if (destSIPDialed == null)
            {
                destSIPDialed = srcDialInfo.SIPDialed;
                if (destSIPDialed == null)
                {
                    destSIPDialed = destSIPClient.GetDialInfoSIPAddress(dialed);
                }

                // A non-empty dialed string overrides the user name of the chosen address.
                if (!string.IsNullOrEmpty(dialed))
                {
                    destSIPDialed.UserName = dialed;
                }
            }

            if (destSIPCallerID == null)
            {
                destSIPCallerID = srcDialInfo.SIPCallerID;
                if (destSIPCallerID == null)
                {
                    destSIPCallerID = destSIPClient.GetDialInfoSIPAddress(callerID);
                }

                // Caller ID and display name overwrite the chosen address's user name and display
                // name only when they are non-empty.
                if (!string.IsNullOrEmpty(callerID))
                {
                    destSIPCallerID.UserName = callerID;
                }

                if (!string.IsNullOrEmpty(callerDisplay))
                {
                    destSIPCallerID.DisplayName = callerDisplay;
                }
            }

            tmpDest.DialInfo = ExDialInfo.Create(dialed, callerDisplay, callerID, destSIPDialed, destSIPCallerID);

            return tmpDest;
        }

        /// <summary>
        /// A separate overload, so that a Destination argument binds as the dialplan result rather
        /// than as the error.
        /// </summary>
        private RoutingResult CreateRoutingResult(RoutingResultStatus status, RouteParams routeParams, IDialplanResult destination)
        {
            return CreateRoutingResult(status, routeParams, null, destination);
        }

        /// <summary>
        /// Stores routeParams as LastRouteParams. A non-null error is written into both the result
        /// and routeParams. A null error leaves the result with its default NotFound error.
        /// </summary>
        private RoutingResult CreateRoutingResult(RoutingResultStatus status, RouteParams routeParams, RoutingErrorResponse error = null, IDialplanResult dialplanResult = null)
        {
            RoutingResult result = new RoutingResult(status, dialplanResult);
            result.LastRoutingState = routeParams.RouteState;
            LastRouteParams = routeParams;

            if (error != null)
            {
                LastRouteParams.Error = error;
                result.Error = error;
            }

            return result;
        }

        /// <summary>
        /// True means there is nothing to dial, because the current destination has no dial info.
        /// </summary>
        private bool CheckDialNumber(RouteParams routeParams)
        {
            if (routeParams.DialInfo == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Either limit stops routing: 50 routed destinations on this router, or 10 session calls
        /// in the same tree.
        /// </summary>
        private bool CheckMaxDepth(RouteParams routeParams)
        {
            if (_routes.Count >= MaxRoutingDepth)
            {
                return true;
            }

            //Limits the total amount of SessionCalls on a Tree
            if (_routingContainer.GetSessionCount(routeParams.SessionIds.MasterSessionId, routeParams.SessionIds.ParentSessionId) >= MaxSessionCalls)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses Destination.Equals, so a match needs the same extension ID and, when both sides
        /// have dial info, equal dial info.
        /// </summary>
        private bool DetectLoop(Destination dest)
        {
            if (dest == null)
            {
                return false;
            }

            for (int i = 0; i < _routes.Count; i++)
            {
                var currentDest = _routes[i];
                if (currentDest.Equals(dest))
                {
                    if (_routes.Count > 1 && (i <= (_routes.Count) - 1))
                    {
                        LogManager.LogWithCode(_sLogger, LogLoopDetected);
                    }

                    return true;
                }
            }

            return false;
        }

        private IDialplanResult GetDestination(RouteParams routeParams)
        {
            LogManager.LogWithCode(_sLogger, LogGetDestination);

            var routeInfo = RouteInfo.FromRouteParams(routeParams);
            return _dialplanProvider.GetDestination(routeInfo);
        }

        /// <summary>
        /// Maps the dialplan's answer to a status. Null gives DialplanAbort, RedirectDestination
        /// gives Redirection and RejectDestination gives Reject. A Destination with an extension ID
        /// gives Connect, and anything else gives Error.
        /// </summary>
        private RoutingResult GetDestinationFromDialPlan(RouteParams routeParams)
        {
            IDialplanResult result = GetDestination(routeParams);

            if (result == null)
            {
                LogManager.LogWithCode(_sLogger, LogDialplanDestination, "null");

                // On abort, the error from the previous failed hop takes the place of the params'
                // own error, so the caller sees why the last target failed.
                var errorResponse = routeParams.Error;

                if (routeParams.PrevResult != null)
                {
                    errorResponse = routeParams.PrevResult.Error;
                }

                return CreateRoutingResult(RoutingResultStatus.DialplanAbort, routeParams, errorResponse);
            }

            LogManager.LogWithCode(_sLogger, LogDialplanDestination, result.Type);

            var clientRedir = result as RedirectDestination;
            if (clientRedir != null)
            {
                LogManager.LogWithCode(_sLogger, LogRedirectionFound, clientRedir.RedirectionInfo);
                return CreateRoutingResult(RoutingResultStatus.Redirection, routeParams, clientRedir);
            }

            var reject = result as RejectDestination;
            if (reject != null)
            {
                LogManager.LogWithCode(_sLogger, LogRejectDestination);
                // Every reject uses the BusyHere response here.
                var errorRes = new RoutingErrorResponse(ResponseCodes.BusyHere);
                return CreateRoutingResult(RoutingResultStatus.Reject, routeParams, errorRes, reject);
            }


            var dest = result as Destination;

            if (dest == null)
            {
                LogManager.LogWithCode(_sLogger, LogDialplanNullDestination);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams);
            }

            if (dest.ExtensionID == null)
            {
                LogManager.LogWithCode(_sLogger, LogDialplanNullDestination);
                return CreateRoutingResult(RoutingResultStatus.Error, routeParams);
            }

            return CreateRoutingResult(RoutingResultStatus.Connect, routeParams, dest);
        }

        /// <summary>
        /// One routing step with no re-routing. The preexisting route set is merged first so the
        /// loop and depth checks see it. Then come the dial check, the depth check, the dialplan
        /// lookup, the defaults, loop detection and finally the extension lookup.
        /// </summary>
        public RoutingResult RouteOnce(RouteParams routeParams)
        {
            if (routeParams == null)
            {
                return new RoutingResult(RoutingResultStatus.Error);
            }

            foreach (var item in routeParams.PreExistingRouteSet)
            {
                _routes.Add(item);
            }

            // Clones of these params share this list, so clearing it keeps later re-routes from
            // adding the same entries again.
            routeParams.PreExistingRouteSet.Clear();

            _sLogger = LogManager.GetLogger($"{SessionLoggerPrefix}.{routeParams.SessionIds.SessionId}");
            LogManager.LogWithCode(_sLogger, LogRoutingStarted, routeParams.SourceExtensionID, routeParams.SourceInitialDialInfo.CallerID, routeParams.SourceInitialDialInfo.Dialed);

            if (CheckDialNumber(routeParams))
            {
                LogManager.LogWithCode(_sLogger, LogDialEmpty);
                return CreateRoutingResult(RoutingResultStatus.DialEmpty, routeParams);
            }

            if (CheckMaxDepth(routeParams))
            {
                LogManager.LogWithCode(_sLogger, LogMaxDepth);
                var errorRes = new RoutingErrorResponse(ResponseCodes.ServerInternalError);
                return CreateRoutingResult(RoutingResultStatus.MaxDepthReached, routeParams, errorRes);
            }

            //Use dial plan to find next destination
            RoutingResult dialplanResult = GetDestinationFromDialPlan(routeParams);

            if (dialplanResult == null)
            {
                return CreateRoutingResult(RoutingResultStatus.DialplanDestinationError, routeParams);
            }

            if (dialplanResult.Status != RoutingResultStatus.Connect)
            {
                return dialplanResult;
            }

            var dialplanDestination = dialplanResult.DialplanResult as Destination;

            if (dialplanDestination == null)
            {
                return dialplanResult;
            }

            // Defaults are applied before loop detection, so the comparison is made against stored
            // entries that had defaults applied too.
            dialplanDestination = SetDestinationDefaults(dialplanDestination, routeParams);
            LogManager.LogWithCode(_sLogger, LogNextDestination, dialplanDestination.ExtensionID, dialplanDestination.DialInfo.CallerID, dialplanDestination.DialInfo.Dialed);

            //Detect loop: already called the same destination
            if (DetectLoop(dialplanDestination))
            {
                // A loop gets TemporarilyUnavailable unless the previous hop left an error, which
                // is passed on instead.
                var errorRes = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);

                if (routeParams.PrevResult != null && routeParams.PrevResult.Error != null)
                {
                    errorRes = routeParams.PrevResult.Error;
                }

                return CreateRoutingResult(RoutingResultStatus.LoopDetected, routeParams, errorRes, dialplanDestination);
            }

            return RouteToDestination(routeParams, dialplanDestination);
        }
    }
}
