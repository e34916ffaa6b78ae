/*
 * Carries an app-store data transfer event: the station ID, the message, and an optional transfer
 * message, which the two-argument constructor leaves null.
 */
using System;

namespace Ozeki {

	public class OzAppStoreDataTransmitArgs : EventArgs {
		public string StationID;
		public OzMessage PDU;
		public string TransferMessage;

		public OzAppStoreDataTransmitArgs(string stationID, OzMessage data) {
			this.StationID = stationID;
			this.PDU = data;
		}

		public OzAppStoreDataTransmitArgs(string stationID, OzMessage data, string transferMessage) {
			this.StationID = stationID;
			this.PDU = data;
			this.TransferMessage = transferMessage;
		}
	}

}
