/*
 * Base for operating-system identifiers with the fixed letter O; both lookups return empty unless
 * a subclass overrides them.
 */
namespace Ozeki
{
    public class OzHardwareIDOperatingSystemBase : OzHardwareID
    {
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.O; } protected set { } }
        public virtual string GetInstallDate()
        {
            return string.Empty;
        }
        public virtual string GetSerialNumber()
        {
            return string.Empty;
        }
        /// <summary>
        /// The ID uses only the serial number; the install date is not part of it.
        /// </summary>
        public override string GetHardwareIDString()
        {
            return GetSerialNumber();
        }
    }
}
