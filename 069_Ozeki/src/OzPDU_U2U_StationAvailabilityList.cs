/*
 * Message listing station strings; the constructor keeps a reference to the caller's array, so
 * later changes the caller makes to that array show in the message.
 */
using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationAvailabilityList")]
	[DataContract(Name = "OzPDU_U2U_StationAvailabilityList", Namespace = "Ozeki")]

	public class OzPDU_U2U_StationAvailabilityList : OzPDU_U2U
	{
		public const string CommandID = "bb89d859-0364-4db7-bcb6-0b6800948e57";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		// property names have to match output 
		[DataMember]
		public String[] Stations;

		public OzPDU_U2U_StationAvailabilityList()
		{
		}

		public OzPDU_U2U_StationAvailabilityList(String[] stations)
		{
			this.Stations = stations;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		public override string ToString()
		{
			// Expects Stations to be set; the parameterless constructor leaves it null.
			return base.ToString()+"; "+Stations.Length.ToString()+" stations online";
		}
	}
}
