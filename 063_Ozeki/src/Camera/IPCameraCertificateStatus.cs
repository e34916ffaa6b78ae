/*
 * Pairs a certificate identifier with a boolean status flag, both fixed at construction and
 * read-only.
 */
namespace Ozeki.Camera
{
    public class IPCameraCertificateStatus
    {
        public string CertificateID { get; private set; }
        public bool Status { get; private set; }

        public IPCameraCertificateStatus(string certificateID, bool status)
        {
            CertificateID = certificateID;
            Status = status;
        }
    }
}
