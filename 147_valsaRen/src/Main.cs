/*
 * Runs an SNMP agent inside the SMS server host: OnInit loads saved settings, registers a settings
 * menu item and starts a background thread that receives UDP datagrams on the configured port.
 * Each datagram is decoded by parseMessage, which checks the community string and the first
 * requested OID, then either builds a new reply through sendResponse or re-tags the request itself
 * as a response. The settings form posts back through OnFormPost, which saves the values, applies
 * them and restarts the listener. The port, community, socket and thread fields are shared between
 * calls from the host and the listener thread.
 */
using ozApplicationAPI;


using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using OzSnmpLibrary;




namespace valsaRen
{
	public class Main : OzApplicationEventsImpl
{
		private const string ConfigFormName = "valsaRen.ConfigForm";
		
		private string configDir = "";
		private string configFileName = "";
		
		private int  snmpAgentPort = 161;
		private string communityName = "public";
		
		/// <summary>
		/// Created by the listener thread and closed by stopListening from the calling thread.
		/// </summary>
		private System.Net.Sockets.Socket ozAgentSocket;
		private System.Threading.Thread listeningThread = null;

		
		/// <summary>
		/// Reads values under upper-cased keys; a missing community becomes "" through GetString,
		/// and a missing or non-numeric port makes int.Parse throw, so the port falls back to 161.
		/// </summary>
		private void SetConfigData(Hashtable configData) {
			this.communityName = GetString(configData["tbCommunityName".ToUpper()]);
			try {
				this.snmpAgentPort = int.Parse(GetString(configData["tbSnmpAgentPort".ToUpper()]));
			} catch (Exception) {
				this.snmpAgentPort = 161;
			}
		}
		/// <summary>
		/// Keys here keep the controls' own case, unlike the upper-case lookups in SetConfigData;
		/// the port is written with invariant culture so int.Parse can read it back.
		/// </summary>
		private Hashtable GetConfigData() {
			return new Hashtable() {
				{ "tbCommunityName", this.communityName },
				{ "tbSnmpAgentPort" , this.snmpAgentPort .ToString(System.Globalization.CultureInfo.InvariantCulture)}
			};
		}
		
		public override void OnInit()
		{
			this.configDir = SmsServer.GetConfigDir();
			this.configFileName = this.configDir + System.IO.Path.DirectorySeparatorChar + "snmpagent.txt";
			FileInfo fi = new FileInfo(this.configFileName);
			// Without a saved file the field defaults, port 161 and community "public", stay in
			// effect.
			if (fi.Exists) {
				Hashtable configData;
				SmsServer.LoadForm(ConfigFormName, configFileName, out configData);
				this.SetConfigData(configData);
			}
			// Settings are applied before startListening because the listener thread binds
			// snmpAgentPort when it starts.
			this.RegisterMenuItems();
			this.startListening();
		}
		

		/// <summary>
		/// Tab names not listed default to visible.
		/// </summary>
		public override bool OnGetConfigFormTabVisibility(string tabName) {
			switch (tabName) {
				case "General"			: return false;
				case "ServicePeriod"	: return false;
				case "Logging"			: return true;
				case "Advanced"		: return true;
			}
			return true;
		}


		public override OzApplicationDescription OnGetDescription()
		{
			// Return an OzApplicationDescription object, containing all information about this service application.
			OzApplicationDescription AI = new OzApplicationDescription();
			AI.ServiceName = "SNMP agent - accepts SNMP query, and forwards it as SMS";
			AI.ServiceIcon80X56 = "snmpquery2sms.gif";
			AI.ServiceDescription = "This is an SNMP agent. It can be queried by SNMP monitoring software using an SNMP get request. With an SNMP query, the SNMP monitoring software can send an SMS message.";
			AI.ServiceDescriptionShort = "SNMP agent, that sends an SMS if it is queried.";
			AI.ServiceGroup = "SNMP network monitoring and SMS notifications";
			AI.LicenceName = "SNA";
			return AI;
	}

		

		
		private void RegisterMenuItems() {
			SmsServer.RegisterMenuItem("SNMP Agent settings", true, true);
		}
		
