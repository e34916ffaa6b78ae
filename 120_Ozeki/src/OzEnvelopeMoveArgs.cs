/*
 * Event data carrying the source and destination queues of an envelope move.
 */
using System;
using System.Linq;

namespace Ozeki {
	public class OzEnvelopeMoveArgs : EventArgs {
		public OzQueue From { get; private set; }
		public OzQueue To { get; private set; }

		public OzEnvelopeMoveArgs(OzQueue from, OzQueue to) {
			From = from;
			To = to;
		}
	}
}
