using Ozeki.Libs.Rest;

namespace Ozeki
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// </summary>
    public enum OzLicenseState : byte
    {
        /// <summary>
        /// The attribute text is the display name, separate from the numeric value.
        /// </summary>
        [OzA_NiceTypeName("TRIAL")] Trial = 0,
        [OzA_NiceTypeName("ACTIVATED")] Activated = 1,
        [OzA_NiceTypeName("EXPIRED")] Expired = 2,
        /// <summary>
        /// No license of the product is stored.
        /// </summary>
        [OzA_NiceTypeName("NOT LICENSED")] NotLicensed = 3,
    }
}
