/*
 * Keeps one process-wide registry of live connections, shared by every MediaConnector, with one
 * connection handler per audio or video sender. Audio between two ordinary endpoints goes through
 * a per-receiver mixer. The receiver gets one ReceiveAudioMixerConnection, each sender is linked
 * to that mixer, and the mixer is linked to the receiver, all through a MediaConnector that calls
 * back into this container. A handler or mixer is disposed and dropped once its last connection is
 * gone.
 */
using System.Collections.Concurrent;

namespace Ozeki.Media
{
    internal class ConnectionContainer
    {
        private static ConnectionContainer instance = new ConnectionContainer();
        public static ConnectionContainer Instance => instance;

        private ConcurrentDictionary<IAudioSender, AudioConnectionHandler> _audioConnectionHandlers;
        private ConcurrentDictionary<IVideoSender, VideoConnectionHandler> _videoConnectionHandlers;
        private ConcurrentDictionary<IAudioReceiver, ReceiveAudioMixerConnection> _receiveMixers;

        private ConnectionContainer()
        {
            _receiveMixers = new ConcurrentDictionary<IAudioReceiver, ReceiveAudioMixerConnection>();
            _audioConnectionHandlers = new ConcurrentDictionary<IAudioSender, AudioConnectionHandler>();
            _videoConnectionHandlers = new ConcurrentDictionary<IVideoSender, VideoConnectionHandler>();
        }

        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (!_audioConnectionHandlers.ContainsKey(sender))
            {
                // A handler is created for the sender even when the connection below goes through
                // a mixer.
                _audioConnectionHandlers[sender] = new AudioConnectionHandler(sender);
            }

            // Calls with a mixer on either side take the direct path, which ends the re-entry
            // coming from the mixer's own MediaConnector.
            if (!(receiver is AudioMixerMediaHandler || sender is AudioMixerMediaHandler))
            {
                if (!_receiveMixers.TryGetValue(receiver, out ReceiveAudioMixerConnection mixerConnection))
                {
                    // The mixer's wave format comes from the audio format of the first sender
                    // connected to this receiver; later senders reuse the same mixer.
                    var waveFormat = WaveFormatEx.AsWaveFormat(sender.GetAudioFormat());
                    mixerConnection = new ReceiveAudioMixerConnection(receiver, waveFormat);
                    _receiveMixers[receiver] = mixerConnection;
                }

                return mixerConnection.Connect(sender);
            }

            return _audioConnectionHandlers[sender].AddReceiver(receiver);
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (!_audioConnectionHandlers.ContainsKey(sender))
            {
                return false;
            }

            if (_receiveMixers.ContainsKey(receiver))
            {
                var mixerConnection = _receiveMixers[receiver];
                // Disconnect returns how many senders the mixer still has. At zero, the mixer is
                // removed and disposed, which also undoes its link to the receiver.
                if (mixerConnection.Disconnect(sender) == 0)
                {
                    _receiveMixers.TryRemove(receiver, out _);
                    mixerConnection.Dispose();
                }
            }

            // The nested disconnect through the mixer can remove and dispose this sender's handler
            // when the mixer was its last receiver, so the key is checked again.
            if (!_audioConnectionHandlers.ContainsKey(sender))
            {
                return false;
            }

            AudioConnectionHandler audioConnectionHandler = _audioConnectionHandlers[sender];

            bool disconnected = audioConnectionHandler.RemoveReceiver(receiver);
            // Removing the last receiver disposes the handler, which unsubscribes it from the
            // sender.
            if (audioConnectionHandler.ReceiverCount == 0)
            {
                _audioConnectionHandlers.TryRemove(sender, out _);
                audioConnectionHandler.Dispose();
            }
            return disconnected;
        }

        public bool Connect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (!_videoConnectionHandlers.ContainsKey(sender))
            {
                _videoConnectionHandlers[sender] = new VideoConnectionHandler(sender);
            }

            return _videoConnectionHandlers[sender].AddReceiver(receiver);
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (!_videoConnectionHandlers.ContainsKey(sender))
            {
                return false;
            }

            VideoConnectionHandler videoConnectionHandler = _videoConnectionHandlers[sender];

            bool disconnected = videoConnectionHandler.RemoveReceiver(receiver);
            if (videoConnectionHandler.ReceiverCount == 0)
            {
                _videoConnectionHandlers.TryRemove(sender, out _);
                videoConnectionHandler.Dispose();
            }

            return disconnected;
        }

        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver)
        {
            if (!_audioConnectionHandlers.ContainsKey(sender))
            {
                return false;
            }
            // For a receiver that has a mixer, the answer comes from the mixer connection, not
            // from this sender's handler.
            if (_receiveMixers.ContainsKey(receiver))
            {
                return _receiveMixers[receiver].IsConnected(sender);
            }
            return _audioConnectionHandlers[sender].Contains(receiver);
        }

        public bool IsConnected(IVideoSender sender, IVideoReceiver receiver)
        {
            if (!_videoConnectionHandlers.ContainsKey(sender))
            {
                return false;
            }
            return _videoConnectionHandlers[sender].Contains(receiver);
        }
    }
}
