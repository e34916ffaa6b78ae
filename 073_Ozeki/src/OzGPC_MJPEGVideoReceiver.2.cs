/*
 * Image element that streams a camera's video by pointing its src at an /mjpeg/ URL keyed by a
 * per-instance GUID, which is registered with the MJPEG stream request filter. On each camera
 * connect the registration is renewed against the current video channel and the image is reloaded.
 */
using Ozeki.Media;
using System;

namespace Ozeki
{
    public class OzGPC_MJPEGVideoReceiver : OzGPC_Image
    {
        OzC_Camera _camera;
        readonly string _guid;
        /// <summary>
        /// The channel used at registration, kept so Unregister removes exactly that pairing even
        /// if the camera's channel has since changed.
        /// </summary>
        IVideoSender _lastVideoChannel;

        public OzGPC_MJPEGVideoReceiver(OzC_Camera camera)
        {
            // With a null camera nothing is registered and _guid stays null; Register and
            // Unregister then return at once.
            if (camera == null) return;
            
            _guid = Guid.NewGuid().ToString();
            _camera = camera;

            Register();

            _camera.OnConnected += _camera_OnConnected;
        }

        void _camera_OnConnected(object sender, OzConnEventArgs e)
        {
            Unregister();
            Register();
            RefreshStreamer();
        }

        void Register()
        {
            if(_camera == null) return;

            OzHttpRequestFilterStatic_MJPEGStream.Instance.Register(_guid, _camera.VideoChannel);
            _lastVideoChannel = _camera.VideoChannel;
        }

        void Unregister()
        {
            if (_camera == null) return;

            OzHttpRequestFilterStatic_MJPEGStream.Instance.Unregister(_guid, _lastVideoChannel);
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            Src = getSrc();
            base.IndexB(requestParams);
        }

        public void RefreshStreamer()
        {
            Src = getSrc();
            Alt = OzWebserverGui.Instance.GetBrowserRemoteURL() + getSrc();
            Refresh();
        }

        /// <summary>
        /// The random suffix after $ makes each src distinct, so the browser requests a new stream
        /// rather than reusing a cached image.
        /// </summary>
        string getSrc()
        {
            return "/mjpeg/" + _guid + "$" + CyneTraStrings.RandomString() + ".jpg";
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_camera != null)
                {
                    _camera.OnConnected -= _camera_OnConnected;
                }

                Unregister();
            }

            base.Dispose();
        }
    }
}
