/*
 * Brick LED states with display names. Off is 0, and green, red and orange then repeat in the same
 * order as steady (1 to 3), flashing (4 to 6) and pulsing (7 to 9).
 */
namespace Ozeki
{
    public enum OzLegoDevLEDColor : byte
    {
                        [OzA_NiceTypeName("Off")]
        Off = 0x00,
                        [OzA_NiceTypeName("Green")]
        Green = 0x01,
                        [OzA_NiceTypeName("Red")]
        Red = 0x02,
                        [OzA_NiceTypeName("Orange")]
        Orange = 0x03,
                        /// <summary>
                        /// The flashing states start at 4, which is the steady colour's code plus
                        /// 3.
                        /// </summary>
                        [OzA_NiceTypeName("Green flashing")]
        GreenFlash = 0x04,
                        [OzA_NiceTypeName("Red flashing")]
        RedFlash = 0x05,
                        [OzA_NiceTypeName("Orange flashing")]
        OrangeFlash = 0x06,
                        /// <summary>
                        /// The pulsing states start at 7, which is the steady colour's code plus 6.
                        /// </summary>
                        [OzA_NiceTypeName("Green pulse")]
        GreenPulse = 0x07,
                        [OzA_NiceTypeName("Red pulse")]
        RedPulse = 0x08,
                        [OzA_NiceTypeName("Orange pulse")]
        OrangePulse = 0x09,
    }
}
