/*
 * Decides whether a dialed extension can take a new call, returning Unreachable, Busy, or a
 * default (callable) result. First it looks the extension up in the extension manager and among
 * the connections, and refuses numbers that are missing or only configured. Next, a SIP extension
 * needs a connection in state 1. Last, any active session already linking the caller and the
 * destination, in either direction, is hung up and the call is reported Busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.VoIP;
namespace Ozeki.PBX
{
	/// <exclude />
	internal class OzExtensionStatusChecker : IExtensionStatusChecker
	{
		private readonly OzLogSource _logSource;

		private readonly IExtensionContainer _extensionContainer;

		private readonly ICallManager _callManager;

		public OzExtensionStatusChecker(OzLogSource logSource)
		{
			_logSource = logSource;
			_extensionContainer = OzPbxExtensionManager.Instance;
			// Both singletons are captured once, here. OzPbxCallManager.Instance is set only by
			// its CreateInstance, so this checker must be built after that runs.
			_callManager = OzPbxCallManager.Instance;
		}

		public ExtensionStatusResult CheckStatus(RouteInfo routeParams)
		{
			var extensionID = routeParams.DialedDestination.ExtensionID;
			var sourceExtension = routeParams.SourceExtension;
			IExtensionBase destExtension;
			IOzPbxExtensionWithNumber connection;
			if (!checkRegistrationState(extensionID, out destExtension, out connection))
			{
				return new ExtensionStatusResult(ExtensionStatus.Unreachable);
			}
			if (destExtension == null)
			{
				return new ExtensionStatusResult(ExtensionStatus.Unreachable);
			}
			// checkRegistrationState passes an extension even when no connection exists. This
			// check therefore catches SIP extensions that are known but have no connection, or
			// whose connection state is not 1. These are reported Busy with error code 480.
			if (destExtension.Type == "SIP" && (connection == null || connection.ConnectionState != 1))
			{
				OzLogger.Log(_logSource, LogLevel.Information, string.Format("Extension {0} cannot be called, extension is not connected.", extensionID));
				return new ExtensionStatusResult(ExtensionStatus.Busy)
				{
					ErrorCode = 480
				};
			}
			// Existing calls between the same pair are torn down instead of being joined. For
			// example, 100 calling 200 while a 100–200 or 200–100 session is active closes that
			// session and answers Busy.
			var sessions = getSessions(sourceExtension, destExtension.ExtensionID, routeParams.DialInfo);
			if (sessions.Any())
			{
				sessions.ForEach(delegate(ISession x)
				{
					x.CloseWithHangUp();
				});
				return new ExtensionStatusResult(ExtensionStatus.Busy);
			}
			return new ExtensionStatusResult();
		}

		private bool checkRegistrationState(string toExtID, out IExtensionBase extension, out IOzPbxExtensionWithNumber connection)
		{
			connection = null;
			OzExtensionRegistrationState ozExtensionRegistrationState = OzExtensionRegistrationState.NotFound;
			extension = _extensionContainer.GetExtension(toExtID);
			// The connection is looked up even when the extension is found, because CheckStatus
			// needs it for the SIP connection-state test.
			connection = (OzConnectionManager.Instance.FirstOrDefault((OzC x) => x is IOzPbxExtensionWithNumber && ((IOzPbxExtensionWithNumber)x).ExtensionID == toExtID) as IOzPbxExtensionWithNumber);
			if (extension != null)
			{
				ozExtensionRegistrationState = OzExtensionRegistrationState.Registered;
			}
			else if (connection != null)
			{
				ozExtensionRegistrationState = OzExtensionRegistrationState.Configured;
			}
			// A connection without a registered extension counts as Configured and is refused.
			// When neither is found (NotFound), the dialed number is treated as nonexistent.
			if (ozExtensionRegistrationState == OzExtensionRegistrationState.Configured)
			{
				OzLogger.Log(_logSource, LogLevel.Information, string.Format("Extension {0} cannot be called, extension is not registered.", toExtID));
				return false;
			}
			if (ozExtensionRegistrationState == OzExtensionRegistrationState.NotFound)
			{
				if (extension == null)
				{
					OzLogger.Log(_logSource, LogLevel.Information, string.Format("Extension {0} cannot be called, dialed number does not exist.", toExtID));
					return false;
				}
				OzLogger.Log(_logSource, LogLevel.Information, string.Format("Extension {0} cannot be called, dialed number is not registered.", toExtID));
				return false;
			}
			return true;
		}

		private List<ISession> getSessions(IExtensionBase caller, string toExtID, DialInfo dialInfo)
		{
			var activeSessions = _callManager.ActiveSessions;
			var sessions = new List<ISession>();
			foreach (var session in activeSessions)
			{
				if (getSessionsCallerOrCallee(session, caller, toExtID, dialInfo, isCallee: false))
				{
					sessions.Add(session);
				}
				else if (getSessionsCallerOrCallee(session, caller, toExtID, dialInfo, isCallee: true))
				{
					sessions.Add(session);
				}
			}
			return sessions;
		}

		/// <summary>
		/// When an outside line takes part, the endpoints alone are not enough to match. Caller IDs
		/// are compared on a caller-side line, and dialed numbers on a callee-side line. A session
		/// from 100 over line L dialing 555 matches a new dial of 555 but not 556.
		/// </summary>
		private bool getSessionsCallerOrCallee(ISession session, IExtensionBase caller, string toExtID, DialInfo currentDialInfo, bool isCallee)
		{
			var callerExtensionID = session.CallerInfo.Owner.ExtensionID;
			var calleeExtensionID = session.CalleeInfo.Owner.ExtensionID;
			var callerID = session.CallerInfo.DialInfo.CallerID;
			var dialed = session.CalleeInfo.DialInfo.Dialed;
			if (!isCallee)
			{
				if (callerExtensionID != caller.ExtensionID || calleeExtensionID != toExtID)
				{
					return false;
				}
			}
			else if (calleeExtensionID != caller.ExtensionID || callerExtensionID != toExtID)
			{
				return false;
			}
			var isCallerOutsideLine = session.CallerInfo.Owner is IOzOutsideLineExtension;
			var isCalleeOutsideLine = session.CalleeInfo.Owner is IOzOutsideLineExtension;
			if (!isCallerOutsideLine && !isCalleeOutsideLine)
			{
				return true;
			}
			if ((isCallerOutsideLine && callerID != currentDialInfo.CallerID) || (isCalleeOutsideLine && dialed != currentDialInfo.Dialed))
			{
				return false;
			}
			return true;
		}
	}
}
