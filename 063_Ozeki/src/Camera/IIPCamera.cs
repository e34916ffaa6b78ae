using System;
using Ozeki.Common;
using System.Drawing;

namespace Ozeki.Camera
{
    /// <summary>
    /// Establishes basic functionalities for IP Camera.
    /// </summary>
    public interface IIPCamera : ICamera
    {
        /// <summary>
        /// Gets the unique ID assigned to the camera instance.
        /// </summary>
        String ID { get; }
        /// <summary>
        /// Host name of the camera, kept apart from CameraAddress.
        /// </summary>
        String DomainHost { get; }

        /// <summary>
        /// Gets the current error status.
        /// </summary>
        IPCameraError Error { get; }

        ICameraMovement CameraMovement { get; }
        ICertificateManager CertificateManager { get; }
        ICameraNetworkManager NetworkManager { get; }
        IUserManager UserManager { get; }
        ICameraImaging ImagingSettings { get; }
        IIPCameraDateAndTime DateAndTime { get; }

        /// <summary>
        /// The unit is not set by this interface.
        /// </summary>
        int ConnectionLostTimeout { get; set; }
        CameraLog Log { get; }
        string CameraAddress { get; }
        string CurrentRtspUri { get; }
        IPCameraDeviceInfo DeviceInfo { get; }
        int Port { get; }

        bool IsPTZSupported { get; }

        CameraUriType UriType { get; }

        CameraTransportType Transport { get; }

        /// <summary>
        /// Occurs when an error occurs.
        /// </summary>
        event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;

        /// <summary>
        /// Occurs when the RTSP URI of the camera is received.
        /// </summary>
        event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;

        /// <summary>
        /// Occurs when the autentication has been crashed, has to retry autentication.
        /// </summary>
        event EventHandler<CameraErrorEventArgs> AuthenticationRequested;

        /// <summary>
        /// Occurs when the camera setup has been completed and gained a new RTSP client description.
        /// </summary>
        event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;

        /// <summary>
        /// Occurs when available streams have changed.
        /// </summary>
        event EventHandler AvailableStreamsChanged;

        /// <summary>
        /// Stops listening the RTSP Uri.
        /// </summary>
        void StopListening();

        /// <summary>
        /// Restores factory settings with hard reset.
        /// </summary>
        void HardReset();

        /// <summary>
		/// Restores factory settings with soft reset.
		/// </summary>
		void SoftReset();

        /// <summary>
        /// Reboot the IP camera.
        /// </summary>
        /// <returns>Message describing eventual exceptions or success message.</returns>
        string RebootCamera();

        /// <summary>
		/// This method carries out a system firmware upgrade on an Onvif compatible device.
		/// </summary>
        /// <param name="firmware">New firmware image as an array of bytes</param>
        /// <returns>The underlying device's response to the firmware upgrade process.</returns>
        string UpgradeSystemFirmware(byte[] firmware);

        /// <summary>
		/// Takes an onvif snapshot from the connected device. 
		/// </summary>
        /// <returns>Image of the captured snapshot.</returns>
        Image TakeOnvifSnapshot();
    }

    /// <summary>
    /// Represents the Date and Time information for setting a devices Date and Time.
    /// </summary>
    public interface IIPCameraDateAndTime
    {
        /// <summary>
        /// Gets the value of devices <see href="http://en.wikipedia.org/wiki/Daylight_saving_time_by_country">daylight saving</see>.
        /// </summary>
        bool DayLightSaving { get; }

        /// <summary>
        /// Gets the UTC date of a device.
        /// </summary>
        IPCameraDate UTCDate { get; }

        /// <summary>
        /// Gets the <see href="http://www.timeanddate.com/time/aboututc.html">UTC time</see> of a device.
        /// </summary>
        IPCameraTime UTCTime { get; }

        /// <summary>
        /// Gets the TimeZone info in the POSIX 1003.1 format of a device.
        /// </summary>
        string TimeZone { get; }

        string ToString();

        /// <summary>
		/// Refreshes the values of Date and Time.
		/// </summary>
        void RefreshProperties();


        /// <summary>
		/// Sets the Date and Time values of a IP camera. 
		/// </summary>
		/// <param name="dateTime">CameraDateTimeSetter object which contains the information about Date and Time.</param>
		void SetAttributes(CameraDateTimeSetter dateTime);
    }

    /// <summary>
    /// NoError is 5, not 0, so a default value of this enum is none of its members.
    /// </summary>
    public enum IPCameraError { NoEndPoint = 10, ConnectionFailure = 20, AuthenticationFailure = 30, PTZError = 40, UnsupportedAudioFormat = 50, UnsupportedVideoFormat = 60, ConnectionLost = 70, NoError = 5 }
}
