namespace Ozeki
{
	/// <summary>
	/// Represents the state of a computer in <see cref="OzCluster"/>.
	/// </summary>
	public enum OzComputerState : byte
	{
		/// <summary>
		/// This is the state where we just don't know anything about this computer.
		/// </summary>
		[OzA_NiceTypeName("Unknown")] Unknown = 0,

		/// <summary>
		/// This is the state where the node with a certain <see cref="OzNode.Role"/> in a certain <see cref="OzCluster"/> running on a certain <see cref="OzNode.Computer"/>. 
		/// has announced its presence by sending at least one <see cref="OzParticipateMsg"/> so it was positively registered with <see cref="OzComputer.MasterNodeRole"/>
		/// </summary>
		[OzA_NiceTypeName("Online")] Online = 1,

		/// <summary>
		/// This is the state where the node with a certain <see cref="OzNode.Role"/> in a certain <see cref="OzCluster"/> running on a certain <see cref="OzNode.Computer"/>. 
		/// has NOT announced its presence by sending an <see cref="OzParticipateMsg"/>, OR
		/// <see cref="OzComputer.LastContacted_UTC"/> is further back in time than <see cref="OzCluster.CurrentSettings"/> specifies relative to the current time.
		/// </summary>
		[OzA_NiceTypeName("Offline")] Offline = 2,

		/// <summary>
		/// This is the state where this node doesn't know anything about another node that should run on some <see cref="OzNode.Computer"/>. 
		/// </summary>
		[OzA_NiceTypeName("Unregistered")] Unregistered = 3,

		/// <summary>
		/// This is the state where this is not a master computer, and we got information about another node that should run on some <see cref="OzNode.Computer"/>. 
		/// </summary>
		[OzA_NiceTypeName("Registered")] Registered = 4,

		/// <summary>
		/// When the node deciding something about the other node is itself disabled, it has this state.
		/// </summary>
		[OzA_NiceTypeName("Disabled")] Disabled = 5
	}
}
