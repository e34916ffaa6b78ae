/*
 * Describes a connection that callers connect and disconnect. It exposes the enabled setting, the
 * mode, the desired and actual state, and a status text. It raises connecting, connected,
 * disconnecting, disconnected, status-text and disposed events, and it also serves as a log
 * source.
 */
using System;

namespace Ozeki
{
    public interface IOzConnectionManagement : IOzLogSource
    {
        string ID { get; }

        string Name { get; }

        OzEnabledType Enabled { get; set; }

        OzConnectionMode ConnectionMode { get; }

        OzDesiredConnectionState DesiredConnectionState { get; }

        OzConnectionState ConnectionState { get; }

        string ConnectionStateInfo { get; }

        void Connect();

        /// <summary>
        /// The reason is optional and defaults to an empty string; the same holds for
        /// ConnectionLost.
        /// </summary>
        void Disconnect(string reason = "");

        void ConnectionLost(string reason = "");

        event EventHandler<OzConnEventArgs> OnConnecting;

        event EventHandler<OzConnEventArgs> OnConnected;

        event EventHandler<OzConnEventArgs> OnDisconnecting;

        event EventHandler<OzConnEventArgs> OnDisconnected;

        event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;

        event EventHandler OnDisposed;

        string ToString();
    }
}
