/*
 * Three camera resolution levels whose labels state pixel sizes, from Low 320x240 upward.
 */
namespace Ozeki;

public enum OzClientCameraResolutions : byte
{
    [OzA_NiceTypeName("Low (320x240)")]
    Low = 0,
    [OzA_NiceTypeName("Normal (640x480)")]
    Normal = 1,
    [OzA_NiceTypeName("High (1280x720)")]
    High = 2
}
