/*
 * Narrows the connection-down alarm to SMS network connections.
 */
using Ozeki;
using Ozeki.Common;
using Ozeki.Voice;
using Ozeki.OzE164;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Connection down", ShortName = "Any offline")]
	[OzA_Icon("OzIcon_business_and_people/030-cancel.svg")]
    [OzA_Description("The connection down event handler sends a message when an SMS connection goes down unexpectedly")]
	[DataContract(Name="OzAlarm_SMSConnectionDown", Namespace="Ozeki")]
	class OzAlarm_SMSConnectionDown : OzAlarm_ConnectionDown
	{
		/// <summary>
		/// A connection is monitored only when it implements IOzSMSNetConnection and its
		/// ConnectionMode is something other than None. Every other connection is ignored.
		/// </summary>
		protected override bool IsConnectionMonitored(OzC c)
		{
			if (!(c is IOzSMSNetConnection)) return false;
			if (c.ConnectionMode == OzConnectionMode.None) return false;
			return true;
		}
	}
}
