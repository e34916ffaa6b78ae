using System;
using System.Collections.Generic;
using System.Linq;

using Ozeki.Camera;

namespace Ozeki
{
    /// <summary>
    /// Web camera adapter base class. Adapt Ozeki's WebCamera to implement this interface.
    /// </summary>
    public abstract class OzBaseWebCamera : IOzBaseCamera
    {
        /// <summary>
        /// Device moniker, a string used to create the device
        /// </summary>
        public virtual string Moniker { get; }

        /// <summary>
        /// Returns device index
        /// </summary>
        public virtual int DeviceID { get; }

        /// <summary>
        /// Device name
        /// </summary>
        public virtual string DeviceName { get; }

        /// <summary>
        /// Capabilities of the camera
        /// </summary>
        public virtual List<OzBaseVideoCapability> CapabilityList { get; }

        /// <summary>
        /// Current camera framerate in frames/sec
        /// </summary>
        public virtual float CurrentFrameRate { get; }

        /// <summary>
        /// Framerate in frames/sec the camera attempts to reach, 0 for smallest available value
        /// </summary>
        /// <remarks>Value will not be set by changing it, however it's value will be used on start</remarks>
        public virtual int DesiredFrameRate { get; set; }

        /// <summary>
        /// Capture state of the camera
        /// </summary>
        public virtual bool Capturing { get; protected set; }

        /// <summary>
        /// Local cameras have no host address, so the device name is used instead.
        /// </summary>
        public virtual string Host { get { return DeviceName; } }

        public virtual string UserName { get { return null; } }

        public virtual string Password { get { return null; } }

        /// <summary>
        /// Represents whether the camera was initailized already or not. Returns false for this class
        /// </summary>
        public virtual bool Initialized { get { return false; } }

        /// <summary>
        /// State of the camera, always 0 becouse the camera is always connected in this class. Value is from <see cref="Ozeki.Camera.CameraState"/>
        /// </summary>
        public virtual int StateCode { get { return 0; } }
 
        /// <summary>
        /// Raised when the camera changes its state
        /// </summary>
        public virtual event EventHandler StateChanged;

        /// <summary>
        /// Lets derived adapters raise the event declared here.
        /// </summary>
        protected void CallOnStateChanged()
        {
            OzEventArgsExtension.Raise(StateChanged, this);
        }

        public abstract void Connect();

        public abstract void Disconnect();
        public virtual event EventHandler<EventArgs> Disposed;

        protected void CallOnDisposed()
        {
            OzEventArgsExtension.Raise<EventArgs>(Disposed, this);
        }
        public abstract void Dispose();
        public abstract void Start();
        public abstract void Stop();
    }
}
