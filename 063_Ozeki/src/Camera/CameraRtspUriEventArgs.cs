/*
 * Event data carrying one RTSP URI string, set by the constructor and read-only afterwards.
 */
using System;

namespace Ozeki.Camera
{
    public class CameraRtspUriEventArgs : EventArgs
    {
        public string RtspURI { get; private set; }

        public CameraRtspUriEventArgs(string rtspUri)
        {
            RtspURI = rtspUri;
        }
    }
}
