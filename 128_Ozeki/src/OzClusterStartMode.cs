using System.Linq;

namespace Ozeki
{
	/// <summary>
	/// Represents the way an automatically configured <see cref="OzCluster"/> was started.
	/// </summary>
	public enum OzClusterStartMode : byte
	{
		/// <summary>
		/// Manually started, using the method <see cref="OzCluster.Start()"/>.
		/// </summary>
		[OzA_NiceTypeName("Manual")] Manual = 0,

		/// <summary>
		/// The boot timer was triggered.
		/// </summary>
		[OzA_NiceTypeName("Boot timer")] BootTimerTriggered = 1,

		/// <summary>
		/// We received a configuration from a master node.
		/// </summary>
		[OzA_NiceTypeName("Config received")] ConfigReceived = 2,

		/// <summary>
		/// We are master and our takeover of the master role was the reason we decided to run.
		/// </summary>
		[OzA_NiceTypeName("Master takeover")] MasterTakeover = 3,

		/// <summary>
		/// Some node is using an IP address we also need to use, so we can't run.
		/// </summary>
		[OzA_NiceTypeName("Duplicate IP")] NetworkError_DuplicateIP = 4
	}
}
