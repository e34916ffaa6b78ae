/*
 * Two connection types with no members of their own; they add only a display name, description,
 * icon and data-contract name on top of OzC, so their behaviour is entirely that inherited from
 * OzC.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace Ozeki 
{
    [Serializable]
	[OzA_NiceTypeName("Browser sensor", ShortName = "Browser sensor")]
	[OzA_Description("Create browser sensor connections.")]
	[OzA_Icon("OzSMSMessage_Indication_Combined.svg")]
	[DataContract(Name = "OzC_SensorBrowser", Namespace = "Ozeki")]
	public class OzC_SensorBrowser : OzC
    {
	}

	[Serializable]
	[OzA_NiceTypeName("Sensor connection", ShortName = "Sensor")]
	[OzA_Description("Create sensor connections. Arduinos, Smart meters, Mobile phones and other sensor connections.")]
	[OzA_Icon("AnalogSensorControllerTypeIcon.svg")]
	[DataContract(Name = "OzC_Sensor", Namespace = "Ozeki")]
	public class OzC_Sensor : OzC
	{
	}
}
