using System;
using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// This interface provides functionalities for reading and editing stored
    /// certificates on the IP camera. This interface is only supported for
    /// devices supporting ONVIF version v19.12 and later. 
    /// </summary>
    public interface ICertificateManager
    {
        /// <summary>
        /// Gets a list containing all the stored certificates on the device.
        /// </summary>
        List<IPCameraCertificate> GetCertificates();

        /// <summary>
        /// Gets a list containing all the stored certificate statuses on the device.
        /// </summary>
        List<IPCameraCertificateStatus> GetCertificatesStatus();

        /// <summary>
        /// Sets the statuses of the stored certificates on the device.
        /// </summary>
        /// <param name="certificateStatus">The new certificate statuses.</param>
        void SetCertificatesStatus(List<IPCameraCertificateStatus> certificateStatus);

        /// <summary>
        /// Gets the state of client certificate usage.
        /// Returns true if client certificates are used, else false.
        /// </summary>
        bool GetClientCertificateMode();

        /// <summary>
        /// Enables or disables the usage of client certificates for a device.
        /// </summary>
        /// <param name="status">The new status of certificate manager.</param>
        void SetClientCertificateMode(bool status);

        /// <summary>
        /// Creates a self-signed X.509 certificate based on an RSA key pair and stores it on the IP camera.
        /// </summary>
        /// <param name="certificateID">Tag of the new certificate.</param>
        /// <param name="subject">The new certificates Subject field.</param>
        /// <param name="validNotBefore">The new certificates NotValidBefore field.</param>
        /// <param name="validNotAfter">The new certificates NotValidAfter field.</param>
        IPCameraCertificate CreateCertificate(String certificateID, String subject, DateTime validNotBefore, DateTime validNotAfter);

        /// <summary>
        /// Loads out of band certificates (for a specified certification path) for use by the device.
        /// </summary>
        /// <param name="certificates"></param>
        void LoadCertificates(List<IPCameraCertificate> certificates);

        /// <summary>
        /// This action deletes a stored certificate specified with <paramref name="certificateIDs"/>.
        /// </summary>
        /// <param name="certificateIDs"></param>
        void DeleteCertificates(String[] certificateIDs);
    }
}
