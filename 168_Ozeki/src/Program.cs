using System;
using System.Runtime.Serialization;


namespace Ozeki {

	[OzA_NiceTypeName("DHT sensor", ShortName = "DHT sensor"), OzA_Icon("TemperatureControllerTypeIcon.svg"), OzA_Description(@"DHT sensors can measure temperature and humidity.
                        You can receive fresh measurements every 2 seconds in the form of digital signals.
                        DHT11 can sense temperature from 0 to 50 °C and humidity from 20 to 80% RH. DHT22 can sense temperature from -40 to 80 °C
                        and humidity from 0 to 100% RH.
                        The DHT Controller Device manages communication between a DHT sensor and the current Ozeki software."), OzA_FormHeader(DescriptionLabel = "Setup your Digital Humidity and Temperature (DHT) sensor on your Modubus line.")]
	[DataContract(Name = "OzDeviceModbus_TempAndHumidySensor", Namespace = "Ozeki")]
	public class OzDeviceModbus_TempAndHumidySensor : OzC_ModbusDev, IOzMH_TempAndHumiditySensor, IOzMH_TempSensor, IOzMH, IOzMH_AnalogSensor, IOzMH_SetSlaveID, IOzMH_Help {
		/// <summary>
		/// Builds a read-input-registers request for register 0, the humidity value; the caller's
		/// protocol layer adds whatever framing is needed.
		/// </summary>
		public static byte[] GetHumidityData(byte slaveID) {
			return new byte[] {
				slaveID, // Target slave ID
				0x04,    // Function code for reading input registers (read only 16-bit register)
				0x00, 0x00, // Humidity register address
				0x00, 0x01  // Number of registers to read
			};
		}

		public static byte[] GetTemperatureData(byte slaveID) {
			return new byte[] {
				slaveID, // Target slave ID
				0x04,    // Function code for reading input registers (read only 16-bit register)
				0x00, 0x01, // Temperature register address
				0x00, 0x01  // Number of registers to read
			};
		}

		/// <summary>
		/// Write-single-register request sent to the current address; the high byte of the value is
		/// always 0, so only addresses up to 255 can be written.
		/// </summary>
		public static byte[] SetSlaveIDData(byte oldSlaveID, byte newSlaveID) {
			return new byte[] {
				oldSlaveID, // Target slave ID
				0x06,    // Function code for writing a single register
				0x00, 0x00, // Slave ID register address
				0x00, newSlaveID  // New slave ID value
			};
		}

		public static byte[] GetSlaveIDData(byte slaveID) {
			return new byte[] {
				slaveID, // Target slave ID
				0x03,    // Function code for reading holding registers (read-write 16-bit register)
				0x00, 0x00, // Slave ID register address
				0x00, 0x01  // Number of registers to read
			};
		}

		[OzA_Form("Config", TabPage = "General")]
		public OzConfigOfModbusTempAndHumidySensor Config { get => (OzConfigOfModbusTempAndHumidySensor)base.Config; set => base.Config = value; }

		protected override void CreateDefaultConfig() {
			Config = new OzConfigOfModbusTempAndHumidySensor();
		}

		/// <summary>
		/// Returns false for replies that cannot be decoded, after forwarding their raw hex to the
		/// engine so the caller still sees something.
		/// </summary>
		protected override bool OnDataReceived(byte[] bytes) {
			if (CanLogCommunication) OzLogger.Log(LogSource, LogLevel.Debug, "--> " + CyneTraStrings.ToHexString(bytes));

			bool isValid = interpretResponse(bytes, out double reading);
			if (!isValid) {
				Out_ToEngine(CyneTraStrings.ToHexString(bytes));
				return false;
			}

			string stringOfReading = CyneTraStrings.FromDoubleInvariant(reading);
			if (CanLogCommunication) OzLogger.Log(LogSource, LogLevel.Debug, "Reading: " + stringOfReading);
			// The outbox is cleared before the new reading goes out, so a waiting subscriber
			// receives this reading and nothing left over from earlier.
			Msg.Qm.Out.ClearOutbox();
			Out_ToEngine(stringOfReading);
			return true;
		}

		/// <summary>
		/// Expects slave ID, function code, byte count, then data; fewer than 4 bytes cannot hold
		/// even one data byte.
		/// </summary>
		bool interpretResponse(byte[] response, out double reading) {
			reading = 0;
			if (response.Length < 4) {
				return false;
			}

			// A byte count larger than the bytes actually received would make the loop below read
			// past the end of the array.
			int numOfBytes = response[2];
			if (response.Length < (3 + numOfBytes)) {
				// Not enough bytes in the response to be a valid message
				return false;
			}

			double total = 0;
			// Data bytes are joined big-endian: 0x01 0x2C gives 300, which becomes 30.0 after the
			// division below.
			for (int i = 0; i < response[2]; i++) {
				total = total * 0x100 + response[3 + i]; // Skiping the first 3 bytes (slaveID, function code, numOfBytes)
			}
			if (numOfBytes == 2 && total >= 0x8000) {
				total -= 0x10000; // The register holds a signed 16-bit value
			}
			// A reply to getSlaveID (read holding registers) carries the address as is.
			if (response[1] == 0x03) {
				reading = total;
				return true;
			}
			reading = (double)total / 10; // The reading is stored in a 16-bit register, and we need to divide by 10 to get the actual value
			return true;
		}

		/// <summary>
		/// Handlers are tried in a fixed order and the first to return Stop owns the message; a
		/// text matched by two handlers goes to the earlier one.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task) {
			string stringRep = task.Message.Text;
			if (OzMH_SystemMessages.In(this, stringRep, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			if (OzMH_Help.In(this, stringRep, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			if (OzMH_TempAndHumiditySensor.In(this, stringRep, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			if (OzMH_AnalogSensor.In(this, stringRep, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			if (OzMH_SetSlaveID.In(this, stringRep, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			if (OzMH_SubscriptionHandler.In(this, task) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}

			return OzProcResult.Ignored;
		}

		public override string GetHelpMsg() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.AppendLine("****************************");
			sb.AppendLine("*  Temperature (DHT) sensor");
			sb.AppendLine("****************************");
			sb.AppendLine(CyneTraStrings.Trim(OzMH_TempAndHumiditySensor.GetHelp()));

			sb.AppendLine();
			sb.AppendLine("****************************");
			sb.AppendLine("*  Analog sensor");
			sb.AppendLine("****************************");
			sb.AppendLine(CyneTraStrings.Trim(OzMH_AnalogSensor.GetHelp()));

			sb.AppendLine();
			sb.AppendLine("****************************");
			sb.AppendLine("*  Set slave ID");
			sb.AppendLine("****************************");
			sb.AppendLine(CyneTraStrings.Trim(OzMH_SetSlaveID.GetHelp()));

			sb.Append(OzMH_SubscriptionHandler.GetHelp());
			// Wrapped in pre so the line breaks and banner rows stay as written when the help is
			// shown as HTML.
			return "<pre>" + sb.ToString() + "</pre>";
		}

		public void ReadTemperature(OzMessage msg) {
			this.SubscribeForResponse(msg);
			byte[] buff = GetTemperatureData((byte)this.ConfigOfCModbusDev.IntAddress);
			sendDevCmd(buff);
		}

		public void ReadHumidity(OzMessage msg) {
			this.SubscribeForResponse(msg);
			byte[] buff = GetHumidityData((byte)this.ConfigOfCModbusDev.IntAddress);
			sendDevCmd(buff);
		}

		/// <summary>
		/// A generic reading request returns the temperature, not the humidity.
		/// </summary>
		public void RequestReading(OzMessage msg) {
			this.SubscribeForResponse(msg);
			byte[] buff = GetTemperatureData((byte)this.ConfigOfCModbusDev.IntAddress);
			sendDevCmd(buff);
		}

		public void ReadSlaveID(OzMessage msg) {
			this.SubscribeForResponse(msg);
			byte[] buff = GetSlaveIDData((byte)this.ConfigOfCModbusDev.IntAddress);
			sendDevCmd(buff);
		}

		/// <summary>
		/// The request goes to the configured address; the config is not updated here, so later
		/// requests still use the old address until it is changed.
		/// </summary>
		public void SetSlaveID(OzMessage msg, byte newSlaveID) {
			this.SubscribeForResponse(msg);
			byte[] buff = SetSlaveIDData((byte)this.ConfigOfCModbusDev.IntAddress, newSlaveID);
			sendDevCmd(buff);
		}

		/// <summary>
		/// Requests go out one by one through the shared protocol, and replies come back through
		/// OnDataReceived.
		/// </summary>
		void sendDevCmd(byte[] command) {
			if (CanLogCommunication) OzLogger.Log(LogSource, LogLevel.Debug, "<-- " + CyneTraStrings.ToHexString(command));
			OzPDU msg = new OzPDU(command);
			DeviceManager.Protocol.SendData(msg);
		}
	}


	[OzA_NiceTypeName("Temperature sensor with offset"), OzA_FormHeader(DescriptionLabel = "Setup your digital temperature sensor."), OzA_Icon("OzDHTController_TypeIcon.svg")]
	[DataContract(Name = "OzConfigOfModbusTempSensorWithOffset", Namespace = "Ozeki")]
	public class OzConfigOfModbusTempSensorWithOffset : OzConf_CModbusDev {
	}
}
