using System;
using System.Text;

namespace Ozeki
{
    public class OzBaseMJPEGVideoStream : IOzMJPEGVideoStream
    {
        /// <summary>
        /// Sends JPEG to all the connected listener if the stream. 
        /// </summary>
        public void OnJPEGDataReceived(OzEventArgs<byte[], OzResolution> data)
        {
            SendJpegData(data.Item1);
        }

        /// <summary>
        /// Sends the jpeg data to all the connected listener if the stream. 
        /// </summary>
        /// <param name="jpeg">The jpeg image data</param>
        public void SendJpegData(byte[] jpeg)
        {
            // Rebuilds the header into _header for this frame's length, so it must run before the
            // buffer below is sized from _header.Length.
            GetHeader(jpeg.Length);
            var data = new byte[jpeg.Length + _header.Length];
            Array.Copy(_header, data, _header.Length);
            // The JPEG bytes go right after the header, so each listener gets one self-contained
            // multipart part.
            Array.Copy(jpeg, 0, data, _header.Length, jpeg.Length);
            OnJPEGSent(data);
        }

        ///<summary>
        /// The boundry which splits the stream. Its value will be the Boundry of the http stream. 
        ///</summary> 
        public string Boundary { get; set; }

        ///<summary>
        /// This projects the jpeg data. The raised event means that some listener is connected and tries to receive images. 
        ///</summary> 
        public event EventHandler<OzEventArgs<byte[]>> JPEGSent;


        private byte[] _header;
        private byte[] _imageData;

        private void GetHeader(int dataLength)
        {
            // Content-Length counts only the JPEG bytes, not the header. For Boundary "b" and 1000
            // bytes this gives "--b\r\nContent-Type: image/jpeg\r\nContent-Length: 1000\r\n\r\n".
            _header = Encoding.UTF8.GetBytes(
            string.Format("--{0}\r\n" +
            "Content-Type: image/jpeg\r\n" +
            "Content-Length: {1}\r\n\r\n",
            Boundary, dataLength));
        }

        private void OnJPEGSent(byte[] data)
        {
            // Copying to a local keeps the null check and the call on the same list, even if the
            // last listener unsubscribes in between.
            var handler = JPEGSent;
            if (handler != null)
                handler(this, new OzEventArgs<byte[]>(data));
        }

    }
}
