/*
 * Public entry point for linking audio and video senders to receivers. Each instance records the
 * pairs it has connected, while the links themselves live in the shared ConnectionContainer. That
 * record lets Dispose undo exactly this instance's connections and no others. Every call is
 * serialized by a per-instance lock and then delegated to the container.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Ozeki.Media
{
    public class MediaConnector : IMediaConnector, IDisposable
    {
        private ConnectionContainer _connectionContainer;
        /// <summary>
        /// Maps each sender to the receivers connected through this instance. Dispose sets it to
        /// null, after which Connect and Disconnect return false.
        /// </summary>
        private ConcurrentDictionary<IAudioSender, HashSet<IAudioReceiver>> _audioConnections;
        private ConcurrentDictionary<IVideoSender, HashSet<IVideoReceiver>> _videoConnections;
        /// <summary>
        /// Guards this instance's maps and its calls into the container; other MediaConnector
        /// instances use their own locks.
        /// </summary>
        private object _syncObj;

        public MediaConnector()
        {
            _connectionContainer = ConnectionContainer.Instance;
            _audioConnections = new ConcurrentDictionary<IAudioSender, HashSet<IAudioReceiver>>();
            _videoConnections = new ConcurrentDictionary<IVideoSender, HashSet<IVideoReceiver>>();
            _syncObj = new object();
        }

        /// <summary>
        /// Null arguments give false. Otherwise the container is asked directly, so a pair
        /// connected through any connector instance counts, not only this one.
        /// </summary>
        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }
            if (receiver == null)
            {
                return false;
            }
            
            lock (_syncObj)
            {
                return _connectionContainer.IsConnected(sender, receiver);
            }
        }

        public bool IsConnected(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }

            if (receiver == null)
            {
                return false;
            }

            lock (_syncObj)
            {
                return _connectionContainer.IsConnected(sender, receiver);
            }
        }

        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }
            if (receiver == null)
            {
                return false;
            }

            if (_audioConnections == null)
            {
                return false;
            }

            lock (_syncObj)
            {
                // The pair is recorded before the container call and stays recorded even when the
                // container reports failure, so Dispose will still try to disconnect it.
                if (!_audioConnections.ContainsKey(sender))
                {
                    _audioConnections[sender] = new HashSet<IAudioReceiver>();
                }

                _audioConnections[sender].Add(receiver);

                // Returns the container's result; for audio between two ordinary endpoints, this
                // says whether the sender joined the receiver's mixer.
                return _connectionContainer.Connect(sender, receiver);
            }
        }

        public bool Connect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }

            if (receiver == null)
            {
                return false;
            }

            if (_videoConnections == null)
            {
                return false;
            }

            lock (_syncObj)
            {
                if (!_videoConnections.ContainsKey(sender))
                {
                    _videoConnections[sender] = new HashSet<IVideoReceiver>();
                }

                _videoConnections[sender].Add(receiver);

                return _connectionContainer.Connect(sender, receiver);
            }
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }
            if (receiver == null)
            {
                return false;
            }

            if (_audioConnections == null)
            {
                return false;
            }

            lock (_syncObj)
            {
                // A sender this instance never connected gives false without touching the
                // container.
                if (!_audioConnections.ContainsKey(sender))
                {
                    return false;
                }

                HashSet<IAudioReceiver> audioConnectionSenders = _audioConnections[sender];

                // The receiver is dropped from the record, and an emptied set removes the sender
                // entry, so the map holds only senders with recorded pairs.
                audioConnectionSenders.Remove(receiver);
                if (audioConnectionSenders.Count == 0)
                {
                    _audioConnections.TryRemove(sender, out _);
                }

                return _connectionContainer.Disconnect(sender, receiver);
            }
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null)
            {
                return false;
            }

            if (receiver == null)
            {
                return false;
            }

            if (_videoConnections == null)
            {
                return false;
            }

            lock (_syncObj)
            {
                if (!_videoConnections.ContainsKey(sender))
                {
                    return false;
                }

                HashSet<IVideoReceiver> videoConnectionSenders = _videoConnections[sender];

                videoConnectionSenders.Remove(receiver);
                if (videoConnectionSenders.Count == 0)
                {
                    _videoConnections.TryRemove(sender, out _);
                }

                return _connectionContainer.Disconnect(sender, receiver);
            }
        }

        ~MediaConnector()
        {
            Dispose(false);
        }

        private int disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange lets the first call through; the cleanup below runs the same way from the
            // finalizer as from an explicit Dispose.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            lock (_syncObj)
            {
                if (_audioConnections != null)
                {
                    // Every recorded pair is disconnected in the container, which disposes
                    // handlers and mixers left with no connections. The map is then cleared and
                    // nulled so later calls return false.
                    foreach (KeyValuePair<IAudioSender, HashSet<IAudioReceiver>> connection in _audioConnections)
                    {
                        IAudioSender audioSender = connection.Key;
                        foreach (IAudioReceiver audioReceiver in connection.Value)
                        {
                            _connectionContainer.Disconnect(audioSender, audioReceiver);
                        }
                    }
                    _audioConnections.Clear();
                    _audioConnections = null;
                }
            }

            // Video pairs are undone the same way under a second lock.
            lock (_syncObj)
            {
                if (_videoConnections != null)
                {
                    foreach (KeyValuePair<IVideoSender, HashSet<IVideoReceiver>> connection in _videoConnections)
                    {
                        IVideoSender videoSender = connection.Key;
                        foreach (IVideoReceiver videoReceiver in connection.Value)
                        {
                            _connectionContainer.Disconnect(videoSender, videoReceiver);
                        }
                    }
                    _videoConnections.Clear();
                    _videoConnections = null;
                }
            }
        }
    }
}
