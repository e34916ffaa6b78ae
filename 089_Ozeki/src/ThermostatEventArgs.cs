/*
 * Carries the temperature reported when a thermostat's value changes.
 */
using System;

namespace Ozeki
{
	public class ThermostatEventArgs : EventArgs
	{
		public double Temperature { get; private set; }

		public ThermostatEventArgs(double temperature)
		{
			Temperature = temperature;
		}
	}
}
