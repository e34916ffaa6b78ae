/*
 * Throttles messages to a configured per-minute rate by blocking the processing thread. Each
 * Process call sleeps until at least 60000 / MessagePerMinute milliseconds have passed since the
 * previous call released its message. _waitTime_ms and _lastSent are derived state, rebuilt by
 * Init after construction and after deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki;

[OzA_NiceTypeName("Speed limit")]
[OzA_Icon("OzPCI_MPM.svg")]
[OzA_Description("You can specify the maximum number of messages sent in one minute.")]
[OzA_FormHeader(DescriptionLabel = "You can specify the maximum number of messages sent in one minute.")]
[DataContract(Name = "OzRoutingModifier_MPM", Namespace = "Ozeki")]
public class OzRoutingModifier_MPM : OzRoutingModifier
{
	public const string Config = "Speed limit";

	private int _lastSent;

	private int _mpm;

	private int _waitTime_ms;

	[OzA_List("MPM", Name = "Message rate", Order = 1)]
	[OzA_Form("MPM", Label = "Message rate", Description = "Maximum number of messages in one minute", GroupBox = "Speed limit", TabPage = "General", Popup = "You can define the maximum number of messages sent in one minute.", Type = typeof(OzGPC_NumberPickerInt))]
	[DataMember]
	public int MessagePerMinute
	{
		get
		{
			return _mpm;
		}
		set
		{
			// Zero or negative values are ignored, keeping the previous rate. A rate of 120 gives
			// a 500 ms gap; rates above 60000 give 0.
			if (value > 0)
			{
				_mpm = value;
				_waitTime_ms = 60000 / _mpm;
			}
		}
	}

	public OzRoutingModifier_MPM()
	{
		Init();
	}

	protected override string GetName()
	{
		return "Message rate: " + _mpm;
	}

	/// <summary>
	/// Not a data member, so the wait time is rebuilt here from the current message rate.
	/// </summary>
	private void Init()
	{
		_waitTime_ms = _mpm > 0 ? 60000 / _mpm : 0;
		_lastSent = Environment.TickCount;
	}

	protected override void OnDeserialized()
	{
		base.OnDeserialized();
		Init();
	}

	public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
	{
		// For the first message after Init, passed counts from construction or deserialization.
		int passed = Environment.TickCount - _lastSent;
		if (passed < _waitTime_ms)
		{
			int waitTime = _waitTime_ms - passed;
			if (waitTime > 0)
			{
				Thread.Sleep(waitTime);
			}
		}
		// Stamped after any sleep, so the next gap is measured from when this message was
		// released.
		_lastSent = Environment.TickCount;
		result = OzRoutingModifier_ResultType.Accept;
		return true;
	}

	public override bool ShouldApply()
	{
		// A rate of zero, which is the initial state, turns the step off.
		return _mpm != 0;
	}
}
