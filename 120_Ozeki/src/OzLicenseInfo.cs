/*
 * Holds a serial number and activation code; SerialNumberProtected converts the serial through
 * OzLicenseCode on each read.
 */
namespace Ozeki
{
    public class OzLicenseInfo
    {
        public string SerialNumber;
        public string ActivationCode;

        public string SerialNumberProtected
        {
            get
            {
                return OzLicenseCode.ConvertSerialNumberToProtected(SerialNumber);
            }
        }
    }
}
