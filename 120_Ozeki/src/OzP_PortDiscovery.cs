/*
 * Identifies the protocol arriving on a connection by offering received data to registered
 * identifiers, then stacks the matching protocol layer above itself and switches to forwarding.
 * Until a match, each received PDU is kept, its text is appended to a buffer, and every identifier
 * is tested against both. On a match the timeout is cancelled and the constructor builds the
 * layer, which is added above, announced through OnProtocolDiscovered and connected. Once that
 * layer connects, all kept PDUs are replayed to it. Without a layer above, connecting arms a
 * ten-second timeout that disconnects if nothing is identified.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Ozeki.Libs.Oml;

namespace Ozeki
{
    /// <summary>
    /// This class can discover different protocols, and create the proper layers to the discovered protocol.
    /// This class needs access to a background thread to perform it's duties.
    /// </summary>
    [DataContract(Name = "OzP_PortDiscovery", Namespace = "Ozeki")]
    public class OzP_PortDiscovery : OzP
    {
        /// <summary>
        /// Raised for each installed protocol layer, with that layer as the argument.
        /// </summary>
        public EventHandler<OzEventArgs<OzP>> OnProtocolDiscovered;

        /// <summary>
        /// Pending timeout entry. Null means none is scheduled, or it was cancelled or has already
        /// fired.
        /// </summary>
        private OzHeartBeatEntry waitForInitialDataTimeout;
        /// <summary>
        /// Joined text of all segments received in discover mode, so identifiers can match patterns
        /// split across chunks.
        /// </summary>
        private StringBuilder input;
        private OperationMode operationMode = OperationMode.Discover;
        /// <summary>
        /// Original received PDUs, kept to replay to the discovered layer after it connects.
        /// </summary>
        private List<object> pduSegments;

        /// <summary>
        /// Shared by all instances and created on first use. The same dictionary is the lock for
        /// registration and for data processing.
        /// </summary>
        private static Dictionary<PortProtocolIdentifier, ProtocolConstructor> knownProtocols;

        public OzP_PortDiscovery()
            : base("P:PortDiscovery")
        {
            if (knownProtocols == null)
            {
                knownProtocols = new Dictionary<PortProtocolIdentifier, ProtocolConstructor>();
            }
            pduSegments = new List<object>();
            input = new StringBuilder();
        }

        /// <summary>
        /// Adds an identifier and the constructor for its layer. If the identifier is already
        /// registered, the call is ignored and the first constructor stays.
        /// </summary>
        public static void RegisterProtocols(PortProtocolIdentifier pattern, ProtocolConstructor constructor)
        {
            if (knownProtocols == null)
            {
                knownProtocols = new Dictionary<PortProtocolIdentifier, ProtocolConstructor>();
            }
            lock (knownProtocols)
            {
                if (knownProtocols.ContainsKey(pattern))
                {
                    return;
                }

                knownProtocols.Add(pattern, constructor);
            }
        }

        /// <summary>
        /// Lets this layer connect without a config object.
        /// </summary>
        protected override bool IsConfigRequiredForConnection()
        {
            return false;
        }

        /// <summary>
        /// Reports Connecting. The ten-second timeout is armed only when no layer sits above yet.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            input = new StringBuilder();
            if (LayerAbove != null) // Disable timeout
            {
                waitForInitialDataTimeout = null;
            }
            else
            {
                waitForInitialDataTimeout = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.
                    Schedule("OzP_PortDiscovery/PerformConnect", WaitingForDataTimeout, DateTime.Now.AddSeconds(10));
            }
            return OzConnectionState.Connecting;
        }

        protected override void PerformDisconnect()
        {
        }

        /// <summary>
        /// Runs on the background thread. A null entry means the timeout was cancelled first, so it
        /// does nothing.
        /// </summary>
        private void WaitingForDataTimeout()
        {
            if (waitForInitialDataTimeout == null)
            {
                return;
            }
            waitForInitialDataTimeout = null;
            Disconnect();
        }

        /// <summary>
        /// Unschedules and clears the entry, so a callback that still runs returns early.
        /// </summary>
        private void cancelTimeout()
        {
            if (waitForInitialDataTimeout != null)
            {
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(waitForInitialDataTimeout);
            }
            waitForInitialDataTimeout = null;
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            return SendDataToLayerBelow(data, out transferReferenceIDorErrorMessage);
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // The whole decision runs under the registry lock, so registration and identification
            // never interleave.
            lock (knownProtocols)
            {
                // After a match, or once any layer has been added above, data goes straight up.
                if (operationMode == OperationMode.Forward)
                {
                    return PDUReceivedResultType.SendToLayerAbove;
                }
                if (LayerAbove != null)
                {
                    return PDUReceivedResultType.SendToLayerAbove;
                }
                pduSegments.Add(data);
                string segment = data.ToString();
                if (input == null)
                {
                    input = new StringBuilder();
                }
                input.Append(segment);
                string incommingData = input.ToString();
                // Each identifier receives the list of PDUs and the joined text. Every identifier
                // that matches triggers an installation.
                foreach (KeyValuePair<PortProtocolIdentifier, ProtocolConstructor> knownProtocol in knownProtocols)
                {
                    if (knownProtocol.Key(pduSegments, incommingData))
                    {
                        cancelTimeout();
                        operationMode = OperationMode.Forward;
                        OzP protocol = knownProtocol.Value();
                        installProtocolStack(protocol);
                    }
                }
            }
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Handlers are attached before Connect, so a connection completed during Connect still
        /// triggers the replay.
        /// </summary>
        private void installProtocolStack(OzP protocol)
        {
            OzLogger.Log(M.LogSource, LogLevel.Success, "Identified protocol: " + protocol.ToString());
            protocol.M.LogSource = M.LogSource;
            base.AddLayerAbove(protocol);
            CallOnProtocolDiscovered(protocol);
            protocol.OnConnected += ProtocolStack_OnConnected;
            protocol.OnDisconnected += ProtocolStack_OnDisconnected;
            protocol.Connect();
        }

        /// <summary>
        /// Removes the replay handler if the layer disconnects before it connects.
        /// </summary>
        private void ProtocolStack_OnDisconnected(object sender, OzConnEventArgs e)
        {
            LayerAbove.OnConnected -= ProtocolStack_OnConnected;
        }

        /// <summary>
        /// Detaches itself so the replay happens only once, then delivers every kept PDU to the new
        /// layer in arrival order.
        /// </summary>
        private void ProtocolStack_OnConnected(object sender, OzConnEventArgs e)
        {
            LayerAbove.OnConnected -= ProtocolStack_OnConnected;
            foreach (var pdu in pduSegments)
            {
                CallOnDataReceived(pdu);
            }
        }

        public override string ToString()
        {
            return "Protocol discovery layer";
        }

        private void CallOnProtocolDiscovered(OzP protocol)
        {
            // An exception reported to the callback is logged as an error with its message.
            OnProtocolDiscovered.Raise(this, new OzEventArgs<OzP>(protocol), (exception) =>
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Could not perform OnProtocolDiscovered even. " + exception.Message);
            });
        }

        /// <summary>
        /// In this class the mode only ever moves from Discover to Forward.
        /// </summary>
        private enum OperationMode : byte
        { //Only discover protocols, no forwarding
            Discover = 0,
            Forward = 1
        }
    }
}
