/*
 * Bridges a Modbus link and the messaging engine in both directions. Text that arrives through In
 * is first offered to the help, system-message and subscription handlers. Anything none of them
 * claims is parsed as a hex frame, the sender is subscribed, and the frame is sent over Protocol.
 * Frames coming back from Protocol are turned into hex text and pushed to the engine as messages
 * from this connection. The receive handler is attached in BeforeCallOnConnected and detached in
 * BeforeCallOnDisconnected, so Protocol must be set before the connection comes up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Net.Sockets;
using System.Text;
using OzHtmlControlExt;
using Ozeki.Core;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[OzA_NiceTypeName("Modbus connection", ShortName = "Modbus")]
	[OzA_Icon("ModbusLogo_TypeIcon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Setup your Modbus connection.")]
	[DataContract(Namespace = "Ozeki", Name = "OzC_ModbusConn")]
	public class OzC_ModbusConn : OzC_DeviceChat, IOzModbusConnection, IOzMH_SubscriptionHandler
	{
		/// <summary>
		/// Shared link for both sending and receiving; sendHexMessage checks it for null, but the
		/// connect and disconnect hooks use it directly.
		/// </summary>
		public OzP Protocol;
		void Protocol_OnDataReceived(object sender, OzPDUTransferEventArgs e)
		{
			// Each received PDU becomes one engine message whose text is the hex of its bytes;
			// only the connection ID and the local station identify the source, since no sender
			// address is set.
			string hexString = CyneTraStrings.ToHexString((e.PDU as OzPDU).Bytes);
			OzMessage msg = new OzMessage();
			msg.FromConnection = ID;
			msg.FromAddress = null;
			msg.FromStation = OzFeatureMyComputer.StationID;
			msg.Text = hexString;
			Out_ToEngine(msg);
		}
		protected override void PerformUninstall2()
		{
			// On uninstall, every Modbus device connection whose PortName equals this one's is
			// removed; the empty check skips the Remove call when none match.
			var devs = OzConnectionManager.Instance.Select().Where(x=>attachedDevice(x)).Query();
			if(devs.Count == 0)
			{
				return;
			}
			OzConnectionManager.Instance.Remove(devs,true);
		}
		bool attachedDevice(OzC c)
		{
			if(!(c is OzC_ModbusDev))
			{
				return false;
			}
			// Matching is by port name only, so any Modbus device whose PortName equals this
			// connection's counts as attached.
			if((c as OzC_ModbusDev).PortName != PortName)
			{
				return false;
			}
			return true;
		}
		protected override bool IsLogToFile()
		{
			return true;
		}
		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}
		[OzA_Details_ControlTable("Port",Section="Connection")]
		public virtual string PortName
		{
			get{
				return "";
			}
		}
		protected override void CreatePowers2()
		{
			CreatePower(typeof(OzPowerEventLog));
			CreatePower(typeof(OzPowerSubscribers));
			CreatePower(typeof(OzPowerChat_Window));
			CreatePower(typeof(OzPowerChat_ConversationHost));
			CreatePower(typeof(OzPowerUninstall));
			CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers));
			PowerHost.DeletePower(typeof(OzPowerMessaging_Encryption));
		}
		protected override void BeforeCallOnConnected()
		{
			// Paired with the removal in BeforeCallOnDisconnected; without that removal, each
			// reconnect would add another handler and every frame would be forwarded once per
			// handler.
			Protocol.OnDataReceived += new EventHandler<OzPDUTransferEventArgs>(Protocol_OnDataReceived);
			base.BeforeCallOnConnected();
		}
		protected override void BeforeCallOnDisconnected()
		{
			Protocol.OnDataReceived -= Protocol_OnDataReceived;
			base.BeforeCallOnDisconnected();
		}
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			List<OzProvidedTabPage> tabs = base.GetTabs(r);
			OzProvidedTabPage o = new OzProvidedTabPage("Devices", new Page_ModbusDeviceList(this), "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
			// Replaces the blue style passed to the constructor.
			o.ButtonStyle = "OzPurpleControlButton OzControlButton";
			o.Order = 0;
			tabs.Add(o);
			return tabs;
		}

		public byte ChannelCount { get; private set; }
		public bool State { get; set; }

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string cmdText = task.Message.Text;
			// The order matters: help, system and subscription commands must be tried before the
			// hex fallback, because anything reaching sendHexMessage is treated as raw frame data.
			if(OzMH_Help.In(this,cmdText,task.Message) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}
			if(OzMH_SystemMessages.In(this,cmdText,task.Message) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}
			if(OzMH_SubscriptionHandler.In(this, task)== OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}
			return sendHexMessage(task);
		}
		public override string GetHelpMsg()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("*************************************");
			sb.AppendLine("*  Modbus connection");
			sb.AppendLine("*************************************");
			sb.AppendLine("<B>010600010400</B> - Send (without checksum)");
			sb.AppendLine();
			sb.Append(OzMH_SubscriptionHandler.GetHelp());
			return "<pre>" + sb.ToString() + "</pre>";
		}
		OzProcResult sendHexMessage(OzMessageDeliveryTask task)
		{
			string hexStr = task.Message.Text;
			// Spaces, dots, commas and hyphens are stripped, so "01 06-00.01,04 00" becomes
			// "010600010400"; a text made only of such separators ends up empty and is rejected.
			hexStr = Regex.Replace(hexStr,"[ .,-]","");
			if (String.IsNullOrEmpty(hexStr))
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Cannot send an empty message");
				return OzProcResult.Error;
			}

			// Trim removes only whitespace left at the ends, such as tabs or line breaks, which
			// the separator pattern does not cover.
			hexStr = hexStr.Trim();
			if (!CyneTraStrings.IsHexString(hexStr))
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Cannot send message. This is not a hex string '"+ hexStr+"'");
				return OzProcResult.Error;
			}

			// Any ConnectionState other than 1 is reported as the link being down.
			if (Protocol == null || Protocol.ConnectionState != 1)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Cannot send message. The modbus link is down.");
				return OzProcResult.Error;
			}
	
			// The sender is subscribed before the frame goes out, so the subscription is in place
			// before any reply can arrive; the decoded bytes are sent exactly as typed, with
			// nothing appended.
			SubscribeForResponse(task.Message);
			OzPDU pdu = new OzPDU(CyneTraStrings.FromHexStringFast(hexStr));
			Protocol.SendData(pdu);
			return OzProcResult.Processed;
		}
		
		
	}//EndClass
}//EndNamespace
