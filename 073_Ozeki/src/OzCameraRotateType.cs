/*
 * Byte-backed enums for camera rotation and snapshot request sources, each labelled with a display
 * name.
 */
namespace Ozeki {

	/// <summary>
	/// Each value counts clockwise quarter turns, so value times 90 gives the degrees.
	/// </summary>
	public enum OzCameraRotateType : byte {
		[OzA_NiceTypeName("No rotation")]
		NoRotate = 0,
		[OzA_NiceTypeName("90-degree clockwise")]
		Rotate90 = 1,
		[OzA_NiceTypeName("180-degree clockwise")]
		Rotate180 = 2,
		[OzA_NiceTypeName("270-degree clockwise")]
		Rotate270 = 3
	}

	public enum OzCameraSnapshotRequestType : byte {

		[OzA_NiceTypeName("Automatic")]
		Automatic = 0,
		[OzA_NiceTypeName("Manual")]
		Manual = 1,
		[OzA_NiceTypeName("Message")]
		Message = 2
	}

}
