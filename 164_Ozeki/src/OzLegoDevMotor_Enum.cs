/*
 * Motor outputs as bit flags, one bit per port from A to D, so All (0x0F) is all four combined.
 */
namespace Ozeki
{
    public enum OzLegoDevMotor_Enum : byte
    {
        [OzA_NiceTypeName("None")]
        None = 0x00,
        [OzA_NiceTypeName("Motor A")]
        MotorA = 0x01,
        [OzA_NiceTypeName("Motor B")]
        MotorB = 0x02,
        [OzA_NiceTypeName("Motor C")]
        MotorC = 0x04,
        [OzA_NiceTypeName("Motor D")]
        MotorD = 0x08,
        [OzA_NiceTypeName("All")]
        All = 0x0F,
    }
}
