/*
 * Message that reports one station's ID, connection state and public key. The connection state
 * travels as one of two strings, and the static helpers map between those strings and
 * OzConnectionState.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationAvailability")]
	[DataContract(Name = "OzPDU_U2U_StationAvailability", Namespace = "Ozeki")]

	public class OzPDU_U2U_StationAvailability : OzPDU_U2U
	{
		public const string CommandID = "71b91760-a6bf-4798-a9f9-8949feed60c0";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		[DataMember]
		public String StationID;

		[DataMember]
		public String RSAPublickKey;

		public const string CONNECTIONSTATE_Disconnected = "Disconnected";
		public const string CONNECTIONSTATE_Connected = "Connected";

		[DataMember]
		public string ConnectionState;

		public OzPDU_U2U_StationAvailability()
		{}
		
		/// <summary>
		/// The state is converted to text here, so a message built this way always holds one of the
		/// two constants.
		/// </summary>
		public OzPDU_U2U_StationAvailability(String station_id, OzConnectionState connectionState, string publicKey)
		{
			this.StationID = station_id;
			this.ConnectionState = ConnectionStateToString(connectionState);
			this.RSAPublickKey = publicKey;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		public static String ConnectionStateToString(OzConnectionState availability)
		{
			// Any state other than Connected is sent as "Disconnected".
			if ( availability == OzConnectionState.Connected)
				return CONNECTIONSTATE_Connected;
			else
				return CONNECTIONSTATE_Disconnected;
		}

		public static OzConnectionState ConnectionStateFromString(String availability)
		{
			// Example: "Connected" yields Connected, while "connected", null or any other text
			// yields Disconnected.
			if ( availability == CONNECTIONSTATE_Connected)
				return OzConnectionState.Connected;
			else
				return OzConnectionState.Disconnected;
		}

		public override string ToString()
		{
			return base.ToString()+"; "+StationID+"; "+ConnectionState;
		}
	}
}
