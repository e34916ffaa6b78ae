namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of the BIOS hardware ID.
    /// </summary>
    public class OzHardwareIDBIOSBase_Windows : OzHardwareIDBIOSBase
    {
        /// <summary>
        /// Returns the hardware ID string for Windows BIOS.
        /// </summary>
        public override string GetHardwareIDString()
        {
            // A fixed label, so this ID does not distinguish one machine from another.
            return "BIOS";
        }
    }
}
