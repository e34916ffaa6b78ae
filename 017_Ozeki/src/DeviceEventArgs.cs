namespace Ozeki
{
	using System;

	/// <summary>Device event arguments.</summary>
	public class DeviceEventArgs : EventArgs
	{
        /// <summary>Gets the device handler.</summary>
        /// <value>The device handler.</value>
        public OzC_DeviceSerial DeviceHandler { get; private set; }

        /// <summary>Initializes a new instance of the Ozeki.DeviceEventArgs class.</summary>
        /// <param name="dev">The device.</param>
        public DeviceEventArgs(OzC_DeviceSerial dev)
        {
            this.DeviceHandler = dev;
        }
    }
}
