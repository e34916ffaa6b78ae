using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Http request filter for MJPEG streaming, Singleton pattern
    /// </summary>
    public class OzHttpRequestFilterStatic_MJPEGStream : OzHttpRequestFilter
    {
        /// <summary>
        /// Identifier of this http request filter
        /// </summary>
        public override string Name
        {
            get
            {
                return "MJPEG Stream";
            }
        }

        /// <summary>
        /// The start of the path that this request filter will capture
        /// </summary>
        public const string MjpegStreamPrefix = "/mjpeg/";

        private static readonly object _sync = new object();

        /// <summary>
        /// A list of the connectors used in every connection. It is used in this class for store connector and close it after the connection stopped.
        /// </summary>
        private ConcurrentDictionary<IVideoSender, MediaConnector> _connectors;

        /// <summary>
        /// Dictionary that stores the connections. The key is the identifier of the connection. Stored as ConcurrentDictionary for thread safe access.
        /// </summary>
        private ConcurrentDictionary<string, OzMJPEGStreamConnection> _connections;

        /// <summary>
        /// Initializing the lists used for simultaneous connections.
        /// </summary>
        private OzHttpRequestFilterStatic_MJPEGStream()
        {
            _connections = new ConcurrentDictionary<string, OzMJPEGStreamConnection>();
            _connectors = new ConcurrentDictionary<IVideoSender, MediaConnector>();
        }

        /// <summary>
        /// Process an http request, handles the urls that start with <see cref="MjpegStreamPrefix"/>
        /// </summary>
        /// <param name="context">context of the http request</param>
        /// <returns></returns>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            try
            {
                // RawUrl keeps the query string, so the prefix test and the identifier below both
                // see it unless it is cut off later.
                string identifier = context.Request.RawUrl;
                if (!identifier.StartsWith(MjpegStreamPrefix))
                {
                    return false;
                }
                // Replace removes every occurrence of the prefix, not only the leading one, so
                // "/mjpeg/a/mjpeg/b" becomes "ab".
                identifier = identifier.Replace(MjpegStreamPrefix, string.Empty);
                if (string.IsNullOrEmpty(identifier))
                {
                    return false;
                }
                // Only the part before the first '$' or '?' is used as the key, so "/mjpeg/cam1$x=1"
                // looks up "cam1".
                identifier = identifier.Split(new char[] { '$', '?' })[0]; // cutting off incase the identifier was injected with url request params
                OzMJPEGStreamConnection connection;
                // Returning false lets other filters try the request; an unknown stream id is not
                // answered here.
                if (!_connections.TryGetValue(identifier, out connection))
                {
                    return false;
                }
                connection.VideoReceiver.SendStreamTo(context);
                return true;
            }
            catch (Exception)
            {
                // Any failure while streaming is reported as "not handled" instead of propagating
                // to the web server.
                return false;
            }
        }

        /// <summary>
        /// Register new MJPEG stream
        /// </summary>
        /// <param name="id">MJPEG stream connection identifier</param>
        /// <param name="sender">sender</param>
        public void Register(string id, IVideoSender sender)
        {
            // One lock covers both dictionaries so a connection and its shared connector are added
            // and removed together.
            lock(_sync)
            {
                // A duplicate id is ignored, so the first registration wins and the later sender
                // is not connected.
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
                OzMJPEGVideoReceiver_ForwardToWebpage receiver = factory.CreateVideoReceiver();

                // A null receiver is only logged; the connection is still stored and the connector
                // call below still receives it.
                if (receiver == null)
                {
                    OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Failed to create MJPEG stream connection, video receiver is null.");
                }

                OzMJPEGStreamConnection con = new OzMJPEGStreamConnection(sender, receiver);
                _connections.TryAdd(id, con);
                // A connection without a sender is kept so the URL resolves, but no connector is
                // created for it.
                if (sender == null)
                {
                    return;
                }
                MediaConnector connector;
                // One connector is shared by all streams of the same sender, so a camera feeding
                // several pages is wired once per receiver.
                if (!_connectors.TryGetValue(sender, out connector))
                {
                    connector = new MediaConnector();
                    _connectors.TryAdd(sender, connector);
                }
                connector.Connect(sender, con.VideoReceiver);
            }
        }

        /// <summary>
        /// Unregister existing MJPEG Stream
        /// </summary>
        /// <param name="id">identifier of the connection that need to be unregistered</param>
        public void Unregister(string id, IVideoSender sender)
        {
            lock (_sync)
            {
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }
                OzMJPEGStreamConnection con;
                if (!_connections.TryRemove(id, out con))
                {
                    return;
                }

                // With no sender there is no connector to detach from, so only the receiver is
                // released.
                if (sender == null)
                {
                    con.VideoReceiver.Dispose();
                    return;
                }
                MediaConnector connector;
                // If no connector exists for this sender, the removed connection's receiver is not
                // disposed.
                if (!_connectors.TryGetValue(sender, out connector))
                {
                    return;
                }
                // The receiver is detached before it is disposed so the connector does not push
                // frames into a disposed object.
                connector.Disconnect(sender, con.VideoReceiver);
                con.VideoReceiver.Dispose();

                //Also remove connector if nomore stream uses it
                OzMJPEGStreamConnection other = _connections.Values.FirstOrDefault(x => x.VideoSender == sender);
                if (other != null)
                {
                    return;
                }
                _connectors.TryRemove(sender, out connector);
                connector.Dispose();
                connector = null;
            }
        }

        private static OzHttpRequestFilterStatic_MJPEGStream _instance;

        /// <summary>
        /// Instance property to use OzHttpRequestFilterStatic_MJPEGStream as a Singleton
        /// </summary>
        /// <remarks>
        /// Example: OzHttpRequestFilterStatic_MJPEGStream streamer = OzHttpRequestFilterStatic_MJPEGStream.Instance.
        /// </remarks>
        public static OzHttpRequestFilterStatic_MJPEGStream Instance
        {
            get
            {
                // Double-checked creation under the shared lock so concurrent callers get a single
                // instance.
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
