/*
 * Stores the chosen measuring unit for a Lego ultrasonic sensor, shown as a combo box on the
 * General tab.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
	[DataContract(Name = "OzConfigOfCLegoUltrasonicSensor", Namespace = "Ozeki")]
	public class OzConfigOfCLegoUltrasonicSensor : OzConfigOfCLegoSensor
	{
		[DataMember]
		[OzA_Form("UltrasonicMode", Label = "Ultrasonic mode", Type = typeof(OzGPC_ComboBox_Enum<OzLegoUltrasonicMode>), TabPage = "General", GroupBox = "Sensor mode", Description = "Select whether you wish to measure distance from object in centimeters or inches.", Popup = "The sensor can detect objects from 5 to 255 centimeters or from 1 to 100 inches away. When the nearest object is beyond the maximum range of the sensor, it outputs the maximum value.")]
		public OzLegoUltrasonicMode UltrasonicMode { get; set; }

		/// <summary>
		/// Only a newly created config gets Centimeters as its default; a loaded config keeps its
		/// stored unit.
		/// </summary>
		protected override void InitLoadedOrCreated3(OzCreateAction createAction)
		{
			if(createAction == OzCreateAction.Created)
			{
				this.UltrasonicMode = OzLegoUltrasonicMode.Centimeters;
			}
		}
	}
}
