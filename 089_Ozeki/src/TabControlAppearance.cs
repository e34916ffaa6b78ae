/*
 * Four tab control appearance choices stored as a byte, each tagged with a display name equal to
 * its identifier.
 */
namespace Ozeki {
    #region Enums
    /// <summary>
    /// Appearance of the tab control
    /// </summary>
    public enum TabControlAppearance : byte {
        [OzA_NiceTypeName("Original")]
        Original,
        [OzA_NiceTypeName("OriginalEmptyContent")]
        OriginalEmptyContent,
        [OzA_NiceTypeName("Reverse")]
        Reverse,
        [OzA_NiceTypeName("ReverseEmptyContent")]
        ReverseEmptyContent
    }
    #endregion
}
