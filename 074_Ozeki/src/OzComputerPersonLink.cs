/*
 * Defines a persisted link between a computer and a person, stored in the ozcomputer_ozperson
 * table together with first-seen and last-seen times. It also defines a lazily created singleton
 * manager that persists these links and registers itself as the default manager for the link type.
 * The link's ID is built from its two ends, so each computer-person pair has one ID.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Computer Person", Plural = "Computer IP")]
	[OzA_SQLTable("ozcomputer_ozperson")]
	[DataContract(Name = "OzComputerPersonLink", Namespace = "Ozeki")]
	public class OzComputerPersonLink : OzItemLink
	{
		protected override string GetID()
		{
			// Example: A "pc1" and B "7" give the ID "pc1_7".
			return A + "_" + B;
		}

		[DataMember]
		[OzA_SQLColumn("computer_id", DataType = OzDataType.Varchar255)]
		public override string A { get; set; }

		[DataMember]
		[OzA_SQLColumn("person_id", DataType = OzDataType.Varchar255)]
		public override string B { get; set; }

		[DataMember]
		[OzA_SQLColumn("firstseen", DataType = OzDataType.DateTime)]
		public DateTime FirstSeen { get; set; }

		[DataMember]
		[OzA_SQLColumn("lastseen", DataType = OzDataType.DateTime)]
		public DateTime LastSeen { get; set; }

		public OzComputerPersonLink()
		{
			FirstSeen = OzDateTime.Now;
			// LastSeen starts at the same instant as FirstSeen, so a new link records a single
			// sighting.
			LastSeen = FirstSeen;
		}
	}

	public class OzComputerPersonLinkManager : OzItemManager<OzComputerPersonLink>
	{
		private static readonly object _sync = new object();

		private static OzComputerPersonLinkManager _instance;

		public static OzComputerPersonLinkManager Instance
		{
			get
			{
				CreateInstance();
				return _instance;
			}
		}

		public static void CreateInstance()
		{
			// The check before the lock lets later calls skip locking. The check inside the lock
			// stops two threads that both passed the first check from each building a manager.
			if (_instance != null)
				return;

			lock (_sync)
			{
				if (_instance == null)
					_instance = new OzComputerPersonLinkManager();
			}
		}

		private OzComputerPersonLinkManager()
		{
			MakePersistent("AppData", "CRM", "ComputerPersonLink", "ComputerPerson_");
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzComputerPersonLink), this);
		}
	}
}
