/*
 * Defines the PDUs that one station exchanges with another over a link. These are the welcome
 * handshake with its accept, reject and duplicate answers, keepalives with their acks, and data
 * PDUs that carry upper-layer payloads. Each class returns its own CommandID constant from
 * Command, so the classes can be told apart by Command. Answers derive from OzPDU_S2S_Response,
 * which names the answered PDU in ReferencedPduID and reports itself as an ack. A data PDU asks
 * for an ack and builds that ack itself in GetAck.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Acknowledges (or answers) the PDU named by ReferencedPduID.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_Response", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_Response")]
	public class OzPDU_S2S_Response : OzPDU_S2S
	{
		/// <summary>
		/// new hides the base class's CommandID. Each class declares its own value, and two classes
		/// sharing one value could not be told apart by Command.
		/// </summary>
		public new const string CommandID = "5b0f6d2e-3c61-4d8e-9a57-0e2f4c1b7a90";

		[DataMember]
		public string ReferencedPduID;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_Response()
		{
		}

		public OzPDU_S2S_Response(string pduid)
		{
			this.ReferencedPduID = pduid;
		}

		/// <summary>
		/// Every answer class below inherits this, so welcome accepts, rejects, duplicates and
		/// keepalive acks all report themselves as acks.
		/// </summary>
		public override bool IsAck()
		{
			return true;
		}

		/// <summary>
		/// Every answer class below inherits this period. Data does not override it and keeps the
		/// base class's period.
		/// </summary>
		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min
		}
	}

	/// <summary>
	/// Carries the data of the layers above (an encoded user-to-user PDU) to the remote station.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_Data", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_Data")]
	public class OzPDU_S2S_Data : OzPDU_S2S
	{
		public new const string CommandID = "d3f9a7c4-6b1e-4f0a-8c2d-71e5b9a04f36";

		[DataMember]
		public string Data;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_Data()
		{
		}

		/// <summary>
		/// Sets both ends of the route; the ack that GetAck builds swaps them.
		/// </summary>
		public OzPDU_S2S_Data(string from, string to, string data)
		{
			this.FromStation = from;
			this.ToStation = to;
			this.Data = data;
		}

		public override bool IsAckRequest()
		{
			return true;
		}

		/// <summary>
		/// Carries this PDU's ID as ReferencedPduID, so the ack can be matched to the data it
		/// answers. The ack comes from the local station and goes back to FromStation.
		/// </summary>
		public override OzPDU_S2S_Response GetAck()
		{
			return new OzPDU_S2S_DataAck(ID)
			{
				FromStation = OzFeatureMyComputer.StationID,
				ToStation = FromStation
			};
		}

		public override string ToString()
		{
			// Null and empty data both take the short branch. Otherwise only the front of Data is
			// appended, with 20 passed as the length to GetFrontWithDots, so a large payload stays
			// out of the text.
			if (!string.IsNullOrEmpty(Data))
			{
				return base.ToString() + "; " + CyneTraStrings.GetFrontWithDots(Data, 20);
			}
			return base.ToString() + "; ";
		}
	}

	/// <summary>
	/// The first PDU on a new link: the sender tells its station ID, version and link priority.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_Welcome", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_Welcome")]
	public class OzPDU_S2S_Welcome : OzPDU_S2S
	{
		public new const string CommandID = "2c7e91b4-0d5a-4e36-b8f1-9a4d6c3e2b15";

		[DataMember]
		public string MyStationID;

		[DataMember]
		public string ProtocolVersion;

		[DataMember]
		public int Priority;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_Welcome()
		{
		}

		/// <summary>
		/// Sets only the sending side: ToStation stays unset, and Priority stays 0 until the caller
		/// sets it.
		/// </summary>
		public OzPDU_S2S_Welcome(string myStationID)
		{
			this.MyStationID = myStationID;
			this.FromStation = myStationID;
			// The local master version goes out as text, so the receiver gets whatever that
			// version's ToString produces.
			this.ProtocolVersion = OzFeatureMyComputer.MasterVersion.ToString();
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min. handshake is not relevant for s&f
		}

		public override string ToString()
		{
			return base.ToString() + "; " + MyStationID;
		}
	}

	/// <summary>
	/// Accepts a welcome: the station ID and public key of the accepting side and the endpoint it
	/// sees the other side on.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_WelcomeAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_WelcomeAck")]
	public class OzPDU_S2S_WelcomeAck : OzPDU_S2S_Response
	{
		public new const string CommandID = "8e4a1f67-92c3-4b5d-a0e8-3f6b7d2c9e41";

		[DataMember]
		public string MyStationID;

		[DataMember]
		public string YourStationID;

		[DataMember]
		public string MyPublicKey;

		[DataMember]
		public string MyRSAPublicKey;

		[DataMember]
		public string YourEndpoint;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_WelcomeAck()
		{
		}

		/// <summary>
		/// pduid becomes ReferencedPduID through the base constructor. FromStation and ToStation
		/// are copied from the My and Your IDs, so the routing fields and the payload fields agree.
		/// </summary>
		public OzPDU_S2S_WelcomeAck(string pduid, string myStationID, string yourStationID, string myPublicKey, string myRSAPublicKey, string yourEndpoint)
			: base(pduid)
		{
			this.MyStationID = myStationID;
			this.YourStationID = yourStationID;
			this.FromStation = myStationID;
			this.ToStation = yourStationID;
			this.MyPublicKey = myPublicKey;
			this.MyRSAPublicKey = myRSAPublicKey;
			this.YourEndpoint = yourEndpoint;
		}

		public override string ToString()
		{
			return base.ToString() + "; " + MyStationID;
		}
	}

	/// <summary>
	/// Rejects a welcome, with the reason.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_WelcomeNAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_WelcomeNAck")]
	public class OzPDU_S2S_WelcomeNAck : OzPDU_S2S_Response
	{
		public new const string CommandID = "f1b6c3d8-47e2-4a9f-b5c0-6d8e2a7f3b92";

		[DataMember]
		public string MyStationID;

		[DataMember]
		public string YourStationID;

		[DataMember]
		public string Reason;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_WelcomeNAck()
		{
		}

		/// <summary>
		/// Follows the same pattern as the welcome accept, with Reason in place of the keys and the
		/// endpoint.
		/// </summary>
		public OzPDU_S2S_WelcomeNAck(string pduid, string myStationID, string yourStationID, string reason)
			: base(pduid)
		{
			this.MyStationID = myStationID;
			this.YourStationID = yourStationID;
			this.FromStation = myStationID;
			this.ToStation = yourStationID;
			this.Reason = reason;
		}

		public override string ToString()
		{
			return base.ToString() + "; " + Reason;
		}
	}

	/// <summary>
	/// Tells the other side that its welcome came on a duplicate link.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_WelcomeDup", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_WelcomeDup")]
	public class OzPDU_S2S_WelcomeDup : OzPDU_S2S_Response
	{
		public new const string CommandID = "4a9d2e71-c5b8-4f03-9e6a-b2c7f1d8e054";

		[DataMember]
		public string MyStationID;

		[DataMember]
		public string YourStationID;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_WelcomeDup()
		{
		}

		/// <summary>
		/// Has no ToString override of its own, so its text adds neither station ID.
		/// </summary>
		public OzPDU_S2S_WelcomeDup(string pduid, string myStationID, string yourStationID)
			: base(pduid)
		{
			this.MyStationID = myStationID;
			this.YourStationID = yourStationID;
			this.FromStation = myStationID;
			this.ToStation = yourStationID;
		}
	}

	/// <summary>
	/// Carries nothing but its command. It has no constructor of its own, so FromStation and
	/// ToStation are left for the code that sends it to set.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_Keepalive", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_Keepalive")]
	public class OzPDU_S2S_Keepalive : OzPDU_S2S
	{
		public new const string CommandID = "b7e3f0a2-18d4-4c6b-a9e5-0f2d8c4b6a73";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min
		}
	}

	[DataContract(Name = "OzPDU_S2S_KeepaliveAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_KeepaliveAck")]
	public class OzPDU_S2S_KeepaliveAck : OzPDU_S2S_Response
	{
		public new const string CommandID = "0c5a8d3f-e6b1-47a2-8d9c-4e1f7b3a5c26";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_KeepaliveAck()
		{
		}

		/// <summary>
		/// pduid becomes ReferencedPduID; unlike the welcome answers, no station fields are set.
		/// </summary>
		public OzPDU_S2S_KeepaliveAck(string pduid)
			: base(pduid)
		{
		}
	}
}
