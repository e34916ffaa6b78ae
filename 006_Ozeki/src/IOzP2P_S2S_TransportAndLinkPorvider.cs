namespace Ozeki
{
	/// <summary>
	/// A link provider of the aggregator: it both sets up links to stations and carries PDUs over them.
	/// </summary>
	public interface IOzP2P_S2S_TransportAndLinkPorvider : IOzP2P_S2S_LinkAvailability, IOzP2P_S2S_Transport
	{
	}
}
