/*
 * Pairs a certificate identifier with its binary content, both fixed at construction and read-only
 * afterwards.
 */
namespace Ozeki.Camera
{
    public class IPCameraCertificate
    {
        public string CertificateID { get; private set; }
        public InnerBinaryData BinaryData { get; private set; }

        public IPCameraCertificate(string certificateID, InnerBinaryData binaryData)
        {
            CertificateID = certificateID;
            BinaryData = binaryData;
        }
    }
}
