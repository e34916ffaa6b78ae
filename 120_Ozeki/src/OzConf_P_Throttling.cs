/*
 * Holds the serializable throttling settings for a connection: a flag that turns the limit on and
 * a maximum rate in messages per minute, both shown on the "Advanced" form tab. Every constructor
 * goes through init, so a fresh instance has the limit off and MaxSpeed at 10000. ToString reports
 * only MaxSpeed, whether or not the limit is on.
 */
using System;
using System.Linq;
using System.Text;
using Ozeki;

namespace Ozeki
{
	[System.Runtime.Serialization.DataContract(Name = "OzConf_P_Throttling", Namespace = "Ozeki")]
	public class OzConf_P_Throttling : OzConf_P
	{

		[System.Runtime.Serialization.DataMember]
		[OzA_Form("LimitSpeed", Label = "", After = "Limit speed", LabelPosition = OzA.LabelPosition.Before_middle_right, GroupBoxHidden = true, GroupBox = "Speed limit", TabPage = "Advanced", Type = typeof(OzGPC_CheckBox), Popup = "Throttling keeps event time slots between messages. This requires the messages passing through at variable rate to be buffered. You may increase the buffer size if the source rate is varying greatly.", Description = "In this groupbox you may setup a speed limit for this connection. Please fill in the following input fields." )]
		public bool LimitSpeed { get; set; }


		/// <summary>
		/// OzP_Throttling treats a value below 1 as no limit even when LimitSpeed is set.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[OzA_Validator(typeof(TransferSpeedValidator))]
		[OzA_Form("MaxSpeed", Label = "Speed (MPM)", GroupBoxHidden = true, GroupBox = "Speed limit", TabPage = "Advanced", Popup = "MPM = Messages per minute. Please leave this field empty, if you do not want to limit the speed.")]
		public int MaxSpeed { get; set; }

		private void init(bool limitSpeed = false, int pduTransferSpeed = 10000)
		{
			this.LimitSpeed = limitSpeed;
			this.MaxSpeed = pduTransferSpeed;
		}

        public OzConf_P_Throttling() : base("PDUThrottling")
        {
           init();
        }
        public OzConf_P_Throttling(string name) : base(name)
        {
            init();
        }         

        /// <summary>
        /// The base name embeds the speed, so passing 600 names the settings "Speed limit (MPM):
        /// 600".
        /// </summary>
        public OzConf_P_Throttling(bool limitSpeed, int pduTransferSpeed) : base("Speed limit (MPM): " + pduTransferSpeed)
        {
            init(limitSpeed, pduTransferSpeed);
        }


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
            sb.Append("Speed limit (MPM): ").Append(MaxSpeed);
			return sb.ToString();
		}
	}
}
