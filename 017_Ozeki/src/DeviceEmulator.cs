namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Ozeki;

    /// <summary>Device emulator.</summary>
    [DataContract(Name = "DeviceEmulator", Namespace = "Ozeki")]
    public partial class DeviceEmulator : OzC_DeviceSerial
    {
        /// <summary>The virtual serial port.</summary>
        protected OzSerialPortVirtual VirtualSerialPort;

        /// <summary>The incoming pdu.</summary>
        protected OzPDULineProtocol Pdu;

        /// <summary>The outgoing pdu.</summary>
        protected OzPDULineProtocol Resp;

        /// <summary>Gets the identifier of the device.</summary>
        /// <value>The identifier of the device.</value>
        public string DeviceID
        {
            get
            {
                return this.ID;
            }
        }

        /// <summary>Connect to virtual serial port.</summary>
        /// <param name="serialPort">The serial port.</param>
        public void ConnectToVirtualSerialPort(OzSerialPortVirtual serialPort)
        {
            this.VirtualSerialPort = serialPort;
            // Handlers are added on every call and never removed, so connecting the same port
            // twice subscribes twice.
            this.VirtualSerialPort.OnConnected += this.VirtualSerialPort_OnConnected;
            this.VirtualSerialPort.OnDisconnected += this.VirtualSerialPort_OnDisconnected;
            this.VirtualSerialPort.OnDataReceivedFromPc += this.VirtualSerialPort_OnDataReceivedFromPC;
        }

        /// <summary>Executes the PDU received action.</summary>
        /// <param name="pdu">The pdu.</param>
        public virtual void OnPDUReceived(OzPDULineProtocol pdu)
        {
        }

        /// <summary>Attempts to adding parameter.</summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        protected bool TryAddParameter(string parameter)
        {
            // Copies a request parameter into the response when present; Add throws if Resp
            // already holds that key.
            if (this.Pdu.Parameters.ContainsKey(parameter))
            {
                this.Resp.Parameters.Add(parameter, this.Pdu.Parameters[parameter]);

                return true;
            }

            return false;
        }

        /// <summary>Sends a pdu.</summary>
        /// <param name="pdu">The pdu.</param>
        public void SendPDU(OzPDULineProtocol pdu)
        {
            // Every outgoing PDU carries the device ID, unless the caller has already set one.
            if (!pdu.Parameters.ContainsKey("id"))
            {
                pdu.Parameters.Add("id", this.ID);
            }

            if (this.VirtualSerialPort != null)
            {
                this.VirtualSerialPort.SendDataToPc(pdu);
            }
            else
            {
                OzLogger.Log(
                    OzHW.LogSource,
                    LogLevel.Warning,
                    "Could not send data, because no virtual serial port was assigned to this device emulator.");
            }
        }

        /// <summary>Virtual serial port on disconnected.</summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">      Event information.</param>
        protected virtual void VirtualSerialPort_OnDisconnected(object sender, OzConnEventArgs e)
        {
        }

        /// <summary>Gets the name of the emulated device.</summary>
        /// <returns>The emulated device name.</returns>
        protected virtual string getEmulatedDeviceName()
        {
            // The device type is the nice type name with "Emulator" removed, for example
            // "XEmulator" becomes "X".
            return OzA_NiceTypeName.GetName(this.GetType()).Replace("Emulator", string.Empty);
        }

        /// <summary>Virtual serial port on connected.</summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">      Event information.</param>
        protected virtual void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
            string type_dev = this.getEmulatedDeviceName();

            Dictionary<string, string> parameters = new Dictionary<string, string>()
                                                        {
                                                            {
                                                                "type",
                                                                type_dev
                                                            },
                                                            {
                                                                "version",
                                                                "v1.0"
                                                            },
                                                            {
                                                                "name",
                                                                this.Name
                                                            },
                                                            {
                                                                "id",
                                                                this.ID
                                                            },
                                                            {
                                                                "pos",
                                                                DeviceCounter.DeviceCount.ToString()
                                                            }
                                                        };
            DeviceCounter.DeviceCount++; // in order to see the order the devices were received
            OzPDULineProtocol welcomePdu = OzPDULineProtocol.CreatePDU("welcome", parameters);
            this.SendPDU(welcomePdu);
        }
    }
}