		/// <summary>
		/// Any other menu item gets an empty string.
		/// </summary>
		public override object OnMenuItemClick(string menuItemName) {
			if (menuItemName == "SNMP Agent settings") {
				return GetFormWithSettings();
			}
			return ("");
		}

		public override object OnFormPost(Hashtable postData, string menuItemName) {
			if (menuItemName == "SNMP Agent settings") {
				SmsServer.SaveForm(ConfigFormName, this.configFileName, postData);
				this.SetConfigData(postData);
				// Restarting makes a changed port take effect, since stopListening closes the old
				// socket before a new thread binds.
				this.startListening();
				return GetFormWithSettings();
			}
			return ("");
		}

		/// <summary>
		/// Returns the current values plus a formName entry naming the form, so the host can show
		/// the settings dialog filled in.
		/// </summary>
		public Hashtable GetFormWithSettings()
		{
			Hashtable configData = GetConfigData();
			configData.Add("formName", ConfigFormName);
			return configData;
		}

		
		private void stopListening()
		{
			try {
				// With no thread started yet there is nothing to stop, and only the Ok message is
				// logged.
				if (this.listeningThread != null) {
					// The socket is closed before the abort so that a ReceiveFrom blocked in the
					// listener thread is released; Join then waits at most 100 ms.
					this.ozAgentSocket.Close(100);
					this.listeningThread.Abort();
					this.listeningThread.Join(100);
				}
				Log("stopListening: Ok");
				
			}
			catch (Exception e)
			{
				Log("Exception @ stopListening(): " + e.Message);
				LogLow("StackTrace @ stopListening(): " + e.StackTrace);
			}
		}

		/// <summary>
		/// Stopping the listener on shutdown releases the UDP port.
		/// </summary>
		public override void OnShutdown()
		{
			Log("Shutdown");
			stopListening();
		}
		
		private void startListening()
		{
			try
			{
				// A previous listener is stopped first so its socket releases the port before the
				// new thread binds it.
				this.stopListening();
				Log("startListening on port " + this.snmpAgentPort);
				this.listeningThread = new System.Threading.Thread(new System.Threading.ThreadStart(listening));
				this.listeningThread.Start();
			} catch (Exception e) {
				Log("Exception @ startListening(): " + e.Message);
				LogLow("StackTrace @ startListening(): " + e.StackTrace);
			}
		}
		
		/// <summary>
		/// Runs on the listener thread until an error escapes the loop: a failure in socket
		/// creation, Bind or ReceiveFrom, including the socket being closed, ends the thread after
		/// logging.
		/// </summary>
		private void listening() {
			Log("listening");
			try {
				this.ozAgentSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
				                                            System.Net.Sockets.SocketType.Dgram,
				                                            System.Net.Sockets.ProtocolType.Udp);
				System.Net.IPEndPoint ipep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, this.snmpAgentPort);
				this.ozAgentSocket.Bind(ipep);
				
				while (true)
				{
					
					// ReceiveFrom replaces ep with the sender's address, which SendTo then uses as
					// the reply target.
					System.Net.EndPoint ep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, this.snmpAgentPort);
					Log("Waiting for data.");
					byte[] buffer = new byte[65535];
					int received = ozAgentSocket.ReceiveFrom(buffer, ref ep);
					Log("Message received.");
					// Copies only the received bytes, so a 43-byte datagram yields a 43-byte
					// packet and the parser never sees the buffer's zero tail.
					byte[] packet = new byte[received];
					for (int i = 0; i < received; i++) {
						packet[i] = buffer[i];
					}

