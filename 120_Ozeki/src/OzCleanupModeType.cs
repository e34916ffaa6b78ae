/*
 * Names cleanup policies as a byte enum with display labels; value 0, labelled "- Default -", is
 * what an unset field holds.
 */
namespace Ozeki
{

    public enum OzCleanupModeType : byte
    {
        [OzA_NiceTypeName("- Default -")]            Undefined                    = 0,
        [OzA_NiceTypeName("Keep forever")]           KeepForever                  = 1,
        [OzA_NiceTypeName("Cleanup after a period")] CleanupAfter                 = 2,
        [OzA_NiceTypeName("Cleanup on delivery report")] CleanupOnDeliveryReport  = 3,
        [OzA_NiceTypeName("Cleanup on submit report")]   CleanupOnSubmitReport    = 4
    }

}
