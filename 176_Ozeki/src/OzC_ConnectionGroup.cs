/*
 * Makes a configured pool of connections act as one connection. When a destination must be chosen,
 * it keeps the group's members that the caller also offers and picks one of them. The members and
 * the selection policy come from an OzConf_C_Group held in the base Config, which
 * CreateDefaultConfig creates.
 */
namespace Ozeki
{
	using global::System;
	using global::System.Linq;
	using global::System.Threading;

	[OzA_Icon("OzConnectionGroup_TypeIcon.svg")]
	[OzA_NiceTypeName("Connection Group")]
	[System.Runtime.Serialization.DataContract(Name = "OzC_ConnectionGroup", Namespace = "Ozeki")]
	[OzA_Description("Group connections for load balancing and/or fault tolerant setups. This option allows you to add multiple connections to a pool and use them as if they were a single connection. ", DescriptionTitle = "Load balancing and fault tolerance", Order = 1000)]
	[OzA_FormHeader(DescriptionTitle = "Connection Group", DescriptionLabel = "Please provide the settings you wish to apply to this connection.")]
	public class OzC_ConnectionGroup : OzC_Any, IOzLogSource, IOzSMSNetConnection, IOzMonitored, IOzHumanMessaging_Send, IOzChat
	{
		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

		protected override bool IsLogToFile()
		{
			return false;
		}

		public OzConf_C_Group Conf_C_Group
		{
			get
			{
				// The cast throws InvalidCastException if Config holds any other configuration
				// type.
				return (OzConf_C_Group)base.Config;
			}
			set
			{
				base.Config = value;
			}
		}

		protected override void CreateDefaultConfig()
		{
			Config = new OzConf_C_Group();
		}

		/// <summary>
		/// Member order decides the result. For example, members A,B,C with available C,A give
		/// destinations A,C: FirstAvailable returns A, and RandomPick returns A or C through
		/// GetNext(2).
		/// </summary>
		public override OzC selectPreferedDestination(OzC[] availableDestinations)
		{
			OzC[] destinations = Conf_C_Group.Members.Where((OzC x) => availableDestinations.Contains(x)).ToArray();
			int count = destinations.Length;
			if (count == 0)
			{
				// None of the members is on offer.
				return null;
			}
			// Only RandomPick is random; every other policy value takes the first match.
			if (Conf_C_Group.SelectionPolicy == OzConf_C_Group.OzSelectionPolicy.RandomPick)
			{
				int index = OzRandomProvider.Instance.GetNext(count);
				return destinations[index];
			}
			return destinations[0];
		}

		/// <summary>
		/// Applies the same filter as selectPreferedDestination but returns all matches in member
		/// order, or an empty array.
		/// </summary>
		public override OzC[] selectAllPossibleDestinations(OzC[] availableDestinations)
		{
			return Conf_C_Group.Members.Where((OzC x) => availableDestinations.Contains(x)).ToArray();
		}

		protected override void CreatePowers()
		{
			base.CreatePowers();
			// Adds an uninstall power on top of the powers the base class creates.
			CreatePower(typeof(OzPowerUninstall));
		}
	}
}
