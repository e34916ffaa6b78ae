/*
 * Defines three camera snapshot request kinds, each stored in one byte, valued zero through two.
 */
namespace Ozeki
{
    public enum OzCameraSnapshotRequestType : byte
    {
        [OzA_NiceTypeName("Automatic")]
		Automatic   = 0x00,

        [OzA_NiceTypeName("Manual")]
		Manual      = 0x01,

        [OzA_NiceTypeName("Message")]
		Message     = 0x02
    }
}
