/*
 * Represents a Lego brick as a passive chat device with no transport of its own. Outgoing bytes go
 * through the Protocol of the OzDeviceManager assigned to DeviceManager. Connecting and
 * disconnecting only raise the connected and disconnected callbacks. Incoming PDUs arrive through
 * HandleDataReceived and reach the overridable OnDataReceived. SendLegoData puts a prefix in front
 * of the payload and hands the result to the manager's protocol. Subclasses extend setup through
 * PerformInitLoadedOrCreated2 and react to a new manager through CallOnDeviceManagerSet.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// <para>
    /// With this kind of device you are able to connect to a Lego Mindstorm called brick.
    /// </para>
    /// <para>
    /// The connection is physically through one of the USB port,  or you can use RFCOM over Bluetooth. Version 1.7 of this device allows you to use the internal sensors of the brick to send messages through! 
    /// </para>
    /// </summary>
    [OzA_NiceTypeName("Lego device", ShortName = "Lego device"),
        OzA_Icon("EV3_Brick_TypeIcon.svg", Mini16x16="EV3_Brick.svg"),
     OzA_FormHeader(DescriptionLabel="Configure your Lego Battery. "),
     OzA_Description("This is the battery of the Lego brick."),
     DataContract(Namespace="Ozeki",Name = "OzC_LegoDev")]
    public class OzC_LegoDev : OzC_Chat, IOzManagedDevice, IOzLegoDev
    {
        private OzDeviceManager _deviceManager;
        [OzA_Details_ControlTable("Brick", Section="Connection", Type=typeof(OzGPC_Container))]
        public OzGPC_Label BrickName
        {
            get
            {
                return new OzGPC_BrickNameLabel(this);
            }
        }

		/// <summary>
		/// Sealed so that every subclass goes through the same reset. Derived setup belongs in
		/// PerformInitLoadedOrCreated2, which runs after the reset for both loaded and created
		/// devices.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{ 
                // Only a device restored by loading is forced back to Disconnected here. A newly
                // created one already starts Disconnected through InitConnectionState.
                if (createAction == OzCreateAction.Loaded)
                {
                    SetConnectionState(OzConnectionState.Disconnected);
                }
                PerformInitLoadedOrCreated2(createAction);
		}

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction) { }

		protected override void CreatePowers()
		{
			base.CreatePowers();
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerChat_Window));
			CreatePower(typeof(OzPowerSubscribers));
			CreatePower(typeof(OzPowerChat_ConversationHost));
		}

		public override OzConnectionMode ConnectionMode
		{
			get
			{
				return OzConnectionMode.Passive;
			}
		}

		protected override OzConnectionState InitConnectionState()
		{
			return OzConnectionState.Disconnected;
		}

		[OzA_Form("Config", TabPage = "General")]
		public new OzConf_CLegoDev ConfigOfCLegoDev
		{
			get { return (OzConf_CLegoDev)Config; }
			set { Config = value; }
		}

		protected override void CreateDefaultConfig()
        {
                Config = new OzConf_CLegoDev();
		}

        public override bool IsSubmitReportRequested()
		{
            return false;
		}

		protected override bool IsLogToFile()
		{
			return false;
		}

        protected override void PerformConnect()
        {
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }


        public OzDeviceManager DeviceManager
        {
            get { return _deviceManager; }
            // Every assignment runs the CallOnDeviceManagerSet hook, including setting the manager
            // to null.
            set { _deviceManager = value;
            CallOnDeviceManagerSet();
            }
        }

        protected virtual void CallOnDeviceManagerSet() { }

        #region Receive

        public bool HandleDataReceived(OzPDU d)
        {
            return OnDataReceived(d.Bytes);
        }

        /// <summary>
        /// The default accepts the bytes and ignores them. Derived sensors and motors override this
        /// to parse the reply.
        /// </summary>
        protected virtual bool OnDataReceived(byte[] bytes)
        {
            return true;
        }

        #endregion

        #region Transmit

        public void SendLegoData(byte[] data, byte[] prefix = null)
        {
            // A null prefix falls back to COUNT_PREFIX. Callers that tag a query pass their own
            // two prefix bytes instead.
            if (prefix == null)
                prefix = OzProtocolLego.COUNT_PREFIX;
            // The prefix bytes come first and the data follows, so the protocol receives one
            // contiguous PDU.
            var p = new OzPDU(CyneTraStrings.ConcatByteArrays(new byte[2][] { prefix, data }));
            // Without a manager or protocol the send is dropped with a warning rather than an
            // exception, so callers get no signal that nothing went out.
            if (DeviceManager == null || DeviceManager.Protocol == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot send command to Lego device, protocol is not initialized!");
                return;
            }
            OzLogger.Log(LogSource, LogLevel.Debug, "Sending PDU to protocol: " + CyneTraStrings.ToHexString(p.Bytes));
            DeviceManager.Protocol.SendData(p);
        }

        public virtual string Address { get; set; }

        [OzA_Details_ControlTable("Port", Section = "Connection")]
        public string PortName
        {

            get
            {
                // Shows the text "Not connected" until a manager is assigned.
                if (DeviceManager == null)
                    return ("Not connected");
                else
                    return DeviceManager.PortName;
            }

        }

        [OzA_Details_ControlTable("Protocol", Section = "Connection")]
        public string Protocol
        {

            get { return ("Lego"); }

        }

        #endregion
    }
}
