/*
 * Message with no payload beyond its command; at 30 seconds it has the shortest validity period
 * among these messages.
 */
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("PDU_U2U_Null")]
	[DataContract(Name = "OzPDU_U2U_Null", Namespace = "Ozeki")]

	public class OzPDU_U2U_Null : OzPDU_U2U
	{
		public const string CommandID = "a25b172e-6002-4282-8dae-84fc2b29db36";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}


		public OzPDU_U2U_Null()
		{
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 30;
		}
	}
}
