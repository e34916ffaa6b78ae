namespace Ozeki
{
    /// <summary>
    /// MJPEG video stream interface.
    /// </summary>
    public interface IOzMJPEGVideoStream
    {
        /// <summary>
        /// Content boundary string.
        /// </summary>
        string Boundary { get; set; }

        /// <summary>
        /// On event "JPEG Data Sent".
        /// </summary>
        event EventHandler<OzEventArgs<byte[]>> JPEGSent;

        /// <summary>
        /// Send the JPEG encoded data.
        /// </summary>
        /// <param name="jpeg">The JPEG encoded data.</param>
        void SendJpegData(byte[] jpeg);
    }
}
