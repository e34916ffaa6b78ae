/*
 * Persisted record of one Contact ID alarm notification, holding creation time, caller ID and the
 * notification arguments, each shown as a list column.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Ozeki;
using Ozeki.Media;
using Ozeki.VoIP;
using Ozeki.Network;
using Ozeki.UI;

namespace Ozeki
{
	[OzA_NiceTypeName("Contact ID alarm notification")]
	[OzA_Icon("computer-pc.svg")]
	[OzA_Description("This is a contact ID alarm notification")]
	[DataContract(Name = "OzContactIDAlarmNotification", Namespace = "Ozeki")]
	public class OzContactIDAlarmNotification
		: OzManagedItem
	{
		[DataMember]
		[OzA_List("Created")]
		public DateTime Created { get; set; }

		[DataMember]
		[OzA_List("CallerID")]
		public string CallerID { get; set; }

		[DataMember]
		[OzA_List("Message")]
        public ContactIdNotificationEventArg Message { get; set; }

		/// <summary>
		/// Created is stamped with OzDateTime.Now when the object is constructed.
		/// </summary>
		public OzContactIDAlarmNotification()
		{
			Created = OzDateTime.Now;
		}
	}
}
