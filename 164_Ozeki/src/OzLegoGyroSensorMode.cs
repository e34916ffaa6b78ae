/*
 * Gyro sensor modes: measured angle or movement rate.
 */
namespace Ozeki
{
    public enum OzLegoGyroSensorMode : byte
    {
        [OzA_NiceTypeName("Angle")]
        Angle = 0x00,
        [OzA_NiceTypeName("Movement rate")]
        Rate = 0x01,
    }
}
