/*
 * Serializable settings for measuring-device connections: whether readings are forwarded as
 * messages, in which format, whether to connect on startup, and the minimum seconds between
 * messages. The constructor sets forwarding off, an empty outgoing address and a 5-second gap.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_C_MeasureDevice", Namespace = nameof(Ozeki))]
    public class OzConf_C_MeasureDevice : OzConf_C_Chat
    {
        #region Data Fields

        /// <summary>
        /// Ozeki sends "lat;lng;alt;sats", NMEA sends the raw sentence text; GPS (the modem GPS's fixed mode)
        /// sends as Ozeki does.
        /// </summary>
        public enum MessageType
        {
            [OzA_NiceTypeName("Ozeki format")]
            Ozeki,
            [OzA_NiceTypeName("NMEA format")]
            NMEA,
            [OzA_NiceTypeName("GPS format")]
            GPS
        };

        #endregion

        /// <summary>
        /// Read by SendPosition as the first gate. OzC_GPSBase also sets it true when a
        /// subscription is added.
        /// </summary>
        [DataMember]
        [OzA_Form("ForwardEveryMessage", Type = typeof(OzGPC_CheckBox), Description = "You may forward the measured data to your applications as messages.", Popup = "If you enable this option it will generate a lot of traffic.", Label = "", After = "Forward GPS data as messages", LabelPosition = OzA.LabelPosition.Before, GroupBox = "Message forwarding", TabPage = "General")]
        public bool EnableUnconditionalForward
        { get; set; }

        /// <summary>
        /// Left unset, it holds the enum's zero value, which is Ozeki, the first member.
        /// </summary>
        [DataMember]
        [OzA_Form("MsgType", Type = typeof(OzGPC_ComboBox_Enum<MessageType>), Label = "Mode", GroupBox = "Message forwarding", TabPage = "General", Description = "Select the message format to use. This can be the standard Ozeki format, or you may use the native, unprocessed GPS format.", Popup = "We recommend your to choose the <b>Ozeki format<b>. It offers the stadardized data, that will always return GPS position the same way regardless of the receiver.")]
        public virtual MessageType MsgType
        { get; set; }

        /// <summary>
        /// Overridden to attach form attributes. The subscription handler in OzC_GPSBase sets it
        /// true.
        /// </summary>
        [DataMember]
        [OzA_Form("ConnectOnStartup", Type = typeof(OzGPC_CheckBox), Description = "You can configure a default connection state for this device.", Popup = "If you enable this option this connection will go into connected state automatically, when the system is started.", Label = "", After = "Connect on startup", LabelPosition = OzA.LabelPosition.Before, GroupBox = "Startup", TabPage = "Advanced", GroupBoxHidden = true)]
        public override bool ConnectOnStartup
        {
            get;
            set;
        }

        /// <summary>
        /// Used by SendGPSData as seconds. With 0, only a send at the same instant as the previous
        /// one is dropped.
        /// </summary>
        [DataMember]
        [OzA_Form("MaxRate", TabPage = "Advanced", Description = "In order not to flood the system with too many messages, you can set a minimum delay, between data readings.", Label = "Min delay", GroupBox = "Readings", After = "seconds", GroupBoxHidden = true)]
        public int MaxRate { get; set; }

        #region constructors
        public OzConf_C_MeasureDevice()
        {
            EnableUnconditionalForward = false;
            ToAddressOutgoing = "";
            MaxRate = 5;
        }
        #endregion constructors
    }

}