					// Errors for one packet, including SendTo throwing when parseMessage returned
					// null, are logged here and the loop goes on to the next datagram.
					try {
						Log("Parsing.");
						byte[] response = parseMessage(packet);
						this.ozAgentSocket.SendTo(response, ep);
					} catch (Exception er) {
						Log("Exception @ listening(): " + er.Message);
						LogLow("StackTrace @ listening(): " + er.StackTrace);
					}
				}
			} catch (Exception e) {
				Log("Exception @ listening(): " + e.Message);
				LogLow("StackTrace @ listening(): " + e.StackTrace);
			}
		}

		/// <summary>
		/// Formats each byte as two upper-case hex digits plus a space, so {0x0A, 0xFF} gives "0A
		/// FF ".
		/// </summary>
		static String ToHex(IEnumerable<byte> pdata)
		{
			System.Text.StringBuilder data = new System.Text.StringBuilder();
			foreach (byte b in pdata)
			{
				data.Append(String.Format("{0:X2} ", b));
			}
			return(data.ToString());
		}
		
		/// <summary>
		/// Any decoding error, such as a malformed packet or an element of an unexpected type in a
		/// cast, is logged and null is returned.
		/// </summary>
		private byte[] parseMessage(byte[] pdata) {
			try {
				LogLow("Received: " + ToHex(pdata));
				
				// The parsed bytes form a sequence whose first element is the whole message;
				// within it, index 1 is compared to communityName and index 2 is the PDU, whose
				// index 3 is the variable-binding list.
				SnmpSequence full = (SnmpSequence) (new SnmpSequence(pdata).GetSnmpObjectAt(0));
				SnmpSequence pdu  = (SnmpSequence) full.GetSnmpObjectAt(2);
				SnmpSequence vbl  = (SnmpSequence) pdu .GetSnmpObjectAt(3);

				int    version    = (int   ) full.GetSnmpObjectAt(0).GetValue();
				string requestOid =  (full.GetSnmpObjectAt(1)).ToString();
				int    type       = (int   ) pdu .GetSnmpObjectAt(0).GetValue();
				int    requestId  = (int   ) pdu .GetSnmpObjectAt(1).GetValue();
				int    nonRepeate = (int   ) pdu .GetSnmpObjectAt(2).GetValue();
				// Only the first binding's OID selects the answer.
				string oid        = ((SnmpSequence) vbl.GetSnmpObjectAt(0)).GetSnmpObjectAt(0).ToString();
				
				
				
				LogLow("Request: " + full);

				Log("Incoming query: " + oid);


				// Only a matching community string lets a known OID get a value.
				if (requestOid.Equals(this.communityName)) {
					switch (oid) {
						case "1.3.6.1.4.1.33355":
							return sendResponse(full, "String");
						case "1.3.6.1.4.1.33355.1":
							return sendResponse(full, 11);
						default:
							Log("Unkown OID");
							// Re-tagging the PDU with 0xa2, the SNMP GetResponse tag, turns the
							// request itself into the reply, so the querying side gets its own
							// bindings back unchanged.
							pdu.SetType(0xa2);
							return (full.GetBerEncoding());
					}
				}

				// A community mismatch takes the same echo path as an unknown OID.
				Log("Unkown OID");
				pdu.SetType(0xa2);
				return (full.GetBerEncoding());
				
				
			} catch (Exception e) {
				Log("Exception @ parseMessage(): " + e.Message);
				LogLow("StackTrace @ parseMessage(): " + e.StackTrace);
			}
			return (null);
		}


		
		/// <summary>
		/// Wraps the text as an octet string for the shared builder; returns null if that fails.
		/// </summary>
		private byte[] sendResponse(SnmpSequence full, String value) {
			try
			{
				return sendResponse(full, new SnmpOctetString(value));
			}
			catch (Exception e)
			{
				Log("Exception @ sendResponse(string): " + e.Message);
				LogLow("StackTrace @ sendResponse(string): " + e.StackTrace);
			}
			return(null);
		}
		
		
		
		/// <summary>
		/// Wraps the number as an SNMP integer for the shared builder; returns null if that fails.
		/// </summary>
		private byte[] sendResponse(SnmpSequence full, int value) {
			try
			{
				return sendResponse(full, new SnmpInteger(value));
			}
			catch (Exception e)
			{
				Log("Exception @ sendResponse(int): " + e.Message);
				LogLow("StackTrace @ sendResponse(int): " + e.StackTrace);
			}
			return(null);
		}      
		
		/// <summary>
		/// Builds a fresh reply: version and community copied from the request, then a 0xa2 PDU
		/// holding requestId, two zero integers and a binding list with a single binding that pairs
		/// the request's first OID with value.
		/// </summary>
		private byte[] sendResponse(SnmpSequence full, SnmpObject value) {
			try {
				SnmpSequence pdu  = (SnmpSequence) full.GetSnmpObjectAt(2);
				SnmpSequence vbl  = (SnmpSequence) pdu .GetSnmpObjectAt(3);

				int    version    = (int   ) full.GetSnmpObjectAt(0).GetValue();
				string requestOid =  (full.GetSnmpObjectAt(1)).ToString();
				int    type       = (int   ) pdu .GetSnmpObjectAt(0).GetValue();
				int    requestId  = (int   ) pdu .GetSnmpObjectAt(0).GetValue();
				int    nonRepeate = (int   ) pdu .GetSnmpObjectAt(2).GetValue();
				string oid        = ((SnmpSequence) vbl.GetSnmpObjectAt(0)).GetSnmpObjectAt(0).ToString();
				

				SnmpSequence fullResponse = new SnmpSequence();
				SnmpSequence pduResponse  = new SnmpSequence(0xa2);
				SnmpSequence padVb        = new SnmpSequence();
				SnmpSequence vblResponse  = new SnmpSequence();
				
				fullResponse.AddSnmpObject(new SnmpInteger(version));
				fullResponse.AddSnmpObject(new SnmpOctetString(requestOid));
				fullResponse.AddSnmpObject(pduResponse);
				
				pduResponse.AddSnmpObject(new SnmpInteger(requestId));
				pduResponse.AddSnmpObject(new SnmpInteger(0));
				pduResponse.AddSnmpObject(new SnmpInteger(0));
				pduResponse.AddSnmpObject(vblResponse);
				
				vblResponse.AddSnmpObject(padVb);
				padVb.AddSnmpObject(new SnmpOid(oid));
				padVb.AddSnmpObject(value);
				
				LogLow("Response: " + fullResponse);
				
				// Builds a hex dump of the encoded reply for the communication log.
				System.Text.StringBuilder data = new System.Text.StringBuilder();
				for (int i = 0; i < fullResponse.GetBerEncoding().Length; i++)
				{
					data.Append(String.Format("{0:X2} ", fullResponse.GetBerEncoding()[i]));
				}
				LogLow("X:" + data + "\n");

				return(fullResponse.GetBerEncoding());
		
			} catch (Exception e) {
				Log("Exception @ parseMessage(): " + e.Message);
				LogLow("StackTrace @ parseMessage(): " + e.StackTrace);
			}
			return(null);
		}


		/// <summary>
		/// Logs only when message logging is enabled. A message over 200 characters is also logged
		/// in 200-character chunks before the whole text: for 450 characters, the loop logs chunks
		/// 0-199 and 200-399 and the final Substring logs the last 50; an exact multiple such as
		/// 400 ends with an empty chunk.
		/// </summary>
		private void Log(string message) {
			if (SmsServer.CanLogMsgs) {
				if (message.Length > 200) { // Length to avoid truncation
					for (int i=0; i < message.Length / 200; i++) {
						SmsServer.Log(message.Substring(i*200,200));
					}
					SmsServer.Log(message.Substring((message.Length / 200)*200,message.Length % 200));
				}
				SmsServer.Log(message);
			}
		} 
		/// <summary>
		/// Communication-level detail, gated separately by CanLogComm and never split into chunks.
		/// </summary>
		private void LogLow(string message) {
			if (SmsServer.CanLogComm) {
				SmsServer.Log(message);
			}
		}
/// <summary>
/// Maps null to an empty string; a value that is not a string makes the cast throw.
/// </summary>
private static string GetString(object o) {
			return (o == null) ? "" : (string) o;
		}
		
    }
	
}
