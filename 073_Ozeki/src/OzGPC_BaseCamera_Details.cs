/*
 * Shows entity details for a camera connection and refreshes them whenever the camera reports a
 * device state change. The handler is removed on Dispose.
 */
using Ozeki.Camera;

namespace Ozeki
{
    public class OzGPC_BaseCamera_Details : OzGPC_EntityDetails
    {
        private OzC_Camera _cameraConnection;

        public OzGPC_BaseCamera_Details(OzHttpRequestParams r, OzC device)
            : base(r, device)
        {
            // The device must be an OzC_Camera, because the subscription below uses the cast
            // result directly.
            _cameraConnection = device as OzC_Camera;

            _cameraConnection.OnCameraDeviceStateChanged += _cameraConnection_OnCameraDeviceStateChanged;
        }
       
        void _cameraConnection_OnCameraDeviceStateChanged(object sender, OzEventArgs<CameraState> e)
        {
            RefreshEntityDetails();             
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Removing the handler lets the camera stop referencing this disposed panel.
                if (_cameraConnection != null)
                    _cameraConnection.OnCameraDeviceStateChanged -= _cameraConnection_OnCameraDeviceStateChanged;

                base.Dispose();
            }
        }
    }
}
