/*
 * Contract for a peer-to-peer session between stations: callers push OzP2PData through SendData,
 * and submit, progress and delivery reports and incoming data arrive as events.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Abstraction of a P2P chat session.
    /// </summary>
    public interface IOzP2P_S2S
    {
        event EventHandler<OzEventArgs<OzSubmitReport>> OnSubmitReport;
        event EventHandler<OzEventArgs<OzProgressReport>> OnProgressReport;
        event EventHandler<OzEventArgs<OzDeliveryReport>> OnDeliveryReport;
        event EventHandler<OzEventArgs<OzP2PData>> OnDataReceived;

        void SendData(OzP2PData data);
    }
}
