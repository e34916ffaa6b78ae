using System;

namespace Ozeki
{
	/// <summary>
	/// Plugin mechanism that can determine its own availability (PING) and facilitate station to station chat.
	/// </summary>
	public interface IOzP2P_S2S_LinkAvailability
	{

		/// <summary>
		/// Starts the mechanism.
		/// </summary>
		void Start();
		/// <summary>
		/// Creates a listen session
		/// </summary>
		void StartListen();

		/// <summary>
		/// Stops the mechanism.
		/// </summary>
		void Stop();

		/// <summary>
		/// Raised when messages to other stations become possible; IsTransportReady reports the
		/// same state on demand.
		/// </summary>
		event EventHandler OnTransportReady;

		/// <summary>
		/// Checks whether the plug-in can send messages to another station.
		/// </summary>
		bool IsTransportReady();

		/// <summary>
		/// Determines whether the plug-in can send messages to a specified station.
		/// </summary>
		/// <param name="remoteEndPoint">station remote endpoint to check</param>
		/// <returns>True if the network service can send messages to the station</returns>
		bool IsCompatibleEndpoint(string remoteEndPoint);

		/// <summary>
		/// Creates a client link to the specified station.
		/// </summary>
		/// <param name="stationId">The ID of the remote station</param>
		/// <param name="remoteEndpoint">The remote end endpoint</param>
		void CreateClientLink(string stationId, string remoteEndpoint);

		/// <summary>
		/// Closes the link.
		/// </summary>
		/// <param name="stationId">Station ID to close the link to</param>
		/// <param name="reason">reason for closing.</param>
		void CloseLink(string stationId, string reason);

		/// <summary>
		/// Gets an existing link towards the specified station, or null if no link exists.
		/// </summary>
		/// <param name="stationId">Station ID to find the link to</param>
		/// <returns>Link instance or null</returns>
		OzP2PLink GetLink(string stationId);

		/// <summary>
		/// Removes all links with the specified end point
		/// </summary>
		void RemoveLinksWithEndpoint(string remoteEndpoint);
		
		/// <summary>
		/// Returns link attributes
		/// </summary>
		OzConnectionDescription GetLinkInformation(string stationID);

		/// <summary>
		/// Returns the RSA public key held for the given station.
		/// </summary>
		string GetRSAPublicKey(string stationID);

		event EventHandler<OzP2PConnectionLostArgs> OnLinkLost;

		event EventHandler<OzP2PConnectionEstablishedArgs> OnLinkEstablished;

		/// <summary>
		/// Raised when a link is created; handlers decide whether it should become permanent.
		/// </summary>
		event EventHandler<OzP2PConnectionCreateArgs> OnLinkCreated_ShouldItBeUpgradedToPermanent;

		/// <summary>
		/// Raised when stations change their IDs, so lookups by station ID may need updating.
		/// </summary>
		event EventHandler<OzP2PStationsRenamedArgs> OnStationRenamed;
	}

	/// <summary>
	/// Sends PDUs over established links and reports the outcome through events.
	/// </summary>
	public interface IOzP2P_S2S_Transport
	{
		/// <summary>
		/// The outcome is reported through OnDataSent or OnDataSendFailed, not through a return
		/// value.
		/// </summary>
		void SendData(string toStationID, OzPDU_S2S data);

		event EventHandler<OzP2PDataTransmitArgs> OnDataSent;

		event EventHandler<OzP2PDataTransmitArgs> OnDataSendFailed;

		event EventHandler<OzP2PDataTransmitArgs> OnDataReceived;

		/// <summary>
		/// Raised with the link that has become free.
		/// </summary>
		event EventHandler<OzEventArgs<OzP2PLink>> OnLinkFree;
	}

	/// <summary>
	/// Determines in which mode the plug-in should be working. 
	/// </summary>
	public enum OzChatNetworkMode
	{
		/// <summary>
		/// Stations use the HTTP protocol.
		/// </summary>
		[OzA_NiceTypeName("HTTP")]
		HttpBased,
		/// <summary>
		/// Stations use the TCP protocol.
		/// </summary>
		[OzA_NiceTypeName("TCP")]
		TcpBased
	}
}
