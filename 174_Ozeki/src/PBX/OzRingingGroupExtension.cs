/*
 * Ring group extension built directly from a phone number and a configuration, keeping one
 * OzRingingGroupCallHandler per incoming call in a list. Each access to the list takes a lock on
 * the list itself. Handlers are removed when they raise OnCompleted, and Dispose unsubscribes from
 * any still pending and clears the list.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
	public class OzRingingGroupExtension : IOzRingingGroupExtension, IOzMainCallGetter, IDisposable
	{
		public const string TypeName = "RingingGroup";

		private OzLogSource _logSource;
		private List<OzRingingGroupCallHandler> _callHandlers;
		private OzConf_C_PbxExtension_RingGroup _config;

		public string ExtensionID { get; private set; }
		public string Type => TypeName;

		public OzRingingGroupExtension(string phoneNumber, OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource)
		{
			ExtensionID = phoneNumber;
			_logSource = logSource;
			_config = config;
			_callHandlers = new List<OzRingingGroupCallHandler>();
		}
		public void HangupRootCall(ICall call)
		{
			if (_callHandlers == null)
				return;

			lock (_callHandlers)
			{
				foreach (var handler in _callHandlers)
				{
					// Stops at the first handler that reports it hung up the call.
					if(handler.HangUpRootCall(call))
						break;
				}
			}
		}

		public ICall GetMainCall(ICall call)
		{
			if (_callHandlers == null)
				return null;

			lock (_callHandlers)
			{
				foreach (var handler in _callHandlers)
				{
					// Returns the first non-null group call; null when no handler knows the call.
					ICall mainCall = handler.GetFirstRingGroupCall(call);
					if (mainCall != null)
						return mainCall;
				}
			}

			return null;
		}

		public void OnCalled(IPBXCall call, IncomingCallParams callParams)
		{
			if (_callHandlers == null)
				return;

			lock (_callHandlers)
			{
				var callHandler = new OzRingingGroupCallHandler(call, this, _logSource, _config);
				callHandler.OnCompleted += CallHandler_OnCompleted;
				_callHandlers.Add(callHandler);
			}
		}

		private void CallHandler_OnCompleted(object sender, VoIPEventArgs<OzGroupQueueResult> e)
		{
			if (_callHandlers == null)
				return;


			lock (_callHandlers)
			{
				// The handler raises its own completion, so the sender is the handler to drop.
				var callHandler = sender as OzRingingGroupCallHandler;
				if (callHandler == null)
					return;

				callHandler.OnCompleted   -= CallHandler_OnCompleted;
				_callHandlers.Remove(callHandler);
			}
		}

		public void OnMessageReceived(Message message)
		{
		}

		private void disposeCallHandlers()
		{
			if (_callHandlers == null)
				return;

			lock (_callHandlers)
			{
				if (_callHandlers.Count == 0)
					return;

				var callHandlers = _callHandlers;

				foreach (var callHandler in callHandlers)
				{
					// Unsubscribing first means a handler that completes later will not try to
					// remove itself from the cleared list.
					callHandler.OnCompleted -= CallHandler_OnCompleted;
				}

				_callHandlers.Clear();
			}
		}
		public void Dispose()
		{
			disposeCallHandlers();
		}
	}
}
