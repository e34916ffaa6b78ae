/*
 * Reads a Motion JPEG stream from a camera URL over HTTP or HTTPS and turns each multipart JPEG
 * part into raw 24-bit pixel frames for an MJPEGReceiver. Construction parses the configured URL
 * and pushes a TCP client onto the protocol stack, with a TLS layer on top for https. Connect
 * subscribes the event handlers, and once connected a GET request is sent. Every received chunk
 * passes through StreamConnect, which prepends the bytes left over from the previous chunk. Those
 * bytes are parsed first as HTTP headers and the multipart boundary, then split on that boundary
 * into images. An HTML reply holding an img src makes the connection rebuild itself toward that
 * URL.
 */
using Ozeki;
using Ozeki.Camera;
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki.Media
{
    public class MJPEGConnection : OzProtocolStack, ICamera
    {
        /// <summary>
        /// Blank line that ends an HTTP header block; the parsers fall back to "\n\n" when this is
        /// not found.
        /// </summary>
        private const string HEADER_END = "\r\n\r\n";
        /// <summary>
        /// Collects header text across chunks until HEADER_END arrives; cleared on Connect and
        /// before following an img src.
        /// </summary>
        private StringBuilder _headerBuffer;
        private string _host;
        private int _port;
        private string _resource;
        private bool _gotHttpHeaders;
        private string _boundary;
        private string _absolutePath;
        /// <summary>
        /// Bytes not yet consumed: the body after the header block, or the piece after the last
        /// boundary. StreamConnect puts them in front of the next chunk.
        /// </summary>
        private byte[] _remaining;
        private string _user;
        private string _password;
        private MJPEGReceiver _jpegReceiver;
        /// <summary>
        /// Last decoded frame, returned when a later decode fails and disposed when a new frame
        /// replaces it.
        /// </summary>
        private Image _previous;
        /// <summary>
        /// ISO-8859-1 maps each byte 0–255 to exactly one char and back, so binary JPEG data
        /// survives being split as a string.
        /// </summary>
        private static readonly Encoding _binaryEncoding = Encoding.GetEncoding("iso-8859-1");


        /// <summary>
        /// Becomes true once a boundary is found in the response headers; it decides whether the
        /// initial handler switches to the JPEG handler.
        /// </summary>
        public bool ReceivingVideo { get; private set; }
        /// <summary>
        /// Case-insensitive, so the "Content-Type" lookup in GetBoundary matches any header casing.
        /// </summary>
        public Dictionary<string, string> HTTPHeaders { get; private set; }
        public bool IsRunning 
        {
            get 
            {
                // No receiver means nothing can be running.
                if (_jpegReceiver == null)
                {
                    return false;
                }
                else
                {
                    return _jpegReceiver.IsRunning;
                }
            }
        }
        /// <summary>
        /// Typed view of the base Config passed in by either constructor.
        /// </summary>
        public OzConf_P_MJPEGClient Conf { get { return (OzConf_P_MJPEGClient)Config; } }
        public OzP TCPClient { get; private set; }

        private string partialBody = string.Empty;

        public MJPEGConnection()
            :base(new OzConf_P_MJPEGClient())
        {
            InitMJPEGConnection();
        }

        public MJPEGConnection(OzConf_P_MJPEGClient conf) : base(conf)
        {
            InitMJPEGConnection();
        }
        
        /// <summary>
        /// Resets the parse state and reads host, port, path and query from Conf.URL, then builds
        /// the transport. Any exception is swallowed, so an unparsable URL leaves TCPClient unset.
        /// </summary>
        private void InitMJPEGConnection()
        {
            try
            {
                _headerBuffer = new StringBuilder();
                HTTPHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _jpegReceiver = new MJPEGReceiver();

                _remaining = new byte[] { };
                _boundary = string.Empty;
                _absolutePath = string.Empty;
                _resource = string.Empty;
                // Credentials are copied once here; GetHTTPRequest uses these copies.
                _user = Conf.Username;
                _password = Conf.Password;

                _gotHttpHeaders = false;
                Uri url = new Uri(Conf.URL);
                _host = url.Host;
                _port = url.Port;
                _resource=url.Query;
                _absolutePath=url.AbsolutePath;
                
                ReceivingVideo = false;

                string protocol = "http";
                // The scheme decides whether createProtocolStack adds a TLS layer.
                if (Conf.URL.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    protocol = "https";
                }

                TCPClient= createProtocolStack(protocol, _host, _port);

            }
            catch { }
        }

        /// <summary>
        /// Pushes a TCP client onto this stack. For https it also pushes an SSL client layer and
        /// returns that top layer, so TCPClient sends and receives through TLS.
        /// </summary>
        protected virtual OzP createProtocolStack(string protocol, string host, int port)
        {
            OzP_TCPClient tp = (OzP_TCPClient)Push(typeof(OzP_TCPClient), OzP_TCPClient.CreateConfig("MJpeg stream client", _host, _port, false));
            tp.UseThread = false;
            // An https camera is reached through a TLS layer over the TCP client.
            if (protocol == "https")
            {
                return Push(typeof(OzP_SSL), OzP_SSL.CreateClientConfig(null, host));
            }
            return tp;
        }

        #region Camera Events
        /// <summary>
        /// Static, so one lock is shared by all instances; it guards only the write of _state.
        /// </summary>
        static readonly object _sync = new object();
        private CameraState _state = CameraState.Disconnected;

        public event EventHandler<CameraStateEventArgs> CameraStateChanged;
        public event EventHandler<EventArgs> Disposed;
        public event EventHandler StateChanged;

        /// <summary>
        /// Stores the new state, then raises CameraStateChanged and StateChanged in that order on
        /// the calling thread. Each delegate is copied to a local first so that a concurrent
        /// unsubscribe cannot null it between the check and the call.
        /// </summary>
        private void CallCameraStateChanged(CameraState state)
        {
            lock (_sync)
            {
                _state = state;
            }

            var cameraStateChanged = CameraStateChanged;
            if (cameraStateChanged != null)
            {
                cameraStateChanged(this, new CameraStateEventArgs(state));
            }

            EventHandler eventHandler = StateChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Returns a fresh copy of data by writing it through a MemoryStream.
        /// </summary>
        private byte[] ReadBytes(byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            return stream.ToArray();
        }

        /// <summary>
        /// Splits the decoded buffer on the boundary. The piece after the last boundary may be an
        /// incomplete part, so it is kept in _remaining for the next chunk. For example,
        /// "A--bB--bC" with boundary "--b" yields A and B as candidates and saves C.
        /// </summary>
        private List<string> GetJpegTokens(byte[] data)
        {

            string[] tokens = _binaryEncoding.GetString(data).Split(new string[] { _boundary }, StringSplitOptions.None);
            _remaining = _binaryEncoding.GetBytes(tokens[tokens.Length - 1]);

            string[] jpegImage = new string[tokens.Length - 1];
            if (jpegImage.Length == 0 && jpegImage.Length == 1)
            {
                return new List<string>();
            }

            for (int i = 0; i < jpegImage.Length; i++)
            {
                // Pieces lacking "image" (e.g. the preamble before the first boundary) stay null;
                // ProcessJpegs stops at the first null entry.
                if (tokens[i].Contains("image"))
                {
                    jpegImage[i] = tokens[i];
                }
            }
            return new List<string>(jpegImage);
        }

        /// <summary>
        /// Unsubscribes the data handlers, then disconnects, which reports Disconnected. It then
        /// disposes the receiver, clears the headers and raises Disposed before the base cleanup.
        /// </summary>
        protected override void DisposeWithoutLock()
        {
            if (TCPClient != null)
            {
                TCPClient.OnDataReceived -= TCPClient_InitialResponseReceived;
                TCPClient.OnDataReceived -= TCPClient_OnJPEGData;
            }
            Disconnect();

            if (_jpegReceiver != null)
            {
                _jpegReceiver.Dispose();
            }

            if (HTTPHeaders != null)
            {
                HTTPHeaders.Clear();
            }
            CallDisposed();
            base.DisposeWithoutLock();            
        }


        private void CallDisposed()
        {
            var disposed = Disposed;
            if (disposed != null)
            {
                disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets header parsing so each connection starts from the HTTP response. True means only
        /// that no exception was thrown; the request itself is sent from TCPClient_OnConnected.
        /// </summary>
        public bool Connect()
        {

            
            _remaining = new byte[] { };
            _gotHttpHeaders = false;
            _headerBuffer.Clear();
            try
            {
                CallCameraStateChanged(CameraState.Connecting);
                // These subscriptions are added on every call; Disconnect removes them again.
                TCPClient.OnDataReceived += TCPClient_InitialResponseReceived;
                TCPClient.OnConnected += TCPClient_OnConnected;              
                base.Connect();               
                // Starts the frame receiver right away; frames arrive only after headers and the
                // boundary are parsed.
                Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports Connected and sends the GET request, with Basic auth when both credentials are
        /// set.
        /// </summary>
        void TCPClient_OnConnected(object sender, OzConnEventArgs e)
        {
            CallCameraStateChanged(CameraState.Connected);
            string httpRequest = GetHTTPRequest(_user, _password);
            TCPClient.SendData(new OzPDUString(httpRequest));
        }

        /// <summary>
        /// Subscribed only when following an img src. It removes and disposes the old TCP layer,
        /// then pushes a plain TCP client (no TLS layer) to the updated _host/_port and calls
        /// Connect again.
        /// </summary>
        void TCPClient_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzP_TCPClient tp = sender as OzP_TCPClient;
            base.Remove(tp);

            tp.OnDisconnected -= TCPClient_OnDisconnected;
            tp.OnConnected -= TCPClient_OnConnected;
            tp.OnDataReceived -= this.TCPClient_InitialResponseReceived;
            tp.Dispose();            

            TCPClient = (OzP_TCPClient)Push(typeof(OzP_TCPClient), OzP_TCPClient.CreateConfig("MJpeg stream client", _host, _port, false));
            TCPClient.UseThread = false;
           
            Connect();
        }

        public void Disconnect()
        {
            Disconnect(true);
        }

        /// <summary>
        /// throwEvent is false when following an img src, so observers don't see a Disconnected
        /// state during the reconnect.
        /// </summary>
        private void Disconnect(bool throwEvent=true)
        {
            if (TCPClient != null)
            {
                TCPClient.OnConnected -= TCPClient_OnConnected;
                TCPClient.OnDataReceived -= TCPClient_InitialResponseReceived;
                TCPClient.OnDataReceived -= TCPClient_OnJPEGData;
            }
            
            Stop();
            PerformDisconnect();

            if (throwEvent)
            {
                CallCameraStateChanged(CameraState.Disconnected);
            }

        }

        /// <summary>
        /// For each part: split off the header, read Content-Length, decode the JPEG, take the BMP
        /// pixel rows and reverse their order, then hand the frame to the receiver. The loop stops
        /// at the first null token, empty content or null image. An exception in one part is
        /// swallowed and the next part is tried.
        /// </summary>
        private void ProcessJpegs(string[] tokens)
        {

            for (int i = 0; i < tokens.Length; i++)
            {
                try
                {
                    if (tokens[i] == null)
                    {
                        break;
                    }
                    JPEGToken jpegToken = GetJpegData(tokens[i]);

                    if (jpegToken.Content == string.Empty)
                    {
                        break;                        
                    }

                    int length = GetJpegLength(jpegToken.Header);

                    Image image = GetImage(jpegToken.Content, length);

                    if (image == null)
                    {
                        break;
                    }

                    VideoFormat str = GetImageFormat(image);   
                         
                    // Resolution follows the size of the most recent frame.
                    Resolution = str.Resolution;
                    byte[] data = FlipData(GetBmpBytes(image), image.Width, image.Height);
                    JPEGData result = new JPEGData(str, data, 0);
                    _jpegReceiver.OnJPEGReceived(result);             
                }
                catch (Exception)
                {
                }

            }

        }
        
        /// <summary>
        /// Splits a part at the first blank line into header and content, trying CRLF CRLF first,
        /// then "\n\n". Binary content can contain the separator itself, so all pieces after the
        /// first are joined back with it. For example, "H\r\n\r\nDATA\r\n\r\n" gives
        /// ["H","DATA",""], and the trailing empty piece makes the content just "DATA".
        /// </summary>
        private JPEGToken GetJpegData(string token)
        {
            var headerEnd = HEADER_END;
            var tokens = token.Split(new string[] { HEADER_END }, StringSplitOptions.None);
            if (tokens.Length <= 1)
            {
                headerEnd = "\n\n";
                tokens = token.Split(new string[] { "\n\n" }, StringSplitOptions.None);
            }

            string content;
            if (tokens.Length == 3 && tokens[2].Length == 0)
            {
                content = tokens[1];
            }
            else if(tokens.Length > 2)
            {
                var contentBuilder = new StringBuilder();
                for (int i = 1; i < tokens.Length; i++)
                {
                    contentBuilder.Append(tokens[i]);
                    if (i < tokens.Length - 1)
                        contentBuilder.Append(headerEnd);
                }
                content = contentBuilder.ToString();
            }
            else
            {
                // With no separator at all, tokens[1] throws; ProcessJpegs catches it and moves
                // on.
                content = tokens[1];
            }

            var jpegToken = new JPEGToken(tokens[0], content);
            return jpegToken;
        }

        /// <summary>
        /// Finds the Content-Length line case-insensitively and takes its last piece after
        /// splitting on ':' and ' '. "Content-Length: 12345" splits to
        /// ["Content-Length","","12345"], giving 12345. Returns 0 when absent, which makes GetImage
        /// use the whole content.
        /// </summary>
        private int GetJpegLength(string data)
        {      
            string[] tokens = data.Split(new string[] { "\r\n"}, StringSplitOptions.None);
            foreach (string token in tokens)
            {
                if (token.ToLower().StartsWith("content-length"))
                {
                    string[] t = token.Split(new char[] { ':',' '});
                    return int.Parse(t[t.Length - 1]);
                }
            }
            return 0;
        }

        /// <summary>
        /// With a positive length no larger than the content, exactly length bytes are copied;
        /// otherwise the whole content is decoded. Any failure yields the previous frame.
        /// </summary>
        private Image GetImage(string data, int length)
        {
            try
            {
                byte[] imageBytes;

                if ((length <= _binaryEncoding.GetByteCount(data) && length > 0))
                {
                    imageBytes = new byte[length];
                    byte[] tempbytes = _binaryEncoding.GetBytes(data);
                    int start = 0;

                    //Check for image start
                    if (tempbytes.Length > 6)
                    {
                        // If bytes 4 and 5 are CR LF and at least length bytes remain after them,
                        // the image is taken from offset 6. For example, 1006 bytes with length
                        // 1000 qualify, since 1006 − 6 ≥ 1000.
                        if (tempbytes[4] == (byte)'\r' && tempbytes[5] == (byte)'\n' && tempbytes.Length - 6 >= length)
                        {
                           start = 6;
                        }
                    }

                    Array.Copy(tempbytes, start, imageBytes, 0, length);
                }
                else
                {
                    imageBytes = new byte[_binaryEncoding.GetByteCount(data)];
                    byte[] tempbytes = _binaryEncoding.GetBytes(data);
                    Array.Copy(tempbytes, 0, imageBytes, 0, tempbytes.Length);

                }

                return ByteArrayToImage(imageBytes);
            }
            catch (Exception)
            {
                return _previous;
            }
        }

        /// <summary>
        /// Saves the image as BMP and drops the first 54 bytes, the 14-byte file header plus the
        /// 40-byte info header, leaving only pixel rows.
        /// </summary>
        private byte[] GetBmpBytes(Image obj)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                obj.Save(ms, ImageFormat.Bmp);

                data = new byte[ms.ToArray().Length - 54];
                Array.Copy(ms.ToArray(), 54, data, 0, data.Length);

            }
            return data;
        }

        /// <summary>
        /// Reverses row order, treating rows as width*3 bytes; BMP stores rows bottom-up. Width 2,
        /// height 3 gives stride 6 and 18 bytes. Row y=0 copies source bytes 12–17 to 0–5, and y=2
        /// copies 0–5 to 12–17.
        /// </summary>
        private byte[] FlipData(byte[] data, int width, int height)
        {
            int stride = width * 3;
            byte[] output = new byte[data.Length];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(data, data.Length - stride * y - stride, output, y * stride, stride);
            }
            return output;
        }

        /// <summary>
        /// Describes every frame as 24bpp RGB at the image's own size.
        /// </summary>
        private VideoFormat GetImageFormat(Image image)
        {
            VideoFormat format = new VideoFormat(VideoType.Custom, new OzResolution(image.Width, image.Height), OzPixelFormat.Format24bppRgb);
            return format;
        }

        /// <summary>
        /// Builds an Image from the bytes with ImageConverter, disposes the frame it replaces and
        /// remembers the new one. If conversion throws, the last good frame is returned instead.
        /// </summary>
        private Image ByteArrayToImage(byte[] byteArrayIn)
        {
            var imageConverter = new ImageConverter();
            try
            {
                var convertedImage = (Image)imageConverter.ConvertFrom(byteArrayIn);
                if (_previous != null && _previous != convertedImage)
                {
                    _previous.Dispose();
                }
                _previous = convertedImage;
                return convertedImage;
            }
            catch (Exception)
            {
                return _previous;
            }
        }

       /// <summary>
       /// Basic auth is added only when both user and password are non-empty, as Base64 of
       /// "user:password" in Encoding.Default. The Host header carries the port, and the request
       /// ends with a blank line.
       /// </summary>
       private string GetHTTPRequest(string user = "", string password = "")
        {
            string auth = string.Empty;
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
            {
                auth = "Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(user + ":" + password)) + "\r\n";
            }
            return "GET " + _absolutePath + _resource + " HTTP/1.1\r\nHost: " + _host + ":" + _port + "\r\nRange: bytes=0-\r\nAccept: image/webp,image/*,*/*\r\n" + auth + "Connection: keep-alive\r\nIcy-MetaData: 1\r\n\r\n";
        }

        /// <summary>
        /// Feeds each chunk to StreamConnect and waits until the header block is complete. If a
        /// boundary was found, it swaps itself for TCPClient_OnJPEGData and reports SessionStarted.
        /// Otherwise it reports Initializing and checks for a 200 HTML page with an img tag and no
        /// Content-Type.
        /// </summary>
        private void TCPClient_InitialResponseReceived(object sender, OzPDUTransferEventArgs e)
        {
            // The TLS layer passes plain PDUs up, the TCP client string PDUs.
            var data = e.PDU as OzPDU;
            StreamConnect(data.Bytes);
            if (!_gotHttpHeaders)
            {
                return;
            }
            if (ReceivingVideo)
            {
                TCPClient.OnDataReceived -= this.TCPClient_InitialResponseReceived;
                TCPClient.OnDataReceived += TCPClient_OnJPEGData;
                CallCameraStateChanged(CameraState.SessionStarted);
                return;
            }
            CallCameraStateChanged(CameraState.Initializing);          
            string content = data.ToString();
            if ((content.Contains("HTTP/1.0 200 OK") || content.Contains("HTTP/1.1 200 OK")) && !content.Contains("Content-Type:") && content.Contains("<img"))
            {
                string[] split = content.Split(' ');

                foreach (string token in split)
                {
                    if (token.Contains ("src="))
                    {
                        if (token.Contains ('"'))
                        {
                            Uri url = new Uri(token.Split('"')[1]);
                            _host = url.Host;
                            _port = url.Port;
                            _resource = url.Query;
                            _absolutePath = url.AbsolutePath;
                        }
                        else if (token.Contains ('\''))
                        {
                           Uri url = new Uri (token.Split('\'')[1]);
                            _host = url.Host;
                            _port = url.Port;
                            _resource = url.Query;
                            _absolutePath = url.AbsolutePath;
                        }
                        // Clears parse state so the next connection reads fresh headers.
                        _remaining = new byte[] { };
                        _gotHttpHeaders = false;
                        _headerBuffer.Clear();                      
                        // Hooked before disconnecting so the disconnect triggers the rebuild and
                        // reconnect to the new URL.
                        TCPClient.OnDisconnected += TCPClient_OnDisconnected;
                        Disconnect(false);
                        return;
                    }                  
                };
            }
        }

        /// <summary>
        /// Appends the chunk to _headerBuffer. Until a blank line arrives, it clears
        /// _gotHttpHeaders so the next chunk returns here. After that it parses the header lines,
        /// looks for a boundary, and stores any body bytes in _remaining.
        /// </summary>
        private void GetHTTPHeaders(byte[] data)
        {
            try
            {

                string ascii = _binaryEncoding.GetString(data);
                _headerBuffer.Append(ascii);

                if (!_headerBuffer.ToString().Contains (HEADER_END))
                {
                    _gotHttpHeaders = false;
                    return;
                }
                ascii = _headerBuffer.ToString();
                string headers = ascii.Split(new string[] { HEADER_END }, StringSplitOptions.None)[0];
                if (headers.Length <= 1)
                {
                    headers = ascii.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0]; 
                }
                
                string[] http = headers.Split(new string[] {"\r\n"}, StringSplitOptions.None);                                                          
                
                HTTPHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Each line is split on ':' and the first piece becomes the key. The status line
                // has no colon, so it is stored with an empty value; empty lines are skipped.
                IEnumerable<string[]> globalHeaders = http.Select(s => s.Split(new string[] { ":"}, StringSplitOptions.None)).Where(str => str[0] != string.Empty);

                foreach (string[] key in globalHeaders)
                {
                    HTTPHeaders[key[0]] = key.Length>1 ? key[1].Trim() : string.Empty;
                }

                // The boundary is looked up only while none is known and video has not yet been
                // flagged.
                if (_boundary == string.Empty)
                {
                    if (!ReceivingVideo)
                    {
                        _boundary = GetBoundary(HTTPHeaders);
                        if (!string.IsNullOrEmpty(_boundary))
                        {
                            ReceivingVideo = true;
                        }
                    }
                }
                // Body bytes that arrived with the headers are kept in _remaining, so the first
                // image parts are not lost; pieces after the first are rejoined with line breaks.
                var split = ascii.Split(new string[] { HEADER_END }, StringSplitOptions.None);
                if (split.Length <= 1)
                {
                    split = ascii.Split(new string[] { "\n\n" }, StringSplitOptions.None);                    
                }
                if (split.Length >= 2)
                {

                    var sb = new StringBuilder();
                    for (int i = 1; i < split.Length; i++)
                    {
                        if (i == split.Length - 1)
                        {
                            sb.Append(split[i]);
                        }
                        else
                        {
                            sb.AppendLine(split[i]);
                            sb.AppendLine();
                        }
                    }

                    _remaining = _binaryEncoding.GetBytes(sb.ToString());
                }
                else
                    _remaining = _binaryEncoding.GetBytes(split.Length < 2 ? string.Empty : split[1] ?? "");              
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the boundary parameter of Content-Type. "multipart/x-mixed-replace;
        /// boundary=myboundary" gives "--myboundary", while a value that already contains "--" is
        /// returned unchanged. Also writes _boundary directly and returns empty when none is found
        /// or parsing throws.
        /// </summary>
        private string GetBoundary(Dictionary<string, string> dictionary)
        {
            try
            {
                if (dictionary.ContainsKey("Content-Type"))
                {
                    string[] headers = dictionary["Content-Type"].Split(new string[] { ";" }, StringSplitOptions.None);
                    foreach (string header in headers)
                    {
                        if (header.Contains("boundary"))
                        {
                            _boundary = header.Split(new string[] { "=" }, StringSplitOptions.None)[1];
                            if (_boundary.Contains("\n\n"))
                            {
                                _boundary = _boundary.Split(new string[] { "\n\n" }, StringSplitOptions.None)[0];
                            }
                            if (!_boundary.Contains("--"))
                            {
                                return "--" + _boundary;
                            }
                            return _boundary;
                        }
                    }
                    
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Once the session has started, every chunk goes straight to StreamConnect.
        /// </summary>
        private void TCPClient_OnJPEGData(object sender, OzPDUTransferEventArgs e)
        {
            var telnet = e.PDU as OzPDU;
                
            StreamConnect(telnet.Bytes);

        }

        /// <summary>
        /// Concatenates _remaining with the new bytes. Before headers are parsed, the flag is set
        /// and the buffer goes to GetHTTPHeaders, which clears the flag again if the header block
        /// is still incomplete. After that the buffer is split into JPEG parts.
        /// </summary>
        private void StreamConnect(byte[] data)
        {
            try
            {
                byte[] outBytes = new byte[data.Length + _remaining.Length];
                byte[] readBytes = ReadBytes(data);

                Array.Copy(_remaining, 0, outBytes, 0, _remaining.Length);
                Array.Copy(readBytes, 0, outBytes, _remaining.Length, readBytes.Length);

                if (_gotHttpHeaders)
                {
                    List<string> jpegTokens = GetJpegTokens(outBytes);
                    if (jpegTokens.Capacity != 0)
                    {
                        ProcessJpegs(jpegTokens.ToArray());
                    }
                }
                else
                {
                    _gotHttpHeaders = true;
                    GetHTTPHeaders(outBytes);
                }
            }
            catch (Exception)
            {

            }
        }

        #region ICamera

        /// <summary>
        /// This camera carries no audio.
        /// </summary>
        public IAudioSender AudioChannel
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Decoded frames reach consumers through the receiver.
        /// </summary>
        public IVideoSender VideoChannel
        {
            get
            {
                return _jpegReceiver;
            }
        }


        public OzResolution Resolution { get; set; }

        public string Host
        {
            get { return _host; }
        }

        public string UserName
        {
            get { return _user; }
        }

        public string Password
        {
            get
            {
                return _password;
            }
        }


        public CameraState State
        {
            get
            {
                return _state;
            }
        }

        public int StateCode
        {
            get
            {
                return (int)State;
            }
        }
       
        /// <summary>
        /// Mirrors whether the frame receiver is running, not the network connection.
        /// </summary>
        public bool Capturing
        {
            get
            {
                return IsRunning;
            }
        }

        public bool Initialized { get; set; }
       
        /// <summary>
        /// Start and Stop only affect the receiver; Connect calls Start and Disconnect calls Stop.
        /// </summary>
        public void Start()
        {
            if (_jpegReceiver != null)
            {
                _jpegReceiver.Start();
            }
        }

        public void Stop()
        {
            if (_jpegReceiver != null)
            {
                _jpegReceiver.Stop();
            }
        }
        #endregion
    }
}
