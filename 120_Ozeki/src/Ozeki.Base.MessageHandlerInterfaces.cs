/*
 * Declares the message handler contracts for hardware devices: digital counters, electricity
 * meters, IO modules, switches, and RGB and temperature sensors. Most methods return void and take
 * the OzMessage that a request belongs to. Most of the interfaces extend IOzMH, and the
 * temperature interfaces build on each other: IOzMH_TempSensor is extended with humidity or with
 * an offset.
 */
namespace Ozeki;

/// <summary>
/// Unlike most handlers here, it does not extend IOzMH. Per-input calls add an inputNumber after
/// the message.
/// </summary>
public interface IOzMH_DigitalCounter
{
	void ReadDiagnosticsTimerState(OzMessage msg);

	void ReadAllInputStates(OzMessage msg);

	void ReadInputState(OzMessage msg, int inputNumber);

	void ReadInputDebounce(OzMessage msg, int inputNumber);

	void SetInputDebounce(OzMessage msg, int inputNumber, int value);

	void ReadInputConfig(OzMessage msg);

	void SetInputConfig(OzMessage msg, int value);

	void ReadCountersMargin(OzMessage msg);

	/// <summary>
	/// One call sets the preset, inhibition and selection flags for one input.
	/// </summary>
	void SetCountersMargin(OzMessage msg, int inputNumber, bool preset, bool inhibition, bool selection);

	void ReadInputCountsValue(OzMessage msg, int inputNumber);

	void ReadInputCountsPresentValue(OzMessage msg, int inputNumber);

	void ReadDeviceTag(OzMessage msg);

	/// <summary>
	/// Tags are passed as char arrays, not strings.
	/// </summary>
	void SetDeviceTag(OzMessage msg, char[] tag);

	void ReadInputTag(OzMessage msg, int inputNumber);

	void SetInputTag(OzMessage msg, int inputNumber, char[] tag);

	void ReadCountedPulsesInLastIntervalForInput(OzMessage msg, int inputNumber);

	void ReadMaximumCountedPulsesOnTimeIntervalForInput(OzMessage msg, int inputNumber);

	void ReadSeriesNumber(OzMessage msg);

	void ReadFirmwareVersion(OzMessage msg);

	void ReadDigiRailModel(OzMessage msg);
}

public interface IOzMH_DirectionalControl : IOzMH
{
	void Directional(OzEnumDirection dir, OzMessage msg);
}

/// <summary>
/// Like the digital counter, it does not extend IOzMH. Setters take the message first and then a
/// float, byte or byte array value.
/// </summary>
public interface IOzMH_ElectricityMeter
{
	void ReadPulseOutput1Width(OzMessage msg);

	void SetPulseOutput1Width(OzMessage msg, float value);

	void ReadPulse1EnergyType(OzMessage msg);

	void SetPulse1EnergyType(OzMessage msg, float value);

	void ReadDeviceSettings(OzMessage msg);

	void SetDeviceSettings(OzMessage msg, byte[] values);

	void ReadPulse1Constant(OzMessage msg);

	void SetPulse1Constant(OzMessage msg, byte value);

	void ReadMeasurementMode(OzMessage msg);

	void SetMeasurementMode(OzMessage msg, byte value);

	void ReadRunningTime(OzMessage msg);

	void ReadVolt(OzMessage msg);

	void ReadCurrent(OzMessage msg);

	void ReadActivePower(OzMessage msg);

	void ReadApparentPower(OzMessage msg);

	void ReadReactivePower(OzMessage msg);

	void ReadPowerFactor(OzMessage msg);

	void ReadPhaseAngle(OzMessage msg);

	void ReadFrequency(OzMessage msg);

	void ReadImportActiveEnergy(OzMessage msg);

	void ReadExportActiveEnergy(OzMessage msg);

	void ReadImportReactiveEnergy(OzMessage msg);

	void ReadExportReactiveEnergy(OzMessage msg);

	void ReadTotalSystemPowerDemand(OzMessage msg);

	void ReadMaximumTotalSystemPowerDemand(OzMessage msg);

	void ReadCurrentSystemPositivePowerDemand(OzMessage msg);

	void ReadMaximumSystemPositivePowerDemand(OzMessage msg);

	void ReadCurrentSystemReversePowerDemand(OzMessage msg);

	void ReadMaximumSystemReversePowerDemand(OzMessage msg);

	void ReadCurrentDemand(OzMessage msg);

	void ReadMaximumCurrentDemand(OzMessage msg);

	void ReadTotalActiveEnergy(OzMessage msg);

	void ReadTotalReactiveEnergy(OzMessage msg);

	void ReadCurrentResettableTotalActiveEnergy(OzMessage msg);

	void ReadCurrentResettableTotalReactiveEnergy(OzMessage msg);
}

public interface IOzMH_Help : IOzMH
{
	string GetHelpMsg();

}

/// <summary>
/// Here the address comes before the message, the reverse of the order in the counter interfaces.
/// </summary>
public interface IOzMH_IOModule
{
	void ReadDigitalInputState(int address, OzMessage msg);

	void ReadDigitalOutputState(int address, OzMessage msg);

	void SetDigitalOutputState(int address, bool state, OzMessage msg);
}

public interface IOzMH_RGB_Sensor : IOzMH
{
	OzRgbData GetSignificantChangeThreshold();

	OzRgbData GetAboveLimit();

	OzRgbData GetBelowLimit();
}

public interface IOzMH_SwitchController : IOzMH
{
    bool State { get; }

	void SendSwitchOnOff(bool state, OzMessage msg);
}

/// <summary>
/// It declares the same members as IOzMH_SwitchController but does not inherit from it, so one
/// cannot be used in place of the other.
/// </summary>
public interface IOzMH_SwitchControllerLazy : IOzMH
{
    bool State { get; }

	void SendSwitchOnOff(bool state, OzMessage msg);
}

/// <summary>
/// Channels are addressed by byte, and ChannelCount gives how many there are.
/// </summary>
public interface IOzMH_SwitchControllerMultichannel : IOzMH
{
    byte ChannelCount { get; }

	bool GetState(byte channel, OzMessage msg);

	void SendSwitchOnOffMultichannel(byte channel, bool state, OzMessage msg);
}

/// <summary>
/// Repeating IOzMH adds nothing, since IOzMH_SwitchController already extends it. PWM changes take
/// a double and no message.
/// </summary>
public interface IOzMH_SwitchControllerWithPWM : IOzMH_SwitchController, IOzMH
{
	void SendPwmChange(double pwmValue);
}

/// <summary>
/// Adds a humidity read to the inherited ReadTemperature.
/// </summary>
public interface IOzMH_TempAndHumiditySensor : IOzMH_TempSensor, IOzMH
{
	void ReadHumidity(OzMessage msg);
}

public interface IOzMH_TempSensor : IOzMH
{
	void ReadTemperature(OzMessage msg);
}

public interface IOzMH_TempSensorWithOffset : IOzMH_TempSensor, IOzMH
{
	void ReadTemperatureOffset(OzMessage msg);

	void SetTemperatureOffset(OzMessage msg, int offset);
}

public interface IOzMenuItem
{
	string MenuName { get; }

	string Href { get; }
}
