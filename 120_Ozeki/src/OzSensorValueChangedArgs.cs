/*
 * Event data holding one sensor reading, fixed when constructed.
 */
using System;

namespace Ozeki
{
	public class OzSensorValueChangedArgs : EventArgs
	{
		public double Value { get; private set; }

		public OzSensorValueChangedArgs(double value)
		{
			Value = value;
		}
	}
}
