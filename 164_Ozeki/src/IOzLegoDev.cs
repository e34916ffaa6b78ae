namespace Ozeki
{
    /// <summary>
    /// The kinds of Lego brick devices, by which the Snap page picks the connections a block's
    /// command goes to (LED, LCD, speaker, motors, sensors).
    /// </summary>
    public interface IOzLegoDev { }

    public interface IOzLegoLED : IOzLegoDev { }

    public interface IOzLegoLCD : IOzLegoDev { }

    public interface IOzLegoSpeaker : IOzLegoDev { }

    public interface IOzLegoSensor : IOzLegoDev { }

    public interface IOzLegoMotorController : IOzLegoSensor { }
}
