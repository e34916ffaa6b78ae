/*
 * Defines byte-backed enums for Lego sensor input ports and for the touch and ultrasonic sensor
 * modes, each member tagged with an OzA_NiceTypeName string.
 */
using System.IO.Ports;
using Ozeki.Ext.HW.SerialPorts;

namespace Ozeki {
    public enum OzLegoSensorInputPort : byte {
        [OzA_NiceTypeName("1")]       One = 0,
        [OzA_NiceTypeName("2")]       Two = 1,
        [OzA_NiceTypeName("3")]       Three = 2,
        [OzA_NiceTypeName("4")]       Four = 3,

        /// <summary>
        /// Lettered ports take codes 16 to 19, which leaves a gap after 3.
        /// </summary>
        [OzA_NiceTypeName("A")]       A = 16,
        [OzA_NiceTypeName("B")]       B = 17,
        [OzA_NiceTypeName("C")]       C = 18,
        [OzA_NiceTypeName("D")]       D = 19,

        /// <summary>
        /// Battery's 8 falls in that gap, so values don't follow declaration order.
        /// </summary>
        [OzA_NiceTypeName("Battery")] Battery = 8,
        /// <summary>
        /// 255 is the largest byte value.
        /// </summary>
        [OzA_NiceTypeName("None")]    None    = 255
    }

    public enum OzLegoTouchMode : byte {
        [OzA_NiceTypeName("Touch")] Touch = 0,
        [OzA_NiceTypeName("Bumps")] Bumps = 1
    }
    public enum OzLegoUltrasonicMode : byte {
        [OzA_NiceTypeName("Centimeters")] Centimeters = 0,
        [OzA_NiceTypeName("Inches")]      Inches      = 1
    }
}
