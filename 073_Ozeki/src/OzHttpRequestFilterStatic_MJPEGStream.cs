/*
 * Serves MJPEG streams over HTTP. Each stream is registered under an ID, and a request whose raw
 * URL is /mjpeg/ followed by that ID is handed to the stream's receiver, which writes frames to
 * the response. Register pairs a newly created receiver with a video sender and connects them
 * through one media connector per sender, shared by every ID registered for that sender.
 * Unregister disconnects and disposes the receiver, and disposes the connector once no registered
 * stream uses that sender. One static lock serializes registration changes, while request lookups
 * read the concurrent dictionaries without it.
 */
using Ozeki.Media;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Ozeki
{
    /// <summary>
    /// Pairs the sender a stream reads from with the receiver that forwards its frames to the web
    /// page; the sender may be null.
    /// </summary>
    public class OzMJPEGStreamConnection
    {
        public IVideoSender VideoSender;
        public OzMJPEGVideoReceiver_ForwardToWebpage VideoReceiver;


        public OzMJPEGStreamConnection(IVideoSender sender, OzMJPEGVideoReceiver_ForwardToWebpage receiver)
        {
            VideoSender = sender;
            VideoReceiver = receiver;
        }
    }


    public class OzHttpRequestFilterStatic_MJPEGStream : OzHttpRequestFilter
    {
        private static readonly object _sync = new();

        public const string MjpegStreamPrefix = "/mjpeg/";

        /// <summary>
        /// One connector per sender and one connection per stream ID; several IDs can share a
        /// sender and therefore its connector.
        /// </summary>
        private ConcurrentDictionary<IVideoSender, MediaConnector> _connectors;
        private ConcurrentDictionary<string, OzMJPEGStreamConnection> _connections;

        private static OzHttpRequestFilterStatic_MJPEGStream _instance;


        public override string Name
        {
            get { return "MJPEG Stream"; }
        }


        private OzHttpRequestFilterStatic_MJPEGStream()
        {
            _connections = new ConcurrentDictionary<string, OzMJPEGStreamConnection>();
            _connectors = new ConcurrentDictionary<IVideoSender, MediaConnector>();
        }


        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            // host.domaim.com/mjpeg/asdasdsadasd
            try
            {
                // Returning false lets other filters handle the request; any exception below also
                // ends in false.
                if(!context.Request.RawUrl.StartsWith(MjpegStreamPrefix))
                {
                    return false;
                }


                string name = context.Request.RawUrl.Replace(MjpegStreamPrefix, string.Empty);

                // A bare /mjpeg/ leaves an empty name and is declined.
                if(string.IsNullOrEmpty(name))
                {
                    return false;
                }

                // Everything from the first '$' or '?' on is dropped, so "/mjpeg/cam1$123" looks up
                // "cam1".
                name = name.Split('$', '?')[0];


                OzMJPEGStreamConnection connection;
                if (!_connections.TryGetValue(name, out connection))
                {
                    return false;
                }


                // The receiver stores this context and starts its writer thread if none is
                // running; returning true marks the request as handled.
                connection.VideoReceiver.SendStreamTo(context);

                return true;
            } catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// An empty or already registered ID is ignored, so a second Register for the same ID keeps
        /// the first sender. The connection is stored before the sender check, so a null sender
        /// still yields a stream that can be served but has no frame source.
        /// </summary>
        public void Register(string id, IVideoSender sender)
        {
            lock (_sync)
            {
                // Not yet set or it has been already registered
                if (string.IsNullOrEmpty(id) || _connections.ContainsKey(id))
                {
                    return;
                }

                OzMJPEGVideoReceiverFactory factory = OzMJPEGVideoReceiverFactory.Instance;
                if (factory == null)
                {
                    OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Cannot create MJPEG video receiver, function is not implemented on this platform.");
                    return;
                }

                
                OzMJPEGVideoReceiver_ForwardToWebpage av_receiver = factory.CreateVideoReceiver();
                if (av_receiver == null)
                {
                    OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Failed to create MJPEG stream connection, video receiver is null.");
                    return;
                }

                OzMJPEGStreamConnection connection = new OzMJPEGStreamConnection(sender, av_receiver);


                // Register connection
                // So the streamer could find it
                _connections.TryAdd(id, connection);

                // Not declared sender
                if (sender == null)
                {
                    return;
                }


                // It is the first stream connection
                // It doesn't have a connector of this sender
                MediaConnector connector;
                // The first ID registered for a sender creates its connector; later IDs reuse it,
                // each adding another receiver to the same sender.
                if (!_connectors.TryGetValue(sender, out connector))
                {
                    // Create a connector for the sender
                    connector = new MediaConnector();
                    _connectors.TryAdd(sender, connector);
                }

                // Connect together
                connector.Connect(sender, connection.VideoReceiver);
            }
        }


        /// <summary>
        /// The sender given here picks the connector to disconnect from, so it is expected to match
        /// the one passed to Register for this ID.
        /// </summary>
        public void Unregister(string id, IVideoSender sender)
        {
            lock (_sync)
            {
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }


                // Unregister
                // So the streamer cannot find it
                OzMJPEGStreamConnection connection;
                if (!_connections.TryRemove(id, out connection))
                {
                    return;
                }
                


                if (sender == null)
                {
                    // In case of null sender, disconnect is not neccessary
                    // It cannot be nullsender + connected
                    connection.VideoReceiver.Dispose();
                    return;
                }

                MediaConnector connector;
                if (!_connectors.TryGetValue(sender, out connector))
                {
                    return;
                }

                // Disconnect
                connector.Disconnect(sender, connection.VideoReceiver);

                // Dispose
                connection.VideoReceiver.Dispose();

                // Connector is not needed
                // No connections with given sender
                var current = _connections.Values.FirstOrDefault(x => x.VideoSender == sender);
                // Another registered ID still reads from this sender, so the shared connector
                // stays.
                if (current != null)
                {
                    return;
                }



                // Remove from collection
                _connectors.TryRemove(sender, out connector);
                        
                // Dispose
                connector.Dispose();
                connector = null;
            }
        }


        public static OzHttpRequestFilterStatic_MJPEGStream Instance
        {
            get
            {
                // The same _sync object guards both this creation and all registration changes.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzHttpRequestFilterStatic_MJPEGStream();
                        }
                    }
                }


                return _instance;
            }
        }
    }
}
