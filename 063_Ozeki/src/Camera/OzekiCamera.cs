using System;
using System.Collections.Generic;
using Ozeki.Media;


namespace Ozeki.Camera
{
    /// <summary>
    /// The class represents an IP camera or a USB camera (video source as a Web Camera).
    /// </summary>
    public class OzekiCamera : ICamera, IWebCamera
    {
        /// <summary>
        /// Stays null unless the parsed camera implements IWebCamera; every web camera member
        /// checks it and falls back to an empty or zero value.
        /// </summary>
        private IWebCamera webCamera = null;
        /// <summary>
        /// Holds any parsed camera, so a connection string that parses to a non-web camera
        /// sets this field while webCamera stays null.
        /// </summary>
        private ICamera camera = null;

        #region Events
        /// <summary>
        /// Occurs when the state of the camera has changed.
        /// </summary>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        /// <summary>
        /// Called when disposed event raised
        /// </summary>
        public event EventHandler<EventArgs> Disposed;

        /// <summary>
        /// Occurs when state has been changed.
        /// </summary>
        public event EventHandler StateChanged;
        #endregion

        /// <summary>
        /// The type of the camera.
        /// </summary>
        public CameraType Type { get; private set; }

        /// <summary>
        /// The camera link, which contains the device access parameters. It can be stored in database, file or hard-coded and later added to the Ozeki camera at any time. 
        /// </summary>
        /// <example>
        ///     <![CDATA[
        /// // creating the Ozeki camera object with the corresponding IP address
        /// OzekiCamera camera = new OzekiCamera("c2://192.168.1.129:80/video1;Type=CCTVCloud;Password=YXNkOmZnaA==");
        /// ]]></example>
        public string CameraURL { get; private set;}

        /// <summary>
        /// Instantiates the OzekiCamera class.
        /// </summary>
        /// <param name="connectionString">The camera link is a string which contains the device access parameters. It can be stored in database, file or hard-coded and later added to the Ozeki camera at any time.</param>
        /// <example>
        ///    <![CDATA[
        /// // creating the Ozeki camera object with the corresponding IP address
        /// OzekiCamera camera = new OzekiCamera("c2://192.168.1.129:80/video1;Type=CCTVCloud;Password=YXNkOmZnaA==");]]></example>
        public OzekiCamera(string connectionString)
        {
            // A null or empty connection string leaves the wrapper empty: camera stays null and
            // CameraURL stays null, and Host, UserName, Password, Capturing and Initialized then
            // dereference null.
            if (!string.IsNullOrEmpty(connectionString))
            {
                if (!connectionString.EndsWith(";"))
                {
                    connectionString += ";";
                }

                var res = Media.ConnectionParser.ParseToCamera(connectionString);
                // IWebCamera results are also kept as web cameras and marked USB; any other parse
                // result is kept as the camera only and Type keeps its default value.
                if (res is IWebCamera)
                {
                    this.webCamera = res as IWebCamera;
                    this.camera = res;
                    this.Type = CameraType.USB;
                }
                else
                {
                    this.camera = res;
                }

                // Forwards the inner camera's events with this wrapper as the sender, so
                // subscribers see the wrapper rather than the wrapped object.
                if (camera != null)
                {
                    camera.CameraStateChanged += camera_CameraStateChanged;
                    camera.Disposed += camera_Disposed;
                }

                CameraURL = connectionString;
            }
        }

        /// <summary>
        /// Raises both the typed and the untyped state event for one inner change, in that order.
        /// </summary>
        private void camera_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            this.CameraStateChanged?.Invoke(this, e);
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void camera_Disposed(object sender, EventArgs e)
        {
            this.Disposed?.Invoke(this, e);
        }

        /// <summary>
        /// Gets the endpoint of the camera.
        /// </summary>
        public string Host
        {
            get { return this.camera.Host; }
        }

        /// <summary>
        /// Gets the user name to connect to the resource.
        /// </summary>
        public string UserName
        {
            get { return this.camera.UserName; }
        }

        /// <summary>
        /// Gets the password to connect to the resource.
        /// </summary>
        public string Password
        {
            get { return this.camera.Password; }
        }

        /// <summary>
        /// Returns state of the camera.
        /// </summary>
        public bool Capturing
        {
            get { return this.camera.Capturing; }
        }

        /// <summary>
        /// Returns true after the video channel of the camera was initalied.
        /// </summary>
        public bool Initialized
        {
            get { return this.camera.Initialized; }
        }

        /// <summary>
        /// An IAudioSender interface for sending out audio packages. null if the camera does not support audio.
        /// </summary>
        public IAudioSender AudioChannel
        {
            get
            {
                if (camera == null)
                {
                    return null;
                }

                return camera.AudioChannel;
            }
        }

        /// <summary>
        /// An IVideoSender interface for sending out video packages. null if the camera does not support video.
        /// </summary>
        public IVideoSender VideoChannel
        {
            get
            {
                if (camera == null)
                {
                    return null;
                }

                return camera.VideoChannel;
            }
        }

