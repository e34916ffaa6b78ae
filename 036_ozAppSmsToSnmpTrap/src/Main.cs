/*
 * Forwards received SMS text messages as SNMP traps over UDP to a configured host. OnInit loads
 * saved settings from a text file in the server's config directory and registers a settings menu
 * item. The menu and form-post handlers pass those settings to and from the host as a Hashtable,
 * and GetConfigData and SetConfigData convert between the table's strings and the fields. Each
 * incoming SMS:TEXT message goes to SendTrapMessage, which picks the v1 or v2 builder from the
 * protocol-version string, BER-encodes the result and sends it as one datagram. The send path
 * reads the shared configuration fields, so settings posted through the form apply to the next
 * message received.
 */
namespace ozAppSmsToSnmpTrap
{
    using ozApplicationAPI;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows.Forms;

    public class Main : OzApplicationEventsImpl
    {
        /// <summary>
        /// Both paths stay empty until OnInit runs, and OnFormPost saves to configFileName, so
        /// saving depends on OnInit having been called first.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";
        private const string ConfigFormName = "ozAppSmsToSnmpTrap.ConfigForm";
        /// <summary>
        /// Stays 0 until settings load. It fills the generic-trap integer of the v1 PDU and chooses
        /// the trap OID in the v2 builder.
        /// </summary>
        private int gtc;
        private string snmpTrapHost = "127.0.0.1";
        /// <summary>
        /// 0xa2 is 162, the usual SNMP trap port, and SetConfigData falls back to it when the
        /// stored port does not parse.
        /// </summary>
        private int snmpTrapPort = 0xa2;
        private string snmpProtocolVersion = "v1";
        private string communityName = "public";
        /// <summary>
        /// Only the exact string "v1" gives 0. Any other value, including the "" that a missing
        /// setting produces, gives 1 and so selects the v2 builder.
        /// </summary>
        private int SnmpProtocolVersionInt
        {
            get
            {
                return ((this.snmpProtocolVersion != "v1") ? 1 : 0);
            }
        }

        /// <summary>
        /// Keys are the form control names. Numbers are written with the invariant culture, and
        /// flags are written as "on"/"off" to match String2Bool when the form posts them back.
        /// </summary>
        private System.Collections.Hashtable GetConfigData()
        {
            System.Collections.Hashtable configData = new System.Collections.Hashtable();
            configData.Add("tbSnmpTrapHost", this.snmpTrapHost);
            configData.Add("tbSnmpTrapPort", this.snmpTrapPort.ToString(CultureInfo.InvariantCulture));
            configData.Add("cbSnmpProtocolVersion", this.snmpProtocolVersion);
            configData.Add("tbCommunityName", this.communityName);
            configData.Add("tbGtc", this.gtc.ToString(CultureInfo.InvariantCulture));
            configData.Add("tbStc", this.stc.ToString(CultureInfo.InvariantCulture));
            configData.Add("tbTrapOid", this.trapOid);
            configData.Add("chbSendSms1", Bool2String(this.sendSms1));
            configData.Add("chbSendSms2", Bool2String(this.sendSms2));
            configData.Add("chbSendSms3", Bool2String(this.sendSms3));
            configData.Add("tbSenderOid", this.senderOid);
            configData.Add("tbDataOid", this.dataOid);
            configData.Add("tbOtherOid", this.otherOid);
            configData.Add("tbOtherText", this.otherText);
            return configData;
        }

        /// <summary>
        /// Each call builds a fresh table, so adding formName cannot collide with an earlier call.
        /// The added entry names the form the host should render with these values.
        /// </summary>
        public System.Collections.Hashtable GetFormWithSettings()
        {
            System.Collections.Hashtable hashtable = this.GetConfigData();
            hashtable.Add("formName", "ozAppSmsToSnmpTrap.ConfigForm");
            return hashtable;
        }

