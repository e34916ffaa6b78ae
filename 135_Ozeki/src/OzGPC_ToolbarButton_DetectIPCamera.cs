/*
 * Toolbar button that starts IP camera discovery and turns each discovered device into an RTSP
 * camera connection. The constructor sets a client-side click script that receives the icon's
 * element ID and 'loading.svg', and subscribes to the factory's static DeviceDiscovered event. The
 * server-side click handler logs and starts discovery, and results come back later through that
 * event rather than as a return value. Each discovery callback resets the icon and adds a
 * connection unless a matching one already exists. Dispose unsubscribes from the static event,
 * which otherwise keeps this button referenced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Camera;

namespace Ozeki
{
    public class OzGPC_ToolbarButton_DetectIPCamera : OzGPC_ToolbarButton
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var l = base.HeadElements();
            l.Add(new OzHtmlHead_Script("ToolbarDetectIPCamera.js"));
            return l;
        }
        /// <summary>
        /// Icon path given at construction, kept so RestoreImage can write it back into Image.Src
        /// on every page load and whenever a device is discovered.
        /// </summary>
        private string _originalImage;
        public OzGPC_ToolbarButton_DetectIPCamera(string imgPath, string caption)
            : this(imgPath, caption, null) { }

        public OzGPC_ToolbarButton_DetectIPCamera(string imgPath, string caption, string hint)
            : base(imgPath, caption, hint)
        {
            _originalImage = imgPath;
            //-------------------------------
            base.JS.Script.InitScript(OzScriptType.OnClick);
            // Uses Image.ID, so it has to run after the base constructor has created Image.
            base.JS.Script.OnClick.Function.Custom = "DetectIconClick('" + Image.ID + "', 'loading.svg');";
            //-------------------------------
            IPCameraFactory.DeviceDiscovered += IPCameraFactory_DeviceDiscovered;

        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            // Discovery is only started here; the base click handling then continues without
            // waiting for devices.
            OzLogger.Log(OzAppCameraRecorder.Instance.LogSource, LogLevel.Info, "Discovering IP camera devices...");
            IPCameraFactory.DiscoverDevices();
            //-------------------------------
            return base.CallOnClick(e);
        }

        // IPCameraFactory events.
        //-------------------------------
        private void IPCameraFactory_DeviceDiscovered(object sender, DiscoveryEventArgs e)
        {
            // Refreshes the icon because this callback runs outside a page render. It runs once
            // per discovered device.
            RestoreImage(true);
            CreateIPCameraConnection(e.Device);
        }

        // Creates an IP camera connection based on the
        // data received from the connection.
        //
        private void CreateIPCameraConnection(DiscoveredDeviceInfo deviceInfo)
        {
            // The lock keeps two concurrent discovery callbacks from both passing the duplicate
            // check and adding the same camera.
            lock (SYNC)
            {
                // Checks if a camera is added with this connection.
                if (OzConnectionManager.Instance.FirstOrDefault(x => x is OzC_CameraRTSP
                        && ((OzC_CameraRTSP)x).Config.Host == deviceInfo.Uri.ToString()
                        && x.Name == deviceInfo.Host) != null)
                {
                    // A device counts as a duplicate only when an RTSP connection matches on both
                    // host (the device URI string) and name (the device host). A camera with the
                    // same URI but a different name is therefore added again.
                    return;
                }
                // Creates the RTSP camera connection.
                var config = new OzRTSPCamera_Config();
                config.Host = deviceInfo.Uri.ToString();
                config.Username = "admin";
                //
                var camera = new OzC_CameraRTSP();
                // The name is the device host, which is the value the duplicate check above
                // compares against.
                camera.Name = deviceInfo.Host;
                camera.Config = config;
                //
                OzConnectionManager.Instance.Add(camera);
            }
        }

        // Method to restore the icon to its original form.
        //
        private void RestoreImage(bool isRefresh = false)
        {
            Image.Src = _originalImage;
            // No refresh is done during IndexB, because the page is being rendered anyway.
            if (isRefresh)
            {
                Image.Refresh();
            }
        }
        //-------------------------------

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // Each page load puts the original icon back without pushing a refresh, since the
            // render that follows already uses it.
            RestoreImage();
            base.IndexB(requestParams);
        }
        //-------------------------------

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                // Checked again under the lock so concurrent Dispose calls unsubscribe and dispose
                // the base only once.
                if (IsDisposed) return;
                //-------------------------------
                IPCameraFactory.DeviceDiscovered -= IPCameraFactory_DeviceDiscovered;

                base.Dispose();
            }
        }
    }

}
