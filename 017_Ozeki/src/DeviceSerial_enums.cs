/*
 * Two byte-backed enums: TableCreationMode picks between properties only and all members, and
 * OzBoardType lists board kinds whose OzA_NiceTypeName attributes carry the display names.
 */
namespace Ozeki
{
    using Ozeki;

    public enum TableCreationMode : byte
    {
        Properties,

        AllMembers
    }

    /// <summary>
    /// Explicit values keep each board's numeric code fixed even if members are reordered.
    /// </summary>
    public enum OzBoardType : byte
    {
        [OzA_NiceTypeName("Arduino Nano")]
        ArduinoNano = 0,

        [OzA_NiceTypeName("Arduino Mega 2560")]
        ArduinoMega2560 = 1,

        [OzA_NiceTypeName("Arduino Uno")]
        ArduinoUno = 2,

        [OzA_NiceTypeName("Ozeki Matrix")]
        OzekiMatrix = 3,

        [OzA_NiceTypeName("Format")]
        Format = 4,

        [OzA_NiceTypeName("Raspberry PI")]
        RaspberryPI = 5,

        [OzA_NiceTypeName("Raspberry PI Hat")]
        RaspberryPIHat = 6,

        [OzA_NiceTypeName("Laser Cutter")]
        LaserCutter = 7
    }
}