        /// <summary>
        /// General and ServicePeriod are hidden, while Logging, Advanced and any unrecognised tab
        /// name are shown.
        /// </summary>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            switch (tabName)
            {
                case "General":
                    return false;

                case "ServicePeriod":
                    return false;

                case "Logging":
                    return true;

                case "Advanced":
                    return true;
            }
            return true;
        }

        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription { ServiceName = "SNMP agent - initiates SNMP trap if SMS is recieved", ServiceIcon80X56 = "snmpsms2trap.gif", ServiceDescription = "This is an SNMP agent. If it receives an SMS message, it can forward it as an SNMP trap event to an SNMP monitoring server.", ServiceDescriptionShort = "SMS to SNMP trap.", ServiceGroup = "SNMP network monitoring and SMS notifications", LicenceName = "SST" };
        }

        /// <summary>
        /// Raw posted data is saved to the file before it is applied. The returned table is rebuilt
        /// from the fields, so the form shows values as parsed: a posted port of "abc" comes back
        /// as 162. Any other menu name gets "".
        /// </summary>
        public override object OnFormPost(System.Collections.Hashtable postData, string menuItemName)
        {
            if (menuItemName == "SMS to SNMP Trap settings")
            {
                SmsServer.SaveForm("ozAppSmsToSnmpTrap.ConfigForm", this.configFileName, postData);
                this.SetConfigData(postData);
                return this.GetFormWithSettings();
            }
            return "";
        }

        /// <summary>
        /// Only the settings item is registered, so every other name returns an empty string.
        /// </summary>
        public override object OnMenuItemClick(string menuItemName)
        {
            if (menuItemName == "SMS to SNMP Trap settings")
            {
                return this.GetFormWithSettings();
            }
            return "";
        }

        /// <summary>
        /// Every message is logged, but only SMS:TEXT messages are forwarded. Errors are logged,
        /// and the method returns true in every case, failure included.
        /// </summary>
        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            try
            {
                this.Log(string.Format("Received message:: id: {0} | type: {1} | data: {2} | operator: {3} | received time: {4} | received: {5} | sender: {6} | sent time: {7}", new object[] { sms.MessageId, sms.MessageType, sms.MessageData, sms.OperatorNames, sms.ReceivedTime, sms.Receiver, sms.Sender, sms.SentTime }));
                if (sms.MessageType.Equals("SMS:TEXT"))
                {
                    // The sender and text are always passed, but the builders put them into the
                    // trap only when sendSms1 or sendSms2 is set.
                    this.SendTrapMessage(sms.Sender, sms.MessageData, this.SnmpProtocolVersionInt);
                }
            }
            catch (Exception exception)
            {
                this.Log("Exception @ onMessageReceived(): " + exception.Message);
                this.LogLow("StackTrace @ onMessageReceived(): " + exception.StackTrace);
            }
            return true;
        }

        public override void OnInit()
        {
            this.configDir = SmsServer.GetConfigDir();
            this.configFileName = this.configDir + Path.DirectorySeparatorChar + "smstosnmptrap.txt";
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.configFileName);
            if (fileInfo.Exists)
            {
                System.Collections.Hashtable hashtable;
                SmsServer.LoadForm("ozAppSmsToSnmpTrap.ConfigForm", this.configFileName, out hashtable);
                this.SetConfigData(hashtable);
            }
            this.RegisterMenuItems();
        }

        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("SMS to SNMP Trap settings", true, true);
        }

        /// <summary>
        /// Any exception here is caught and logged, including a DNS failure, an empty address list
        /// or a socket error. In that case the trap is not sent, and nothing reaches
        /// OnMessageReceived.
        /// </summary>
        private void SendTrapMessage(string sender, string message, int version)
        {
            try
            {
                OzSnmpLibrary.SnmpSequence sequence;
                if (version == 0)
                {
                    sequence = this.SendTrapMessageV1(sender, message);
                }
                else
                {
                    sequence = this.SendTrapMessageV2(sender, message);
                }
                // The socket takes the family of the first address resolved for the host. The receive
                // timeout of 5000 ms has no effect here because nothing is received.
                IPAddress address = Dns.GetHostEntry(this.snmpTrapHost).AddressList[0];
                Socket socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 0x1388);
                IPEndPoint to = new IPEndPoint(address, Convert.ToInt32(this.snmpTrapPort));
                // The length argument comes from a separate encoding call, and the datagram
                // carries the whole encoding.
                socket.SendTo(sequence.GetBerEncoding(), sequence.GetBerEncoding().Length, SocketFlags.None, to);
                this.LogLow(string.Format("Send: {0}", sequence));
            }
            catch (Exception exception)
            {
                this.Log("Exception @ sendTrapMessage(): " + exception.Message);
                this.LogLow("StackTrace @ sendTrapMessage(): " + exception.StackTrace);
            }
        }

        /// <summary>
        /// The outer sequence holds version 0, the community and a PDU tagged 0xa4. That PDU holds
        /// the enterprise OID (trapOid), agent address, gtc, stc, timestamp and binding list. If an
        /// exception is thrown partway, it is logged and the partly built sequence is returned, and
        /// SendTrapMessage still sends it.
        /// </summary>
        private OzSnmpLibrary.SnmpSequence SendTrapMessageV1(string sender, string message)
        {
            OzSnmpLibrary.SnmpSequence sequence = new OzSnmpLibrary.SnmpSequence();
            try
            {
                OzSnmpLibrary.SnmpSequence varBindList = new OzSnmpLibrary.SnmpSequence();
                OzSnmpLibrary.SnmpInteger snmpVersion = new OzSnmpLibrary.SnmpInteger(0);
                OzSnmpLibrary.SnmpOctetString community = new OzSnmpLibrary.SnmpOctetString(this.communityName);
                OzSnmpLibrary.SnmpSequence trapPdu = new OzSnmpLibrary.SnmpSequence(0xa4);
                OzSnmpLibrary.SnmpOid oid = new OzSnmpLibrary.SnmpOid(this.trapOid);
                // The agent address is the first address resolved for the local host name.
                OzSnmpLibrary.SnmpIpAddress address = new OzSnmpLibrary.SnmpIpAddress(Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString());
                // The timestamp is the wall-clock time as hour*100+minute: 14:35 gives 1435, and
                // the value restarts each day.
                OzSnmpLibrary.SnmpTimeTicks ticks = new OzSnmpLibrary.SnmpTimeTicks((DateTime.Now.Hour * 100) + DateTime.Now.Minute);
                OzSnmpLibrary.SnmpInteger genericTrap = new OzSnmpLibrary.SnmpInteger(this.gtc);
                OzSnmpLibrary.SnmpInteger specificTrap = new OzSnmpLibrary.SnmpInteger(this.stc);
                sequence.AddSnmpObject(snmpVersion);
                sequence.AddSnmpObject(community);
                sequence.AddSnmpObject(trapPdu);
                trapPdu.AddSnmpObject(oid);
                trapPdu.AddSnmpObject(address);
                trapPdu.AddSnmpObject(genericTrap);
                trapPdu.AddSnmpObject(specificTrap);
                trapPdu.AddSnmpObject(ticks);
                trapPdu.AddSnmpObject(varBindList);
                // Each enabled flag appends one (OID, octet string) pair in the fixed order
                // sender, text, other. With all three flags off, the binding list is empty.
                if (this.sendSms1)
                {
                    OzSnmpLibrary.SnmpSequence senderBinding = new OzSnmpLibrary.SnmpSequence();
                    senderBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.senderOid));
                    senderBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(sender));
                    varBindList.AddSnmpObject(senderBinding);
                }
                if (this.sendSms2)
                {
                    OzSnmpLibrary.SnmpSequence textBinding = new OzSnmpLibrary.SnmpSequence();
                    textBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.dataOid));
                    textBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(message));
                    varBindList.AddSnmpObject(textBinding);
                }
                if (this.sendSms3)
                {
                    OzSnmpLibrary.SnmpSequence otherTextBinding = new OzSnmpLibrary.SnmpSequence();
                    otherTextBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.otherOid));
                    // otherText is a fixed configured string, so it is the same in every trap.
                    otherTextBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(this.otherText));
                    varBindList.AddSnmpObject(otherTextBinding);
                }
            }
            catch (Exception exception)
            {
                this.Log("Exception @ sendTrapMessageV1(): " + exception.Message);
                this.LogLow("StackTrace @ sendTrapMessageV1(): " + exception.StackTrace);
            }
            return sequence;
        }

        /// <summary>
        /// This builds a message with version integer 1 (SNMPv2c) and PDU tag 0xa7. The PDU carries
        /// request-id (the clock value), error-status 0, error-index 0 and then the binding list,
        /// which starts with sysUpTime.0 and snmpTrapOID.0 (RFC 3416). The trap OID comes from the
        /// v1 fields as RFC 3584 maps them: enterprise.0.specific for code 6, otherwise
        /// snmpTraps.(generic+1). Failures are handled as in the v1 builder.
        /// </summary>
        private OzSnmpLibrary.SnmpSequence SendTrapMessageV2(string sender, string message)
        {
            OzSnmpLibrary.SnmpSequence sequence = new OzSnmpLibrary.SnmpSequence();
            try
            {
                OzSnmpLibrary.SnmpSequence varBindList = new OzSnmpLibrary.SnmpSequence();
                OzSnmpLibrary.SnmpSequence upTimeBinding = new OzSnmpLibrary.SnmpSequence();
                OzSnmpLibrary.SnmpSequence trapOidBinding = new OzSnmpLibrary.SnmpSequence();
                OzSnmpLibrary.SnmpInteger snmpVersion = new OzSnmpLibrary.SnmpInteger(1);
                OzSnmpLibrary.SnmpOctetString community = new OzSnmpLibrary.SnmpOctetString(this.communityName);
                OzSnmpLibrary.SnmpSequence trapPdu = new OzSnmpLibrary.SnmpSequence(0xa7);
                // The request-id uses the same clock value, so two traps sent within the same
                // minute carry the same id.
                OzSnmpLibrary.SnmpInteger requestId = new OzSnmpLibrary.SnmpInteger((DateTime.Now.Hour * 100) + DateTime.Now.Minute);
                OzSnmpLibrary.SnmpInteger errorStatus = new OzSnmpLibrary.SnmpInteger(0);
                OzSnmpLibrary.SnmpInteger errorIndex = new OzSnmpLibrary.SnmpInteger(0);
                sequence.AddSnmpObject(snmpVersion);
                sequence.AddSnmpObject(community);
                sequence.AddSnmpObject(trapPdu);
                trapPdu.AddSnmpObject(requestId);
                trapPdu.AddSnmpObject(errorStatus);
                trapPdu.AddSnmpObject(errorIndex);
                trapPdu.AddSnmpObject(varBindList);
                upTimeBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid("1.3.6.1.2.1.1.3.0"));
                upTimeBinding.AddSnmpObject(new OzSnmpLibrary.SnmpTimeTicks((DateTime.Now.Hour * 100) + DateTime.Now.Minute));
                varBindList.AddSnmpObject(upTimeBinding);
                trapOidBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid("1.3.6.1.6.3.1.1.4.1.0"));
                // With gtc 6, stc 3 and trapOid "E", the value is "E.0.3". With gtc 2, it is
                // "1.3.6.1.6.3.1.1.5.3".
                trapOidBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.gtc == 6 ? this.trapOid + ".0." + this.stc : "1.3.6.1.6.3.1.1.5." + (this.gtc + 1)));
                varBindList.AddSnmpObject(trapOidBinding);
                if (this.sendSms1)
                {
                    OzSnmpLibrary.SnmpSequence senderBinding = new OzSnmpLibrary.SnmpSequence();
                    senderBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.senderOid));
                    senderBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(sender));
                    varBindList.AddSnmpObject(senderBinding);
                }
                if (this.sendSms2)
                {
                    OzSnmpLibrary.SnmpSequence textBinding = new OzSnmpLibrary.SnmpSequence();
                    textBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.dataOid));
                    textBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(message));
                    varBindList.AddSnmpObject(textBinding);
                }
                if (this.sendSms3)
                {
                    OzSnmpLibrary.SnmpSequence otherTextBinding = new OzSnmpLibrary.SnmpSequence();
                    otherTextBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOid(this.otherOid));
                    otherTextBinding.AddSnmpObject(new OzSnmpLibrary.SnmpOctetString(this.otherText));
                    varBindList.AddSnmpObject(otherTextBinding);
                }
            }
            catch (Exception exception)
            {
                this.Log("Exception @ sendTrapMessageV2(): " + exception.Message);
                this.LogLow("StackTrace @ sendTrapMessageV2(): " + exception.StackTrace);
            }
            return sequence;
        }

        /// <summary>
        /// Lookups use the upper-cased control names. A missing entry reads as "" through
        /// GetString, so strings become "", numbers fall back to their defaults (port 162, codes
        /// 0), flags turn off, and a version of "" selects the v2 builder. A non-string value
        /// throws InvalidCastException out of this method.
        /// </summary>
        private void SetConfigData(System.Collections.Hashtable configData)
        {
            this.snmpTrapHost = GetString(configData["tbSnmpTrapHost".ToUpper()]);
            this.snmpTrapPort = String2Int(GetString(configData["tbSnmpTrapPort".ToUpper()]), 0xa2);
            this.snmpProtocolVersion = GetString(configData["cbSnmpProtocolVersion".ToUpper()]);
            this.communityName = GetString(configData["tbCommunityName".ToUpper()]);
            this.gtc = String2Int(GetString(configData["tbGtc".ToUpper()]), 0);
            this.stc = String2Int(GetString(configData["tbStc".ToUpper()]), 0);
            this.trapOid = GetString(configData["tbTrapOid".ToUpper()]);
            this.sendSms1 = String2Bool(GetString(configData["chbSendSms1".ToUpper()]));
            this.sendSms2 = String2Bool(GetString(configData["chbSendSms2".ToUpper()]));
            this.sendSms3 = String2Bool(GetString(configData["chbSendSms3".ToUpper()]));
            this.senderOid = GetString(configData["tbSenderOid".ToUpper()]);
            this.dataOid = GetString(configData["tbDataOid".ToUpper()]);
            this.otherOid = GetString(configData["tbOtherOid".ToUpper()]);
            this.otherText = GetString(configData["tbOtherText".ToUpper()]);
        }

        /// <summary>
        /// Gated by CanLogMsgs. It is used for received messages and exception messages.
        /// </summary>
        private void Log(string message)
        {
            if (SmsServer.CanLogMsgs)
            {
                SmsServer.Log(message);
            }
        }

        /// <summary>
        /// Writes to the same SmsServer.Log but is gated by CanLogComm instead. Stack traces and
        /// the sent sequence go through it.
        /// </summary>
        private void LogLow(string message)
        {
            if (SmsServer.CanLogComm)
            {
                SmsServer.Log(message);
            }
        }

        /// <summary>
        /// int.Parse uses the current culture and throws on empty, non-numeric or out-of-range
        /// text, and each of those cases returns def. For example, "99999999999" overflows and
        /// yields def.
        /// </summary>
        private static int String2Int(string s, int def)
        {
            try
            {
                return int.Parse(GetString(s));
            }
            catch
            {
                return def;
            }
        }

        /// <summary>
        /// "on"/"off" round-trips through String2Bool.
        /// </summary>
        private static string Bool2String(bool b)
        {
            if (!b)
            {
                return "off";
            }
            return "on";
        }

        /// <summary>
        /// Only the exact lowercase "on" is true, so "ON", "true" and "" all read as off.
        /// </summary>
        private static bool String2Bool(string s)
        {
            return (s == "on");
        }

        /// <summary>
        /// Null becomes "", while a non-null value that is not a string throws InvalidCastException
        /// from the cast.
        /// </summary>
        private static string GetString(object o)
        {
            return (((string)o) ?? "");
        }
        /// <summary>
        /// Stays 0 until settings load. It fills the specific-trap integer in v1 and forms the OID
        /// suffix in v2 when gtc is 6.
        /// </summary>
        private int stc;
        /// <summary>
        /// Serves as the enterprise OID in v1 and the base of the v2 trap OID when gtc is 6. It
        /// stays null until settings load.
        /// </summary>
        private string trapOid;
        /// <summary>
        /// The three flags choose which of the sender, text and other bindings both builders
        /// append.
        /// </summary>
        private bool sendSms1;
        private bool sendSms2;
        private bool sendSms3;
        /// <summary>
        /// The OIDs paired with the sender, message text and otherText bindings. Like the other
        /// string settings, they are null until SetConfigData runs and never null afterwards.
        /// </summary>
        private string senderOid;
        private string dataOid;
        private string otherOid;
        private string otherText;
    }
}
