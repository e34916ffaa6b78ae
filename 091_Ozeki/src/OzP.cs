/*
 * Implements one layer of a protocol chain: every instance links to at most one layer above and
 * one below, and subclasses supply the real transport through the overridable hooks at the end.
 * Connecting runs bottom-up: a layer first brings up the layer below with ConnectAndWait, then
 * runs PerformConnect. Disconnecting runs top-down: the layers above are torn down first, then
 * this one, then the ones below. Received data climbs the chain through
 * ProcessDataReceivedFromLayerBelow, OnDataReceived and the upper layer's
 * PerformDataReceivedOnThread. Sends descend through PerformSendData and SendDataToLayerBelow,
 * while submit and delivery events climb back up. Work runs on a per-layer worker when UseThread
 * is set, and inline otherwise, and every state change goes through SetConnectionState.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Ozeki
{

#region class OzP

	/// <summary>
	/// Base class of a connection layer. Derived types change behaviour by overriding
	/// PerformConnect, PerformDisconnect, PerformSendData, ProcessDataReceivedFromLayerBelow and
	/// the other virtual hooks, and they can call ContinueDisconnect, SetConnectionState and the
	/// Call* methods to report progress.
	/// </summary>
	[OzA_NiceTypeName("Connection")]
	[DataContract(Name = "OzP", Namespace = "Ozeki")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_ListHeader(DeleteButtonVisible = OzVisibility.Hidden, CheckBoxVisible = OzVisibility.Hidden)]
	[KnownType(typeof(OzConf))]
	public class OzP : OzManagedItemWithName, IOzConnectionManagementWithMessaging, IOzMessaging, IOzConnectionManagement, IOzLogSource
	{
		/// <summary>
		/// Fork registers the top layer of a forked chain here, and ContinueDisconnect and dispose
		/// unregister the connection again.
		/// </summary>
		public virtual OzClientManager ClientManager { get; set; }
		public object Owner;

		/// <summary>
		/// Overwritten by each failure path; MyDisconnect also sets it to the disconnect reason,
		/// which may be empty.
		/// </summary>
		public string LastError;
		public string ClientManagerRegisrationID;
		/// <summary>
		/// Only the dispose path reads this, to decide whether to unregister from ClientManager.
		/// </summary>
		public bool RegisteredInClientManager;
		public bool Incoming;
		/// <summary>
		/// Holds an Environment.TickCount value, so it wraps like that counter does. It is
		/// refreshed on each raised receive and on successful or partial submits, and reset to 0 by
		/// initObjects.
		/// </summary>
		public int LastDataSentOrReceivedTick;
		/// <summary>
		/// Prefix for trace entries, recomputed by setupLogging on every connect; it stays null
		/// until the first connect, and string concatenation then adds nothing.
		/// </summary>
		private string RemoteEndpointInLogEntries;

		/// <summary>
		/// MyConnect sets this to Connected. Only disconnects called with adjustDesiredState true
		/// set it back to Disconnected, so after a lost connection it still reads Connected.
		/// </summary>
		public OzDesiredConnectionState DesiredConnectionState { get; set; }

		public virtual string ProtocolName { get { return "Protocol"; } }

		private const string PropName_Name = "Name";
		/// <summary>
		/// Reads and writes go straight to Config.Name; the Config getter creates a default
		/// configuration first if none is set, so this never reads a null configuration.
		/// </summary>
		public override string Name
		{
			get
			{
				return Config.Name;
			}
			set
			{
				Config.Name = value;
				CallOnPropertyChanged(PropName_Name);
			}
		}

		/// <summary>
		/// initObjects sets this to the current time, so a loaded instance gets the load time, not
		/// a stored value.
		/// </summary>
		[OzA_List("Created")]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// The setter discards its value; the getter gives the type's nice name, which
		/// RecursiveDescription chains together.
		/// </summary>
		public virtual string Description
		{
			get
			{
				return OzA_NiceTypeName.GetName(this);
			}
			set
			{
			}
		}

		/// <summary>
		/// Walks upward from this layer and prepends each higher layer, then the stack. For
		/// example, with layer A under B under C and stack S, A gives "S: C -&gt; B -&gt; { A }".
		/// The braces mark the layer the call started from.
		/// </summary>
		public virtual string RecursiveDescription
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("{ ").Append(Description).Append(" }");
				OzP l = LayerAbove;
				while (l != null)
				{
					sb.Insert(0, " -> ");
					sb.Insert(0, l.Description);
					l = l.LayerAbove;
				}

				if (Stack != null)
				{
					sb.Insert(0, ": ");
					sb.Insert(0, Stack.Description);
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// An ID of exactly 36 characters is replaced by the nice type name, and any other ID is
		/// printed as it is. The remote endpoint is appended in parentheses when it is not empty.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (ID.Length == 36)
			{
				sb.Append(EntityDescription.NiceTypeName);
			}
			else
			{
				sb.Append(ID);
			}

			if (!string.IsNullOrEmpty(RemoteEndPoint))
			{
				sb.Append(" (" + RemoteEndPoint.ToString() + ")");
			}

			return sb.ToString();
		}

		#region configuration
		public virtual OzConnectionMode ConnectionMode { get { return OzConnectionMode.ConnectionOriented; } }

		public virtual bool IsListenerHost
		{
			get { return false; }
		}

		/// <summary>
		/// The getter creates the default configuration lazily, so it does not return null. The
		/// setter ignores null and logs and refuses a configuration that IsSupportedConfig rejects,
		/// so the previous configuration stays in place.
		/// </summary>
		public virtual OzConf_P Config
		{
			get
			{
				if (_config == null)
				{
					_config = CreateDefaultConfig();
				}

				return _config;
			}

			set
			{
				if (value == null)
				{
					return;
				}

				if (!IsSupportedConfig(value))
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot assign configuration '" + value.Name + "'. Invalid configuration type for this connection: " + OzA_NiceTypeName.GetName(GetType()));
					return;
				}

				_config = value;
			}
		}
		/// <summary>
		/// Derived layers override this to supply their own configuration type for the lazy
		/// default.
		/// </summary>
		protected virtual OzConf_P CreateDefaultConfig()
		{
			return new OzConf_P();
		}
		#endregion

		#region Connect-Disconnect
		/// <summary>
		/// The configuration is the only state of this class marked for serialization; everything
		/// else is rebuilt by InitLoadedOrCreated on load.
		/// </summary>
		[DataMember]
		private OzConf_P _config;

		//ManualResetEvent waitForConnect means waiting for connection. When the connection is established, ManualResetEvent is not blocking, the value changed to true
		//ConnectAndWait method invokes an asynchronous call to connect and this ManualResetEvent waits for execution of the connect is finished.
		ManualResetEvent waitForConnect;

		/// <summary>
		/// Set after a send queued by SendData has run, and by the forced submit and
		/// delivery-failed callbacks.
		/// </summary>
		ManualResetEvent waitForDataSent;

		//waitForDisConnect means waiting for disconnection. When the handler is disconnected, ManualResetEvent is not blocking, the value changed to true
		//Disconnect method invokes an asynchronous call to disconnect and this ManualResetEvent waits for execution of the disconnect is finished.
		ManualResetEvent waitForDisConnect;

		/// <summary>
		/// Becomes true once this layer starts disconnecting or reports Disconnected, and false
		/// again when it next enters Connecting. Neighbouring layers check it before calling
		/// Disconnect on this layer, so a layer that is already tearing down is not re-entered from
		/// above or below.
		/// </summary>
		protected bool _connectionLost_GracefullDisconnect_NotPossible = false;

		/// <summary>
		/// Starts connecting and waits until the connection is set up or the timeout expires.
		/// </summary>
		/// <returns>true = connection established</returns>
		public bool ConnectAndWait()
		{
			// The reset comes before Connect so that a signal left over from an earlier connect or
			// disconnect does not end the wait at once. CallOnConnected and ContinueDisconnect
			// both set this event, so the wait also ends early on failure, which is why
			// IsConnected is checked afterwards.
			waitForConnect.Reset();
			Connect();

			if (waitForConnect.WaitOne(Config.ConnectTimeoutInMilliSeconds))
			{
				if (!IsConnected)
				{
					LastError = "Undefined connection setup error";
				}

				return IsConnected;
			}

			string timeoutReason = "Connection timeout. Could not setup connection.";

			LastError = timeoutReason;
			// A timeout disconnects with the desired state left as Connected, so the connection
			// still counts as wanted.
			Disconnect(timeoutReason, false);

			return false;
		}

		//Connect method invokes an asynchronous call (MyConnect method)
		public void Connect()
		{
			// Connecting is set on the caller's thread, so OnConnecting fires here. The second
			// SetConnectionState(Connecting) in MyConnect then raises no event, because the state
			// has not changed.
			SetConnectionState(OzConnectionState.Connecting);

			if (IsConfigRequiredForConnection() && Config == null)
			{
				string errorMessage = "Cannot setup connection, because this connection is not configured properly.";
				LastError = errorMessage;
				OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);
				Disconnect("Cannot setup connection, because no account is defined.");
			}

			// Layers linked with AddLayerAbove have UseThread turned off, so their MyConnect runs
			// inline on whichever thread calls Connect, usually the lower layer's worker inside
			// CallOnConnected.
			if (UseThread)
			{
				StartThreadIfNotRunning();

				executeOnThread("OzConnHandler/Connect (" + GetType().Name + ", " + ToString() + ")", () => { MyConnect(); });
			}
			else
			{
				MyConnect();
			}
		}

		private void MyConnect()
		{
			// The desired state is recorded before any step that can fail, so a failed attempt
			// still shows the connection as wanted.
			DesiredConnectionState = OzDesiredConnectionState.Connected;

			SetConnectionState(OzConnectionState.Connecting);

			string errorMessage;
			// The layer below must be up first; this blocks in its ConnectAndWait for up to its
			// own timeout. A failure disconnects this layer without changing the desired state.
			if (LayerBelow != null && !tryConnectLayerBelow(out errorMessage))
			{
				Disconnect(errorMessage, false);
				return;
			}

			tryPerformConnect();
		}

		private void tryPerformConnect()
		{
			try
			{
				// The log prefix is computed before PerformConnect so that incoming data during
				// connect already carries the endpoint taken from the connected lower layers.
				setupLogging();

				OzConnectionState state = PerformConnect();
				// A Disconnected result disconnects through the one-argument overload, which also
				// sets the desired state to Disconnected.
				if (state == OzConnectionState.Disconnected)
				{
					string errorMessageDisconnectedState = "PerformConnect returned disconnected state at " + ToString();
					LastError = errorMessageDisconnectedState;
					Disconnect(errorMessageDisconnectedState);
					return;
				}

				// Unknown leaves the state at Connecting, and the subclass must later call
				// SetConnectionState. The base PerformConnect returns Connected, so a pass-through
				// layer fires OnConnected right here.
				if (state != OzConnectionState.Unknown)
				{
					SetConnectionState(state);
				}
				//PerformConnect returns the current state (connecting). When the handler is connected, CallOnConnected is invoked
			}
			catch (Exception error)
			{
				string errorMessage = "Could not create connection for " + Name + ". Error occured during connect call. " + error.Message;
				LastError = errorMessage;
				OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);

				try
				{
					// The parameterless Disconnect also sets the desired state to Disconnected.
					// Errors from the cleanup itself are swallowed so the original error is the
					// one that is logged.
					Disconnect();
				}
				catch
				{
				}
			}
		}

		private bool tryConnectLayerBelow(out string errorMessage)
		{
			errorMessage = null;
			// Only a Disconnected lower layer is connected and waited for. A lower layer that is
			// Connecting or Connected counts as success straight away.
			if (LayerBelow == null)
			{
				return true;
			}

			try
			{
				bool connected = true;
				if (LayerBelow.IsDisconnected)
				{
					connected = LayerBelow.ConnectAndWait();
					if (!connected)
					{
						// LayerBelow is read again after the blocking wait, because the link can
						// be cleared while this thread waits.
						if (LayerBelow != null)
						{
							errorMessage = LayerBelow.GetType().Name + ": protocol layer not connected. " + LayerBelow.Name;
						}
						else
						{
							errorMessage = "The layer below is no longer available.";
						}

						LastError = errorMessage;
					}
				}

				return connected;
			}
			catch
			{
				// An exception gives false with errorMessage still null, so the caller disconnects
				// with a null reason.
				return false;
			}
		}

		private void setupLogging()
		{
			if (Config.IncludeRemoteEndpointInLogEntries)
			{
				// RemoteEndPoint resolves downward to the bottom layer by default. The trailing
				// space separates it from the arrow in the trace entry.
				RemoteEndpointInLogEntries = RemoteEndPoint + " ";
			}
			else
			{
				RemoteEndpointInLogEntries = string.Empty;
			}
		}

		public void Disconnect()
		{
			// Disconnect() and Disconnect(reason) both pass true, so a plain call also records
			// that the connection is no longer wanted.
			Disconnect("");
		}

		public void Disconnect(string reason = "")
		{
			Disconnect(reason, true);
		}

		public void Disconnect(string reason, bool adjustDesiredState)
		{
			// A layer that is already down still releases its layer below, unless that layer is
			// itself mid-teardown. Because of this, a repeated Disconnect on a dead top layer can
			// free the chain beneath it.
			if (IsDisconnected)
			{
				if (LayerBelow != null && !LayerBelow._connectionLost_GracefullDisconnect_NotPossible)
				{
					try
					{
						LayerBelow.Disconnect();
					}
					catch
					{
					}
				}

				// The worker is only asked to stop here. After that, executeOnThread runs actions
				// inline on the caller's thread.
				stopThread();
				return;
			}

			MyDisconnect(reason, adjustDesiredState);
			stopThread();
		}

		public void DisconnectOnThread(string reason, bool adjustDesiredState)
		{
			// The disconnect runs on the worker, or inline when the worker is not running. The
			// caller waits at most 5 × 1000 = 5000 ms and returns silently if that time runs out.
			ManualResetEvent mreDisconnect = new ManualResetEvent(false);
			executeOnThread("OzConnHandler/DisconnectOnThread (" + GetType().Name + ", " + ToString() + ")", () => { Disconnect(reason, adjustDesiredState); mreDisconnect.Set(); });

			//wait for the disconnect on the thread to be completed.
			mreDisconnect.WaitOne(5 * 1000);
		}

		private void MyDisconnect(string reason, bool adjustDesiredState)
		{
			// The reason is recorded first, so LastError shows why the teardown started even if
			// PerformDisconnect later adds its own error.
			LastError = reason;

			if (adjustDesiredState)
			{
				DesiredConnectionState = OzDesiredConnectionState.Disconnected;
			}

			if (ConnectionState != OzConnectionState.Disconnected)
			{
				// Entering Disconnecting raises OnDisconnecting once. A layer that is already
				// Disconnected keeps that state and raises no event.
				SetConnectionState(OzConnectionState.Disconnecting);
			}

			// The flag is set before the upper layers are disconnected, so their
			// ContinueDisconnect does not call Disconnect back into this layer.
			_connectionLost_GracefullDisconnect_NotPossible = true;

			//protocols above will disconnect first
			MyDisconnectLayerAbove(reason, adjustDesiredState);

			// If handlers run during the upper teardown have already left this layer Disconnected,
			// PerformDisconnect and the rest of the teardown are skipped.
			if (ConnectionState == OzConnectionState.Disconnected)
			{
				return;
			}

			MyDisconnectSelf(reason, adjustDesiredState);
		}

		private void MyDisconnectLayerAbove(string reason, bool adjustDesiredState)
		{
			// The layer above is disconnected only while it is live and connected or connecting.
			// Its exceptions are swallowed so they cannot stop this layer's own teardown.
			try
			{
				if (_layerAbove != null && !_layerAbove.IsDisposed && _layerAbove.IsConnectedOrConnecting)
				{
					_layerAbove.Disconnect(reason, adjustDesiredState);
				}
			}
			catch
			{
			}
		}

		private void MyDisconnectSelf(string reason, bool adjustDesiredState)
		{
			try
			{
				// A failing PerformDisconnect is logged, LastError joins the reason and the error,
				// and the teardown still finishes through ContinueDisconnect.
				PerformDisconnect();
			}
			catch (Exception error)
			{
				string errorMessage = "Error occured during Disconnect for " + Name + ". " + error.Message;
				LastError = reason + " " + errorMessage;
				OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);
			}

			ContinueDisconnect(reason);
		}

		/// <summary>
		/// Protected so that a subclass whose disconnect completes later can finish the sequence
		/// itself. It moves to Disconnected, which raises OnDisconnected and drops a
		/// still-connected layer above, then releases the layer below, wakes ConnectAndWait and
		/// unregisters.
		/// </summary>
		protected void ContinueDisconnect(string reason)
		{
			SetConnectionState(OzConnectionState.Disconnected, reason);

			//lower layers will disconnect afterwards
			try
			{
				//Lowering layer disconnects
				if (_layerBelow != null && !_layerBelow.IsDisposed && _layerBelow.IsConnectedOrConnecting && !_layerBelow._connectionLost_GracefullDisconnect_NotPossible)
				{
					// The layer below is asked with true, so its desired state becomes
					// Disconnected even when this layer was disconnected with false.
					_layerBelow.Disconnect(reason, true);
				}
			}
			catch
			{
			}

			if (waitForConnect != null)
			{
				// Waking the waiter here lets ConnectAndWait return false at once on a failed
				// connect instead of waiting for the timeout.
				waitForConnect.Set();
			}

			if (ClientManager != null)
			{
				ClientManager.UnregisterConnection(this);
			}
		}

		/// <summary>
		/// Connection lost
		/// </summary>
		/// <param name="errorMessage"></param>
		public void ConnectionLost(string errorMessage)
		{
			// The desired state is kept as Connected, which separates a lost link from a
			// disconnect that was asked for.
			LastError = errorMessage;
			OzLogger.Log(M.LogSource, LogLevel.Warning, "Connection lost. " + errorMessage);
			Disconnect(errorMessage, false);
		}
		#endregion

		#region dispose
		public event EventHandler OnDisposed;
		#endregion

		#region connection state
		public event EventHandler<OzConnEventArgs> OnConnecting;
		public event EventHandler<OzConnEventArgs> OnConnected;

		public event EventHandler<OzConnEventArgs> OnDisconnecting;
		public event EventHandler<OzConnEventArgs> OnDisconnected;

		public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;

		/// <summary>
		/// Returns without a call when there are no subscribers or the layer is disposed, and logs
		/// the disposed case. Handler exceptions are caught and logged only while
		/// LogConnectionErrors is on, so one faulty subscriber never breaks the state change.
		/// </summary>
		private void CallConnectionEventWithArgs(EventHandler<OzConnEventArgs> ev, OzConnEventArgs args, string eventName = "")
		{
			if (ev == null)
			{
				return;
			}

			if (IsDisposed)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform connection event " + eventName + ". The current thread is disposed for " + _config.Name + ". ");
				return;
			}

			if (!Thread.CurrentThread.IsAlive)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform connection event " + eventName + ". The current thread is not alive for " + _config.Name + ". ");
				return;
			}

			try
			{
				ev(this, args);
			}
			catch (Exception error)
			{
				if (LogConnectionErrors)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform event " + eventName + " for " + _config.Name + ". " + error.Message + ". \r\n" + error.StackTrace.ToString());
				}
			}
		}

		protected virtual void CallOnConnecting()
		{
			CallConnectionEventWithArgs(OnConnecting, new OzConnEventArgs(this), "Connecting");
		}

		protected virtual void CallOnConnected()
		{
			try
			{
				// Waiters are released before handlers run, so ConnectAndWait returns even when a
				// handler blocks or throws.
				waitForConnect.Set();
				CallConnectionEventWithArgs(OnConnected, new OzConnEventArgs(this), "Connected");

				// If layer above is waiting to connect, tell it to try again!
				if (_layerAbove != null && _layerAbove.IsDisconnected && _layerAbove.ConnectionState != OzConnectionState.Connecting)
				{
					_layerAbove.Connect();
				}
			}
			catch (Exception error)
			{
				if (LogConnectionErrors)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not connect layer above for " + _config.Name + ". " + error.Message);
				}

				// Any failure here takes this layer down and sets its desired state to
				// Disconnected.
				Disconnect();
			}
		}

		protected virtual void CallOnDisconnecting()
		{
			CallConnectionEventWithArgs(OnDisconnecting, new OzConnEventArgs(this), "Disconnecting");
		}

		protected void CallOnDisconnected(string errormessage, bool adjustDesiredConnectionState)
		{
			// The subclass hook runs before the layer above is dropped and before subscribers hear
			// of it.
			CallOnDisconnected2();

			try
			{
				_connectionLost_GracefullDisconnect_NotPossible = true;
				// Only a fully Connected layer above is disconnected here. Through
				// SetConnectionState the flag passed is false, so upper layers keep their desired
				// state.
				if (_layerAbove != null && _layerAbove.IsConnected)
				{
					_layerAbove.Disconnect(errormessage, adjustDesiredConnectionState);
				}
			}
			catch
			{
			}

			if (waitForDisConnect != null)
			{
				waitForDisConnect.Set();
			}

			// Subscribers receive the disconnect reason in the event arguments; it can be null or
			// empty.
			CallConnectionEventWithArgs(OnDisconnected, new OzConnEventArgs(this, errormessage), "Disconnected");
		}

		protected virtual void CallOnDisconnected2()
		{
		}

		public virtual OzEnabledType Enabled { get; set; } 

		/// <summary>
		/// The private setter raises PropertyChanged on every assignment, and SetConnectionState
		/// raises it again on real transitions, so observers can get two notifications for one
		/// change.
		/// </summary>
		public OzConnectionState ConnectionState
		{
			get
			{
				return _connectionState;
			}
			private set
			{
				_connectionState = value;
				CallOnPropertyChanged(PropName_ConnectionState);
			}
		}

		public string ConnectionStateInfo { get { return ConnectionState.GetString; } }

		[OzA_NiceTypeName("ConnectionState")]
		const string PropName_ConnectionState = "ConnectionState";

		/// <summary>
		/// Events fire only on entry into a state. For example, Connecting then Connected raises
		/// OnConnected once, while a second Connected raises nothing but the setter's property
		/// notification. The new state equals at most one tested value, so at most one branch runs;
		/// Unknown and other states raise no connection event.
		/// </summary>
		protected void SetConnectionState(OzConnectionState newState, string reason = null)
		{
			OzConnectionState oldState = ConnectionState;
			ConnectionState = newState;

			if (oldState != OzConnectionState.Connecting && ConnectionState == OzConnectionState.Connecting)
			{
				// Each new connect attempt clears the teardown flag, so neighbours may call
				// Disconnect on this layer again.
				_connectionLost_GracefullDisconnect_NotPossible = false;
				CallOnConnecting();
				CallOnPropertyChanged(PropName_ConnectionState);
			}
			else if (oldState != OzConnectionState.Connected && ConnectionState == OzConnectionState.Connected)
			{
				CallOnConnected();
				CallOnPropertyChanged(PropName_ConnectionState);
			}
			else if (oldState != OzConnectionState.Disconnecting && ConnectionState == OzConnectionState.Disconnecting)
			{
				CallOnDisconnecting();
				CallOnPropertyChanged(PropName_ConnectionState);
			}
			else if (oldState != OzConnectionState.Disconnected && ConnectionState == OzConnectionState.Disconnected)
			{
				// Passing false means a disconnect caused by a state change never alters the
				// desired state of the layers above.
				CallOnDisconnected(reason, false);
				CallOnPropertyChanged(PropName_ConnectionState);
			}
		}

		public bool IsConnected
		{
			get { return ConnectionState == OzConnectionState.Connected; }
		}

		public bool IsConnectedOrConnecting
		{
			get
			{
				if (ConnectionState == OzConnectionState.Connected)
				{
					return true;
				}
				else if (ConnectionState == OzConnectionState.Connecting)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsDisconnected
		{
			get { return ConnectionState == OzConnectionState.Disconnected; }
		}

		[OzA_List("Connection state", Order = 100)]
		public OzGPC ConenctionStateLabel
		{
			get
			{
				// A new label object is built on each read.
				return new OzGPC_ConnectionManagementLabel(this);
			}
		}
		#endregion

		#region connection state indicator
		[OzA_List("ConnectionState", Label = "On", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = 20)]
		private OzConnectionState _connectionState;
		#endregion

		#region connection stack
		/// <summary>
		/// Forked layers share the stack of the layer below them and are added to its
		/// TransportLayers. Disposing a layer also disposes its stack unless that stack is already
		/// disposed.
		/// </summary>
		public OzProtocolStack Stack;
		#endregion

		#region performance analyser
		/// <summary>
		/// ReceiveTime and SendTime add up differences of Environment.TickCount, so they count
		/// milliseconds. The counts rise once per processed PDU.
		/// </summary>
		public int ReceiveTime;
		public int ReceiveCount;
		private object _receiveLock;
		public int SendCount;
		public int SendTime;

		/// <summary>
		/// Math.Max(count, 1) guards against dividing by zero. For example, 250 ticks over 4
		/// packets gives 62.5, and 0 packets gives 0 instead of an error; at most four decimals are
		/// printed.
		/// </summary>
		public virtual string GetPerformanceInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Receive: ");
			sb.Append(ReceiveTime);
			sb.Append(" (ticks) / ");
			sb.Append(ReceiveCount);
			sb.Append(" (packets) = ");
			sb.Append(string.Format("{0:0.####}", (double)ReceiveTime / Math.Max(ReceiveCount, 1)));
			sb.AppendLine();
			sb.Append("Send: ");
			sb.Append(SendTime);
			sb.Append(" (ticks) / ");
			sb.Append(SendCount);
			sb.Append(" (packets) =");
			sb.Append(string.Format("{0:0.####}", (double)SendTime / Math.Max(SendCount, 1)));

			return sb.ToString();
		}
		#endregion

		#region data transfer - received
		/// <summary>
		/// Entry point for data coming up from below, called by subclasses and by the layer below.
		/// The lock keeps concurrent callers from interleaving their trace entries and enqueues.
		/// </summary>
		protected void PerformDataReceivedOnThread(object data)
		{
			lock (_receiveLock)
			{
				try
				{
					if (LogFormatter != null && Config.CanLogCommunication)
					{
						OzLogger.Log(M.LogSource, LogLevel.Trace, RemoteEndpointInLogEntries + "-> " + LogFormatter.Format(data));
					}

					var action = createDataReceivedAction(data);

					// With an independent receiver thread, decoding runs apart from the main
					// worker, so slow processing does not hold up sends and events.
					if (Config.IsIndependentReceiverThread)
					{
						executeOnReceiverThread("OzConnHandler/PerformDataReceived", action);
					}
					else
					{
						executeOnThread("OzConnHandler/PerformDataReceived", action);
					}
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not accept received data. " + _config.Name + ". " + GetType().Name + ". " + error.Message + ". " + error.StackTrace.ToString());
					}
				}
			}
		}

		private Action createDataReceivedAction(object data)
		{
			// The data is passed by ref so ProcessDataReceivedFromLayerBelow can swap in a decoded
			// object before it goes up. Results other than SendToLayerAbove and
			// InvalidDataReceived are dropped silently.
			return new Action(() =>
			{
				ReceiveCount++;
				int st = System.Environment.TickCount;

				var result = ProcessDataReceivedFromLayerBelow(ref data);
				if (result == PDUReceivedResultType.SendToLayerAbove)
				{
					CallOnDataReceived(data);
				}
				else if (result == PDUReceivedResultType.InvalidDataReceived)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid data received '" + LogFormatter.Format(data) + "'");
				}

				ReceiveTime += System.Environment.TickCount - st;
			});
		}

		public event EventHandler<OzPDUTransferEventArgs> OnDataReceived;

		public void CallOnDataReceived(object pdu)
		{
			// Public so that a subclass can hand a decoded PDU upward directly; it stamps the
			// activity tick and queues the raise on the worker.
			LastDataSentOrReceivedTick = Environment.TickCount;

			Action action = new Action(() => { OnDataReceivedRaise(pdu); });

			executeOnThread("OzConnHandler/CallOnDataReceived", action);
		}

		/// <summary>
		/// Raises this layer's OnDataReceived first, then passes the PDU up through the upper
		/// layer's PerformDataReceivedOnThread. Since layers above usually run without a thread,
		/// that usually runs inline here.
		/// </summary>
		private void OnDataReceivedRaise(object pdu)
		{
			try
			{
				if (IsDisposed)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnDataReceived. The current thread is disposed for " + _config.Name + ". ");
					return;
				}

				if (!Thread.CurrentThread.IsAlive)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnDataReceived. The current thread is not alive for " + _config.Name + ". ");
					return;
				}

				var args = new OzPDUTransferEventArgs(pdu, this, "", "");

				try
				{
					EventHandler<OzPDUTransferEventArgs> ev = OnDataReceived;
					if (ev != null)
					{
						ev(this, args);
					}
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnDataReceived for " + _config.Name + ". " + error.Message + ". " + error.StackTrace.ToString());
					}
				}

				if (_layerAbove != null)
				{
					try
					{
						// The PDU is dropped with a log entry if the layer above is gone or
						// disposed, or if it has a thread that is no longer alive.
						if (LayerAbove == null || LayerAbove.IsDisposed || LayerAbove.myThread != null && !LayerAbove.myThread.IsAlive())
						{
							OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data. Layer above is disposed. " + _config.Name + ". ");
							return;
						}

						LayerAbove.PerformDataReceivedOnThread(pdu);
					}
					catch (Exception error)
					{
						if (LogDataTransmissionErrors)
						{
							OzLogger.Log(M.LogSource, LogLevel.Error, "E-- ", "Could not pass data to layer above. " + _config.Name + ". " + GetType().Name + ". " + error.Message + "\r\n" + error.StackTrace.ToString(), true, false);
						}
					}
				}
			}
			catch (Exception error)
			{
				if (LogDataTransmissionErrors)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not pass data to layer above this. " + _config.Name + ". " + error.Message + ". " + error.StackTrace.ToString());
				}
			}
		}
		#endregion

		#region data transfer - send
		/// <summary>
		/// Excecute data trasnfer on worker thread
		/// </summary>
		/// <param name="data">data to transfer</param>
		public OzProcResult SendData(object data)
		{
			string unused;
			return SendData(data, out unused);
		}

		/// <summary>
		/// Rejected at once if this layer is not Connected or the data type is not supported. With
		/// a worker the send is queued and Pending comes back with an empty reference; the real
		/// outcome arrives through OnSubmitSuccessful or OnSubmitFailed. As a result, a lower layer
		/// with its own thread always answers Pending to the layer above.
		/// </summary>
		public OzProcResult SendData(object data, out string transferReferenceIDorErrorMessage)
		{
			if (!SendData_VerifyConnectionAndDataType(data, out transferReferenceIDorErrorMessage))
			{
				return OzProcResult.Rejected;
			}

			if (UseThread)
			{
				executeOnThread("OzConnHandler/SendData", () =>
				{
					string unused;
					MySendData(data, out unused);
					waitForDataSent.Set();
				});

				transferReferenceIDorErrorMessage = "";
				return OzProcResult.Pending;
			}

			return MySendData(data, out transferReferenceIDorErrorMessage);
		}

		//transfers data on own thread
		private OzProcResult MySendData(object data, out string transferReferenceIDorErrorMessage)
		{
			// The result starts as Rejected, and SendCount rises before sending, so rejected and
			// failed attempts are counted too.
			OzProcResult result = OzProcResult.Rejected;
			int st = Environment.TickCount;
			SendCount++;

			try
			{
				// Subscribers are told before the data goes out. The notification is queued, so it
				// may run after the send itself.
				CallOnSubmittingData(data);

				// Only a bottom layer writes the outgoing trace here; a layer with a layer below
				// writes it in SendDataToLayerBelow.
				if (LogFormatter != null && Config.CanLogCommunication && LayerBelow == null)
				{
					OzLogger.Log(M.LogSource, LogLevel.Trace, RemoteEndpointInLogEntries + "<- " + LogFormatter.Format(data));
				}

				// if check passed, sends data
				result = PerformSendData(data, out transferReferenceIDorErrorMessage);

				// Pending and other results raise nothing here. The base PerformSendData returns
				// Pending after forwarding, and the final outcome then climbs up from the lower
				// layer's submit events.
				switch (result)
				{
					case OzProcResult.Successful:
						// Data is buffered, user must be alerted
						CallOnSubmitSuccessful(data, transferReferenceIDorErrorMessage);
						break;
					case OzProcResult.Rejected:
						// data was not successfully sent, user must be alerted	
						CallOnSubmitFailed(data, "Could not send data. '" + OzA_NiceTypeName.GetName(GetType()) + "' returned : " + transferReferenceIDorErrorMessage + ". Data: '" + CyneTraStrings.GetFrontWithDots(CyneTraStrings.ToSingleLine(data.ToString()), 200) + "'");
						break;
					default:
						break;
				}
			}
			catch (Exception error)
			{
				// An exception during sending is turned into Rejected plus a SubmitFailed event,
				// so callers of MySendData never see it thrown.
				transferReferenceIDorErrorMessage = "Could not send data. Data: '" + data + "'" + error.Message;
				if (LogDataTransmissionErrors)
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, transferReferenceIDorErrorMessage);
				}

				CallOnSubmitFailed(data, "Could not send data. Data: '" + data + "'" + error.Message);

				result = OzProcResult.Rejected;
			}

			int usedTime = Environment.TickCount - st;
			SendTime += usedTime;

			return result;
		}

		/// <summary>
		/// Called from PerformSendData; it checks the link, writes the outgoing trace, and hands
		/// the data to the lower layer's SendData, which runs its own connection and type checks.
		/// </summary>
		protected OzProcResult SendDataToLayerBelow(object data, out string transferReferenceIDorErrorMessage)
		{
			if (!canLayerBellowSend(out transferReferenceIDorErrorMessage))
			{
				return OzProcResult.Rejected;
			}

			if (LogFormatter != null && Config.CanLogCommunication)
			{
				OzLogger.Log(M.LogSource, LogLevel.Trace, RemoteEndpointInLogEntries + "<- " + LogFormatter.Format(data));
			}

			return LayerBelow.SendData(data, out transferReferenceIDorErrorMessage);
		}

		private bool canLayerBellowSend(out string transferReferenceIDorErrorMessage)
		{
			if (LayerBelow == null)
			{
				transferReferenceIDorErrorMessage = ToString() + ": Could not find a protocol layer below the current one.";
				return false;
			}

			// A layer linked to itself would recurse forever on send, so that link is refused.
			if (LayerBelow == this)
			{
				transferReferenceIDorErrorMessage = ToString() + ": The protocol layer below points back to me.";
				return false;
			}

			// Only Disconnected is refused here; a lower layer that is Connecting or Disconnecting
			// is then refused by its own SendData, which requires Connected.
			if (LayerBelow.ConnectionState == OzConnectionState.Disconnected)
			{
				transferReferenceIDorErrorMessage = ToString() + ": The protocol layer below is not connected.";
				return false;
			}

			transferReferenceIDorErrorMessage = "";
			return true;
		}

		/// <summary>
		/// The connection is checked before the data type, so the message names the first check
		/// that fails.
		/// </summary>
		private bool SendData_VerifyConnectionAndDataType(object data, out string transferReferenceIDorErrorMessage)
		{
			if (!IsConnected)
			{
				string logmessageData = data.ToString();

				if (LogFormatter != null)
				{
					logmessageData = LogFormatter.Format(data);
				}

				transferReferenceIDorErrorMessage = "This connection is not connected.";
				return false;
			}

			if (!IsSupportedDataTypeFromAbove(data))
			{
				string logmessageData = data.ToString();

				if (LogFormatter != null)
				{
					logmessageData = LogFormatter.Format(data);
				}

				transferReferenceIDorErrorMessage = "Data verification failed. This is not a supported data type.";
				return false;
			}

			transferReferenceIDorErrorMessage = "";
			return true;
		}

		/// <summary>
		/// Data is about to leave layer
		/// </summary>
		public event EventHandler<OzPDUTransferEventArgs> OnSubmittingData;

		/// <summary>
		/// Data sent...
		/// </summary>
		public event EventHandler<OzPDUPartialTransferEventArgs> OnSubmitSuccessfulPartially;

		/// <summary>
		/// Data sent...
		/// </summary>
		public event EventHandler<OzPDUTransferEventArgs> OnSubmitSuccessful;

		public event EventHandler<OzPDUTransferEventArgs> OnSubmitFailed;

		/// <summary>
		/// Data sent...
		/// </summary>
		public event EventHandler<OzPDUTransferEventArgs> OnDeliverySuccessful;

		public event EventHandler<OzPDUTransferEventArgs> OnDeliveryFailed;

		/// <summary>
		/// Set to true by initialisation. While false, submit and delivery notifications are
		/// neither raised nor passed upward, except through the Force variants.
		/// </summary>
		protected bool CallSubmitEvents;

		public virtual void CallOnSubmittingData(object pdu)
		{
			if (!CallSubmitEvents)
			{
				return;
			}

			Action action = new Action(() =>
			{
				submittingDataEvent(pdu);
			});

			executeOnThread("OzConnHandler/CallSubmittingData", action);
		}

		/// <summary>
		/// Raises the event on this layer and then repeats it on the layer above with the same PDU,
		/// so every upper layer sees the lower layer's data object rather than its own.
		/// </summary>
		private void submittingDataEvent(object pdu)
		{
			var ev = OnSubmittingData;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUTransferEventArgs(pdu, this, "", "");
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnSubmittingData for " + _config.Name + ". " + error.Message);
					}
				}
			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnSubmittingData(pdu);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call submitting data event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}

		public virtual void CallOnSubmitSuccessfulPartially(object pdu, int progress, string transferMessage, string transferReferneceID = "")
		{
			// The activity tick is updated even while submit events are switched off.
			LastDataSentOrReceivedTick = Environment.TickCount;

			if (!CallSubmitEvents)
			{
				return;
			}

			Action action = new Action(() =>
			{
				submitSuccessfulPartiallyDataEvent(pdu, progress, transferMessage, transferReferneceID);
			});

			executeOnThread("OzConnHandler/CallSubmitSuccessfulPartially", action);
		}

		/// <summary>
		/// Progress is an integer supplied by the caller. Like the other notifications, it is
		/// raised here and then forwarded unchanged to the layer above.
		/// </summary>
		private void submitSuccessfulPartiallyDataEvent(object pdu, int progress, string transferMessage, string transferReferneceID = "")
		{
			EventHandler<OzPDUPartialTransferEventArgs> ev = OnSubmitSuccessfulPartially;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUPartialTransferEventArgs(pdu, this, progress, transferMessage, transferReferneceID);
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnSubmitSuccessfulPartially for " + _config.Name + ". " + error.Message);
					}
				}
			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnSubmitSuccessfulPartially(pdu, progress, transferMessage, transferReferneceID);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call submit successful event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}

		public virtual void CallOnSubmitSuccessful(object pdu, string transferReferenceID)
		{
			// A successful submit counts as activity, even while submit events are switched off.
			LastDataSentOrReceivedTick = Environment.TickCount;

			if (!CallSubmitEvents)
			{
				return;
			}

			CallOnSubmitSuccessfulForce(pdu, transferReferenceID);
		}

		/// <summary>
		/// Protected so a subclass can report success even while CallSubmitEvents is false.
		/// waitForDataSent is set once the notification is queued, not after handlers have run.
		/// </summary>
		protected void CallOnSubmitSuccessfulForce(object pdu, string transferReferenceID)
		{
			Action action = new Action(() =>
			{
				submitSuccessfulEvent(pdu, transferReferenceID);
			});

			executeOnThread("OzConnHandler/CallSubmitSuccessful", action);

			waitForDataSent.Set();
		}

		/// <summary>
		/// Each layer raises its own OnSubmitSuccessful and then calls the public method on the
		/// layer above, which applies that layer's CallSubmitEvents switch again.
		/// </summary>
		private void submitSuccessfulEvent(object pdu, string transferReferenceID)
		{
			var ev = OnSubmitSuccessful;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUTransferEventArgs(pdu, this, "", transferReferenceID);
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnSubmitSuccessful for " + _config.Name + ". " + error.Message);
					}
				}
			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnSubmitSuccessful(pdu, transferReferenceID);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call submit successful data event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}

		/// <summary>
		/// Unlike success, a failure does not update LastDataSentOrReceivedTick.
		/// </summary>
		public virtual void CallOnSubmitFailed(object pdu, string errorMessage)
		{
			if (!CallSubmitEvents)
			{
				return;
			}

			CallOnSubmitFailedForce(pdu, errorMessage);
		}

		/// <summary>
		/// Like the success variant, this bypasses CallSubmitEvents and sets waitForDataSent once
		/// the notification is queued.
		/// </summary>
		protected void CallOnSubmitFailedForce(object pdu, string errorMessage)
		{
			Action action = new Action(() =>
			{
				submitFailedEvent(pdu, errorMessage);
			});

			executeOnThread("OzConnHandler/CallSubmitFailed", action);

			waitForDataSent.Set();
		}

		private void submitFailedEvent(object pdu, string errorMessage)
		{
			EventHandler<OzPDUTransferEventArgs> ev = OnSubmitFailed;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUTransferEventArgs(pdu, this, errorMessage, "");
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnSubmitFailed for " + _config.Name + ". " + error.Message);
					}
				}
			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnSubmitFailed(pdu, errorMessage);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call submit failed event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}

		/// <summary>
		/// Nothing in this class calls this; when it is called, the notification climbs upward the
		/// same way as the submit events.
		/// </summary>
		public virtual void CallOnDeliverySuccessful(object pdu)
		{
			if (!CallSubmitEvents)
			{
				return;
			}

			Action action = new Action(() =>
			{
				deliverySuccessfulEvent(pdu);
			});

			executeOnThread("OzConnHandler/CallDeliverySuccessful", action);
		}

		private void deliverySuccessfulEvent(object pdu)
		{
			EventHandler<OzPDUTransferEventArgs> ev = OnDeliverySuccessful;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUTransferEventArgs(pdu, this);
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnDeliverySuccessful for " + _config.Name + ". " + error.Message);
					}
				}
			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnDeliverySuccessful(pdu);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call delivery successful event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}

		public virtual void CallOnDeliveryFailed(object pdu, string errorMessage)
		{
			// The failure is logged whenever LogDataTransmissionErrors is on, even if
			// CallSubmitEvents suppresses the event and the waitForDataSent signal.
			if (LogDataTransmissionErrors)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not send data. " + errorMessage);
			}

			if (!CallSubmitEvents)
			{
				return;
			}

			Action action = new Action(() =>
			{
				deliveryFailedEvent(pdu, errorMessage);
			});

			executeOnThread("OzConnHandler/CallOnDeliveryFailed", action);

			waitForDataSent.Set();
		}

		private void deliveryFailedEvent(object pdu, string errorMessage)
		{
			EventHandler<OzPDUTransferEventArgs> ev = OnDeliveryFailed;
			if (ev != null)
			{
				try
				{
					var args = new OzPDUTransferEventArgs(pdu, this, errorMessage, "");
					ev(this, args);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform data transfer event OnDeliveryFailed for " + _config.Name + ". " + error.Message);
					}
				}

			}

			if (_layerAbove != null)
			{
				try
				{
					LayerAbove.CallOnDeliveryFailed(pdu, errorMessage);
				}
				catch (Exception error)
				{
					if (LogDataTransmissionErrors)
					{
						OzLogger.Log(M.LogSource, LogLevel.Error, "Could not call delivery failed event on layer above " + _config.Name + ". " + error.Message);
					}
				}
			}
		}
		#endregion

		#region fork - create identical layers
		/// <summary>
		/// Builds a copy of this layer with a forked configuration above layerBelow, then forks the
		/// layers above onto the copy one by one. The topmost copy gets this layer's ClientManager
		/// and is registered there. For a template X under Y, X.Fork(t) makes X' on t and Y' on X',
		/// registers Y', and returns X'; any exception is logged and gives null.
		/// </summary>
		public virtual OzP Fork(OzP layerBelow)
		{
			try
			{
				Type zbType = Type.GetType(GetType().AssemblyQualifiedName);
				OzConf_P cho_config = constructLayerConfig(layerBelow);
				OzP p = constructLayer(zbType, cho_config);

				registerLayerInProtocolStack(p, layerBelow);

				layerBelow.AddLayerAbove(p);

				if (_layerAbove != null)
				{
					_layerAbove.Fork(p);
				}
				else
				{
					p.ClientManager = this.ClientManager;
					ClientManager.RegisterConnection(p);
				}

				return p;
			}
			catch (Exception error)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot fork connection handler. " + error.Message);
				return null;
			}
		}

		private void registerLayerInProtocolStack(OzP p, OzP layerBelow)
		{
			// The fork joins the stack only when the layer below has one, and it then shares that
			// stack.
			if (layerBelow.Stack != null)
			{
				p.Stack = layerBelow.Stack;
				p.Stack.TransportLayers.Add(p);
			}
		}

		private OzConf_P constructLayerConfig(OzP layerBelow)
		{
			// The copy points its ConfigLayerBelow at the new lower layer's configuration, not at
			// the template's.
			OzConf_P cho_config = _config.M.Fork<OzConf_P>();
			cho_config.ConfigLayerBelow = layerBelow.Config;
			return cho_config;
		}

		private OzP constructLayer(Type t, OzConf_P cho_config)
		{
			object o = null;
			// The config constructor is used only when the type has exactly one public
			// single-parameter constructor that accepts the config. In every other case the
			// parameterless one is used, and the copied config is not applied.
			var constructors = t.GetConstructors().Where(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsAssignableFrom(cho_config.GetType())).ToList();
			if (constructors.Count == 1)
			{
				o = Activator.CreateInstance(t, cho_config);
			}

			if (o == null)
			{
				o = Activator.CreateInstance(t);
			}

			// Tags is assigned by reference, so the fork and the template share one dictionary,
			// while the log source, Incoming flag and formatter are copied over.
			OzP p = (OzP)o;
			p.M.LogSource = this.M.LogSource;
			p.Tags = this.Tags;
			p.Incoming = this.Incoming;
			p.LogFormatter = this.LogFormatter;

			return p;
		}
		#endregion

		#region endpoint
		[OzA_List("Local endpoint", Order = 10)]
		public virtual string LocalEndPoint
		{
			// The setter discards values. The getter resolves through GetLocalEP, which descends
			// to the bottom layer.
			get
			{
				return GetLocalEP();
			}
			set
			{
			}
		}

		/// <summary>
		/// Each layer defers to the one below, so only a bottom layer that overrides this returns a
		/// real endpoint; otherwise the result is empty.
		/// </summary>
		protected virtual string GetLocalEP()
		{
			if (LayerBelow != null)
			{
				return LayerBelow.GetLocalEP();
			}

			return string.Empty;
		}

		[OzA_List("Remote endpoint", Order = 11)]
		public virtual string RemoteEndPoint
		{
			get
			{
				return GetRemoteEP();
			}
			set
			{
			}
		}

		/// <summary>
		/// Same downward delegation as GetLocalEP; RemoteEndPoint, ToString and setupLogging all
		/// read from here.
		/// </summary>
		protected virtual string GetRemoteEP()
		{
			if (LayerBelow != null)
			{
				return LayerBelow.GetRemoteEP();
			}

			return string.Empty;
		}

		private string _displayInfo;

		[OzA_List("Details", Order = 12)]
		public string DisplayInfo
		{
			get
			{
				// A single space stands in for null, so list displays never get a null value.
				return _displayInfo ?? " ";
			}
			set
			{
				//strings are reference types for c#
				_displayInfo = value;
				CallOnPropertyChanged("Details");
			}
		}
		#endregion

		#region layering
		private OzP _layerAbove;

		/// <summary>
		/// Follows LayerAbove recursively and returns the topmost layer, or this layer when nothing
		/// is above.
		/// </summary>
		public OzP LayerAboveToTheTop
		{
			get
			{
				if (LayerAbove != null)
				{
					return LayerAbove.LayerAboveToTheTop;
				}

				return this;
			}
		}

		public virtual OzP LayerAbove
		{
			get
			{
				return _layerAbove;
			}
		}

		/// <summary>
		/// Sets only this side of the link; AddLayerAbove and RemoveAboveLayer keep both directions
		/// in step.
		/// </summary>
		internal virtual void SetLayerAbove(OzP layerAbove)
		{
			_layerAbove = layerAbove;
		}

		public virtual bool IsSupportedDataTypeFromAbove(object data)
		{
			return true;
		}

		/// <summary>
		/// Links both directions and points the upper configuration's ConfigLayerBelow at this
		/// layer's configuration. It also turns off the upper layer's own thread, so its work runs
		/// inline on the caller, normally this layer's worker. The upper layer takes this log
		/// source only while it still has the default one, and any previous layer above is
		/// replaced.
		/// </summary>
		public virtual OzP AddLayerAbove(OzP ch)
		{
			ch.Config.ConfigLayerBelow = _config;

			SetLayerAbove(ch);
			LayerAbove.UseThread = false;

			ch.SetLayerBelow(this);

			if (LayerAbove.M.IsDefaultLogsource)
			{
				LayerAbove.M.LogSource = this.M.LogSource;
			}

			return ch;
		}

		public virtual void RemoveAboveLayer()
		{
			// Unlinks both directions and clears the configuration link. The detached layer keeps
			// UseThread turned off.
			OzP topLayer = LayerAbove;
			topLayer.SetLayerBelow(null);
			topLayer.Config.ConfigLayerBelow = null;
			SetLayerAbove(null);
		}

		public virtual bool IsSupportedDataTypeFromBelow(object data)
		{
			return true;
		}
		#endregion

		#region layering - below
		private OzP _layerBelow;

		public virtual OzP LayerBelow
		{
			get { return _layerBelow; }
		}

		/// <summary>
		/// Follows LayerBelow recursively down to the layer that has nothing below, which is where
		/// endpoints are resolved by default.
		/// </summary>
		public OzP LayerBelowToTheBottom
		{
			get
			{
				if (LayerBelow != null)
				{
					return LayerBelow.LayerBelowToTheBottom;
				}
				return this;
			}
		}

		public virtual void SetLayerBelow(OzP layerBelow)
		{
			_layerBelow = layerBelow;
		}

		private void createDefaultLogSource()
		{
			// Without a name no log source is created, and the default one stays in place.
			if (string.IsNullOrEmpty(Name))
			{
				return;
			}

			// A log source the caller has already set is left untouched; only the default is
			// replaced with one named after the connection.
			if (M.IsDefaultLogsource)
			{
				//if user has not provided a logging source, creates an own log source
				M.LogSource = OzLogSource.Create(Name);
			}
		}

		public virtual OzLogSource LogSource
		{
			get
			{
				return M.LogSource;
			}
			set
			{
				M.LogSource = value;
			}
		}
		#endregion

		#region log format
		/// <summary>
		/// Both flags start true and control whether caught handler and transfer exceptions are
		/// logged; the exceptions are caught either way.
		/// </summary>
		public bool LogConnectionErrors;
		public bool LogDataTransmissionErrors;

		/// <summary>
		/// When null, trace logging of incoming and outgoing data is skipped.
		/// </summary>
		public OzLogFormatter LogFormatter;
		#endregion

		#region tag
		public string Tag1;
		public string Tag2;

		private ConcurrentDictionary<string, object> _tags;

		/// <summary>
		/// Created on first read. Forks share this dictionary through the setter, so changes show
		/// up in every connection forked from the same template.
		/// </summary>
		public ConcurrentDictionary<string, object> Tags
		{
			get
			{
				if (_tags == null)
				{
					_tags = new ConcurrentDictionary<string, object>();
				}

				return _tags;
			}

			set
			{
				_tags = value;
			}
		}
		#endregion

		#region thread
		/// <summary>
		/// Name given to both the main worker and the receiver worker.
		/// </summary>
		string _threadName;
		bool _useThread;

		object _threadDisposeLock;
		protected IOzThread myThread;
		protected IOzThread myThreadReceiver;

		/// <summary>
		/// Set to true by initialisation; AddLayerAbove sets it to false for upper layers, which
		/// makes them run everything inline.
		/// </summary>
		public virtual bool UseThread
		{
			get { return _useThread; }
			set { _useThread = value; }
		}
		/// <summary>
		/// Once stopThread clears this, the next start creates and launches a fresh worker object
		/// instead of reusing the stopped one.
		/// </summary>
		bool _isThreadRunning;

		/// <summary>
		/// Called from InitLoadedOrCreated and from each Connect. It does nothing for thread-less
		/// layers or while a worker is marked running.
		/// </summary>
		private void StartThreadIfNotRunning()
		{
			if (!UseThread)
			{
				return;
			}

			if (_isThreadRunning)
			{
				return;
			}

			_isThreadRunning = true;
			myThread = OzThreadFactory.CreateThread(_threadName);
			myThread.Launch();

			if (Config.IsIndependentReceiverThread)
			{
				myThreadReceiver = OzThreadFactory.CreateThread(_threadName);
				myThreadReceiver.Launch();
			}
		}

		protected void executeOnThread(string source, Action action)
		{
			// Any failed condition, whether there is no thread, it is stopped, or it has died,
			// makes the action run synchronously on the caller, so events still fire after a
			// disconnect.
			if (UseThread)
			{
				if (myThread != null)
				{
					if (_isThreadRunning)
					{
						if (myThread.IsAlive())
						{
							//executes in a new thread
							myThread.ExcuteOnThread(source, action);
							return;
						}
					}
				}
			}

			//executes in the same thread
			action();
		}

		protected void executeOnReceiverThread(string source, Action action)
		{
			if (UseThread)
			{
				// Runs only when the main worker is alive. The receiver worker is created on
				// demand, and without an independent receiver the action goes to the main worker.
				if (myThread != null)
				{
					if (_isThreadRunning)
					{
						if (myThread.IsAlive())
						{
							//executes in a new thread
							if (Config.IsIndependentReceiverThread)
							{
								// The threads start when the layer is constructed, before its configuration
								// asks for a receiver thread; that thread is started with the first receive.
								if (myThreadReceiver == null)
								{
									myThreadReceiver = OzThreadFactory.CreateThread(_threadName);
									myThreadReceiver.Launch();
								}
								myThreadReceiver.ExcuteOnThread(source, action);
							}
							else
							{
								myThread.ExcuteOnThread(source, action);
							}
							return;
						}
					}
				}
			}

			//executes in the same thread
			action();
		}

		/// <summary>
		/// Stopping is only requested. The objects stay referenced until dispose kills them.
		/// </summary>
		private void stopThread()
		{
			if (!_isThreadRunning)
			{
				return;
			}

			_isThreadRunning = false;
			if (myThread != null)
			{
				myThread.RequestStop();
			}

			if (Config.IsIndependentReceiverThread)
			{
				if (myThreadReceiver != null)
				{
					myThreadReceiver.RequestStop();
				}
			}
		}

		private void disposeThread()
		{
			if (myThread == null)
			{
				return;
			}

			// Checked again under the lock so that two disposing threads kill the worker only
			// once.
			lock (_threadDisposeLock)
			{
				if (myThread == null)
				{
					return;
				}

				myThread.Kill(500, true);
				myThread = null;
			}
		}

		private void disposeReceiverfThread()
		{
			if (myThreadReceiver == null)
			{
				return;
			}

			// Same double-checked kill as disposeThread, under the same lock, for the receiver
			// worker.
			lock (_threadDisposeLock)
			{
				if (myThreadReceiver == null)
				{
					return;
				}

				myThreadReceiver.Kill(500, true);
				myThreadReceiver = null;
			}
		}

		/// <summary>
		/// Compares the current thread with the worker's OS thread and returns false when there is
		/// no worker.
		/// </summary>
		private bool isCalledFromMyThread()
		{
			if (myThread == null)
			{
				return false;
			}

			return Thread.CurrentThread == myThread.GetOSThread();
		}
		#endregion

		#region creation
		/// <summary>
		/// Chains to the named constructor with an empty thread name.
		/// </summary>
		public OzP()
			: this("")
		{
		}

		/// <summary>
		/// Initialises and then runs the subclass hook with Created, so subclasses set up their own
		/// state after the base fields exist.
		/// </summary>
		public OzP(string name)
		{
			_threadName = name;
			init();

			PerformInitLoadedOrCreated(OzCreateAction.Created);
		}

		public OzP(OzConf_P conf, string name)
		{
			_threadName = name;
			// The config is assigned before init so that createDefaultLogSource can read the
			// configured Name; the log source the base constructor made from the default config's
			// name (a serial port's "/dev/ttyUSB0") is dropped, so init makes it from this one.
			Config = conf;
			M.LogSource = null;
			init();

			PerformInitLoadedOrCreated(OzCreateAction.Created);
		}

		/// <summary>
		/// Sealed, so subclasses hook in through PerformInitLoadedOrCreated. Created and Loaded reset
		/// state, build objects and start the thread (a stored protocol, such as a serial port, is
		/// read without its constructor); other actions only clear the lower-layer link.
		/// </summary>
		protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			// Every create action clears the lower-layer link, because links are not restored from
			// stored data.
			_layerBelow = null;

			//...Created = 0,...
			if (createAction == OzCreateAction.Created || createAction == OzCreateAction.Loaded)
			{
				if (createAction == OzCreateAction.Loaded)
					initVariablesDuringConstruction();
				SetConstructedConnectionState();

				// The subclass hook runs after events and locks exist but before the worker
				// starts, so it can set UseThread or configuration first.
				initObjects();
				PerformInitLoadedOrCreated(createAction);

				StartThreadIfNotRunning();
			}
		}

		protected virtual void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
		}

		protected sealed override void OnDeserialized()
		{
			// Sealed so that subclasses cannot change deserialization; it only forwards to the
			// base.
			base.OnDeserialized();
		} 

		private void init()
		{
			// Flags come first and objects second, so that createDefaultLogSource can read the
			// configured Name, and the ID comes last.
			initVariablesDuringConstruction();
			initObjects();
			CreateNewID();
		}

		private void initVariablesDuringConstruction()
		{
			CallSubmitEvents = true;
			UseThread = true;
			LogConnectionErrors = true;
			LogDataTransmissionErrors = true;

			// Every new or reloaded layer starts Disconnected, with the teardown flag cleared.
			SetConstructedConnectionState();
		}

		private void SetConstructedConnectionState()
		{
			DesiredConnectionState = OzDesiredConnectionState.Disconnected;
			ConnectionState = OzConnectionState.Disconnected;
			_connectionLost_GracefullDisconnect_NotPossible = false;
		}

		/// <summary>
		/// Each call replaces the wait events and locks with new ones, so the events start
		/// unsignalled.
		/// </summary>
		private void initObjects()
		{
			IsDisposed = false;
			_disposeSync = new object();
			Enabled = OzEnabledType.Enabled;

			createDefaultLogSource();

			LastDataSentOrReceivedTick = 0;
			CreateDate = OzDateTime.Now;

			waitForConnect = new ManualResetEvent(false);
			waitForDisConnect = new ManualResetEvent(false);
			waitForDataSent = new ManualResetEvent(false);
			_threadDisposeLock = new object();
			_receiveLock = new object();
		}
		#endregion

		#region disposing
		protected object _disposeSync;
		protected sealed override void SafeDispose()
		{
			// Teardown order: unregister, subclass cleanup, kill both workers, dispose the stack,
			// dispose the neighbours in both directions so the teardown can spread along the
			// chain, and finally release waiters.
			disposeClientManagerLink();

			DisposeWithoutLock();

			disposeThread();
			disposeReceiverfThread();
			disposeStack();
			disposeNeighbours();
			disposeObjects();
		}

		protected virtual void DisposeWithoutLock()
		{
		}

		private void disposeClientManagerLink()
		{
			if (ClientManager == null)
			{
				return;
			}

			// Only a connection marked as registered is unregistered.
			if (!RegisteredInClientManager)
			{
				return;
			}

			ClientManager.UnregisterConnection(this);
		}

		/// <summary>
		/// This command is intended to be used only internally by OZ layering architecture.
		/// </summary>
		private void disposeStack()
		{
			if (Stack == null)
			{
				return;
			}

			// Disposal is skipped when the stack reference is this layer itself or the stack is
			// already disposed.
			if (Stack == this)
			{
				return;
			}

			if (Stack.IsDisposed)
			{
				return;
			}

			Stack.Dispose();
			Stack = null;
		}

		private void disposeNeighbours()
		{
			if (LayerAbove != null && !LayerAbove.IsDisposed)
			{
				LayerAbove.Dispose();
			}
			SetLayerAbove(null);

			if (LayerBelow != null && !LayerBelow.IsDisposed)
			{
				LayerBelow.Dispose();
			}
			SetLayerBelow(null);
		}

		private void disposeObjects()
		{
			// The events are set rather than closed, so a thread still blocked in ConnectAndWait
			// wakes up instead of waiting for its timeout.
			waitForConnect.Set();
			waitForDisConnect.Set();
			waitForDataSent.Set();
		}
		#endregion

		#region overridable methods
		/// <summary>
		/// Checked by the Config setter; overriding it restricts which configuration types this
		/// layer accepts.
		/// </summary>
		public virtual bool IsSupportedConfig(OzConf_P conf)
		{
			return true;
		}

		protected virtual bool IsConfigRequiredForConnection()
		{
			return false;
		}

		/// <summary>
		/// Custom connection setup method
		/// Note, the handler has to set the initial connection status in this method. If the status is "Connecting", the handler will wait for the connection to be established.
		/// </summary>
		protected virtual OzConnectionState PerformConnect()
		{
			// The default reports Connected at once, so a layer without its own transport is up as
			// soon as the layer below is.
			return OzConnectionState.Connected;
		}

		protected virtual void PerformDisconnect()
		{
		}

		protected virtual OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			if (LayerBelow != null)
			{
				// A forward that is accepted yields Pending, because the lower layer reports the
				// final outcome through its submit events, which then climb back up.
				if (SendDataToLayerBelow(data, out transferReferenceIDorErrorMessage) == OzProcResult.Rejected)
				{
					return OzProcResult.Rejected;
				}

				return OzProcResult.Pending;
			}
			else
			{
				transferReferenceIDorErrorMessage = "No layer bellow this one, and performSendData is not defined.";
				return OzProcResult.Rejected;
			}
		}

		protected virtual PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			// By default every PDU goes up unchanged; overrides can replace the ref data or return
			// another result to keep it here.
			return PDUReceivedResultType.SendToLayerAbove;
		}
		#endregion
	}
	#endregion
}
