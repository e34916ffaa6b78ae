/*
 * Device control panels. OzGPC_Device is a list control that shows a test control and an input
 * display for a controlled connection and appends sensor events to that display. OzGPC_SensorTest
 * supplies a Measure button that asks the device for a measurement and writes each value-changed
 * event as a line in the display. Both dispose under the SYNC lock with a double IsDisposed check.
 */
using System.Timers;

namespace Ozeki
{
	public class OzGPC_Device : OzGPC_List
	{
		public OzC ControlledDevice { get; protected set; }
		private OzGPC_SerialDeviceInputDisplay _inputDisplay;
		/// <summary>
		/// The base constructor calls the virtual GetTestGPC, so an override runs before the
		/// derived constructor body. _inputDisplay is created first because GetInputGPC returns it.
		/// </summary>
		public OzGPC_Device(OzC controlledDevice)
			: base()
		{
			ControlledDevice = controlledDevice;

			_inputDisplay = new OzGPC_SerialDeviceInputDisplay();

			base.AddItems(new OzGPC[] { GetTestGPC() });

			OzGPC inputGPC = GetInputGPC();
			if (inputGPC != null)
			{
				base.AddItems(new OzGPC[] { inputGPC });
			}
		}

		#region Messaging 

		public virtual OzGPC GetInputGPC()
		{
			return _inputDisplay;
		}

		public virtual OzGPC GetTestGPC()
		{
			return null;
		}

		public void AppendEvent(string eventFromSensor)
		{
			_inputDisplay.AppendEvent(eventFromSensor);
		}
		#endregion

		#region Destructor

		public override void Dispose()
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (base.IsDisposed)
				{
					return;
				}

				if (_inputDisplay != null)
				{
					_inputDisplay.Dispose();
					_inputDisplay = null;
				}
				base.Dispose();
			}
		}
		#endregion
	}

	public class OzGPC_SensorTest : OzGPC_Device
	{
		private OzGPC_Button _buttonGetValue;
		public new IOzSensorValueChange ControlledDevice
		{
			get
			{
				return base.ControlledDevice as IOzSensorValueChange;
			}
		}

		/// <summary>
		/// GetTestGPC has already created the button during the base constructor; this body only
		/// subscribes to value changes. The controlled device must implement IOzSensorValueChange,
		/// or the cast yields null here.
		/// </summary>
		public OzGPC_SensorTest(OzC controlledDevice)
			: base(controlledDevice)
		{ 
			ControlledDevice.OnValueChanged += AnalogSensor_OnValueChanged;
		}

		#region Messaging
		public override OzGPC GetTestGPC()
		{
			DisposeButtonGet();

			_buttonGetValue = new OzGPC_Button("Measure");
			_buttonGetValue.JS.OnClick += GetValue_OnClick;

			return _buttonGetValue;
		}

		private void GetValue_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			ControlledDevice.RequestMeasurement();
		}

		private void AnalogSensor_OnValueChanged(object sender, OzSensorValueChangedArgs e)
		{
			AppendEvent("Value: " + e.Value.ToString());
		}
		#endregion

		#region Destructor

		/// <summary>
		/// Unsubscribes and releases the button before base.Dispose frees the input display.
		/// </summary>
		public override void Dispose()
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (base.IsDisposed)
				{
					return;
				}

				if (ControlledDevice != null)
				{
					ControlledDevice.OnValueChanged -= AnalogSensor_OnValueChanged;
				}

				DisposeButtonGet();

				base.Dispose();
			}
		}

		private void DisposeButtonGet()
		{
			if (_buttonGetValue == null)
			{
				return;
			}

			_buttonGetValue.JS.OnClick -= GetValue_OnClick;
			_buttonGetValue.Dispose();
			_buttonGetValue = null;
		}
		#endregion
	}
}
