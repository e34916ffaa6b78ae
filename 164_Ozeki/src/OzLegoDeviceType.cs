/*
 * Device type codes: NXT sensors use 1 to 6, EV3 motors 7 and 8, and EV3 sensors higher codes,
 * with separate codes for empty and wrong ports.
 */
namespace Ozeki
{
    public enum OzLegoDeviceType : byte
    {
        Unknown = 0,
        NXTTouch = 1,
        NXTLight = 2,
        NXTSound = 3,
        NXTColor = 4,
        NXTUltrasonic = 5,
        NXTTemperatureSensor = 6,
        EV3LargeMotor = 7,
        EV3MediumMotor = 8,
        EV3Touch = 16,
        EV3Color = 29,
        EV3Ultrasonic = 30,
        EV3Gyroscope = 32,
        EV3InfraRed = 33,
        EnergyMeter = 99,
        IIC = 100,
        Empty = 126,
        WrongPort = 127
    }
}
