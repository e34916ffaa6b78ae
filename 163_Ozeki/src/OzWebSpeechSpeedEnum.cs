/*
 * Defines fourteen byte-backed speed levels, each tagged through an attribute with a signed text
 * label from -4 to 9.
 */
namespace Ozeki
{
    public enum OzWebSpeechSpeedEnum : byte
    {
        [OzA_NiceTypeName("-4")]
        SpeedNegative4,
        [OzA_NiceTypeName("-3")]
        SpeedNegative3,
        [OzA_NiceTypeName("-2")]
        SpeedNegative2,
        [OzA_NiceTypeName("-1")]
        SpeedNegative1,

        /// <summary>
        /// Members get implicit values counting up from zero, so SpeedNegative4 is stored as 0 and
        /// Speed0 as 4; only the label carries the signed number.
        /// </summary>
        [OzA_NiceTypeName("0")]
        Speed0,

        [OzA_NiceTypeName("1")]
        Speed1,
        [OzA_NiceTypeName("2")]
        Speed2,
        [OzA_NiceTypeName("3")]
        Speed3,
        [OzA_NiceTypeName("4")]
        Speed4,
        [OzA_NiceTypeName("5")]
        Speed5,
        [OzA_NiceTypeName("6")]
        Speed6,
        [OzA_NiceTypeName("7")]
        Speed7,
        [OzA_NiceTypeName("8")]
        Speed8,
        /// <summary>
        /// Speed9 is stored as 13, the highest value.
        /// </summary>
        [OzA_NiceTypeName("9")]
        Speed9
    }
}
