/*
 * Gives webcam implementations a common base for the shared camera interface, plus one
 * process-wide factory slot for creating them. Derived cameras supply the connect, start, stop and
 * dispose logic. They report changes through the two protected helpers, which call Raise on the
 * StateChanged and Disposed events with the camera as sender. The factory is a settable static: a
 * platform layer must call SetInStance before Instance returns anything but null, and the factory
 * is then used to list devices and build cameras.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public abstract class OzBaseWebCamera : IOzBaseCamera
    {
        #region Variables

        #endregion


        #region Abstraces

        public abstract void Connect();
        public abstract void Disconnect();

        public virtual string Moniker { get; }

        public virtual int DeviceID { get; }

        public virtual string DeviceName { get; }
        #endregion

        #region Props
        public virtual List<OzBaseVideoCapability> CapabilityList { get; }
        public virtual float CurrentFrameRate { get; }
        #endregion



        public virtual int DesiredFrameRate { get; set; }

        #region Interface

        /// <summary>
        /// The interface's Host is answered with the device name, and the two credential properties
        /// below return null, so callers of the shared camera interface get no login data from a
        /// webcam.
        /// </summary>
        public virtual string Host
        {
            get
            {
                return DeviceName;
            }
        }

        public virtual string UserName
        {
            get 
            {
                return null;
            }
        }

        public virtual string Password
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// Only derived classes can set Capturing; nothing in the base class changes it.
        /// </summary>
        public virtual bool Capturing
        {
            get;
            protected set;
        }

        public abstract void Start();

        public abstract void Stop();

        public abstract void Dispose();

        public virtual event EventHandler StateChanged;
        public virtual bool Initialized { get { return false; } }

        public virtual int StateCode { get { return 0; } }

        #endregion

        #region Events

        protected void CallOnStateChanged()
        {
            StateChanged.Raise(this);
        }

        protected void CallOnDisposed()
        {
            Disposed.Raise(this);
        }

        public virtual event EventHandler<EventArgs> Disposed;

        #endregion

    }

    public abstract class OzWebCameraFactory
    {
        private static OzWebCameraFactory _instance;

        #region Static

        /// <summary>
        /// Replaces any earlier factory; passing null clears the slot, so Instance returns null
        /// again.
        /// </summary>
        public static void SetInStance(OzWebCameraFactory instance)
        {
            _instance = instance;
        }

        public static OzWebCameraFactory Instance
        {
            get
            {
                return _instance;
            }
        } 

        #endregion

        #region Abstract

        public abstract List<OzBaseVideoDeviceInfo> GetDevices();
        public abstract Ozeki.Camera.ICamera CreateCamera(OzBaseVideoDeviceInfo device, OzResolution res, int framerate, out string errorMessage);

        #endregion
    }
}