        /// <summary>
        /// An OzResolution value for setting up the image size. (For usb camera type only)
        /// </summary>
        public OzResolution Resolution { 
            get
            {
                // Non-web cameras report a freshly built default OzResolution, and the setter
                // ignores them.
                return this.camera is IWebCamera ? this.webCamera.Resolution : new OzResolution();
            }
            set
            {
                if (this.camera is IWebCamera)
                {
                    this.webCamera.Resolution = value;
                }
            }
        }

        /// <summary>
        /// Gets the state of IP camera with int type.
        /// </summary>
        public int StateCode
        {
            // Derived from State, which this class always returns as Connected, so the code is
            // always the integer value of Connected.
            get { return (int)State; }
        }

        /// <summary>
        /// Starts receiving the video and audio packages.
        /// </summary>
        public virtual void Start()
        {
            if (camera != null)
                camera.Start();
        }

        /// <summary>
        /// Stops receiving the video and audio packages.
        /// </summary>
        public virtual void Stop()
        {
            if (camera != null)
            {
                camera.Stop();
            }
        }

        /// <summary>
        /// Connects the Ozeki camera to the IP camera.
        /// </summary>
        public virtual void Connect()
        {
            if (camera != null)
            {                
                camera.Connect();
            }
        }

        /// <summary>
        /// Disconnects the Ozeki camera from the IP camera.
        /// </summary>
        /// <example>
        ///     <![CDATA[
        /// // creating Ozeki camera object with the corresponding IP address
        /// OzekiCamera camera = new OzekiCamera("c2://192.168.1.129:80/video1;Type=CCTVCloud;Password=YXNkOmZnaA==");
        /// camera.Disconnect(); // disconnects the Ozeki IP camera from the physical one]]></example>
        public virtual void Disconnect()
        {
            if (camera != null)
            {
                camera.Disconnect();
            }
        }

        #region Override
        /// <summary>
        /// Determines whether the specified object is equal to this object.
        /// </summary>
        /// <param name="obj">An instance of IPCamera class.</param>
        public override bool Equals(object obj)
        {
            // USB cameras compare by moniker; CCtvCloud and O3T compare by host and type; every
            // other case falls back to reference equality.
            OzekiCamera camera = obj as OzekiCamera;
            if (camera != null)
            {
                switch (camera.Type)
                {
                    case (CameraType.USB):
                        // Two wrappers with no web camera both return an empty moniker.
                        return camera.Moniker == this.Moniker;
                    case (CameraType.CCtvCloud):
                    case (CameraType.O3T):
                        return (camera.Host == this.Host) && (camera.Type == this.Type);
                }
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the string representation of the camera.
        /// </summary>
        /// <returns>A formatted string.</returns>
        public override string ToString()
        {
            if (camera != null)
                return camera.ToString();

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Releases all unmanaged and managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Disconnects before disposing, but only when the device is not already disconnected.
            if (webCamera != null)
            {
                if (webCamera.State != CameraState.Disconnected)
                {
                    webCamera.Disconnect();
                }

                webCamera.Dispose();
            }
            else if (camera != null)
            {
                camera.Dispose();
            }

            // Unhooks the forwarded events so the wrapper no longer relays anything raised after
            // this point.
            if (camera != null)
            {
                // Remove events
                camera.CameraStateChanged -= camera_CameraStateChanged;
                camera.Disposed -= camera_Disposed;
            }

            // Clearing both fields makes Start, Stop, Connect and Disconnect no-ops afterwards;
            // the null-guarded getters return their fallbacks, while Host and the other unguarded
            // getters dereference null.
            webCamera = null;
            camera = null;
        }

        /// <summary>
        /// Gets state of the IP-Camera.
        /// </summary>
        public CameraState State { get { return CameraState.Connected; } }

        #region WEB CAMERA WRAPPER
        /// <summary>
        /// Moniker string of the camera.
        /// </summary>
        public string Moniker { get { return webCamera == null ? string.Empty : webCamera.Moniker; } }

        /// <summary>
        /// DirectShow ID of the camera.
        /// </summary>
        public int DeviceID { get { return webCamera == null ? 0 : webCamera.DeviceID; } }

        /// <summary>
        /// Friendly name of the camera.
        /// </summary>
        public string DeviceName { get { return webCamera == null ? string.Empty : webCamera.DeviceName; } }

        /// <summary>
        /// Collection of the camera's video capabilities.
        /// </summary>
        public List<VideoCapabilities> Capabilities { get { return webCamera == null ? new List<VideoCapabilities>() : webCamera.Capabilities; } }

        /// <summary>
        /// Gets the current camera frame rate in FPS.
        /// </summary>
        public float CurrentFrameRate { get { return webCamera == null ? 0 : webCamera.CurrentFrameRate; } }

        /// <summary>
        /// Set the desired frame rate of the camera in FPS.
        /// </summary>
        public int DesiredFrameRate
        {
            get { return webCamera == null ? 0 : webCamera.DesiredFrameRate; }
            set 
            {
                if (webCamera != null)
                {
                    webCamera.DesiredFrameRate = value;
                }
            }
        }

        /// <summary>
        /// Displays the property page of the video source.
        /// </summary>
        public void DisplayPropertiesWindow()
        {
            if (webCamera != null)
            {
                webCamera.DisplayPropertiesWindow();
            }
        }
        #endregion
    }
}
