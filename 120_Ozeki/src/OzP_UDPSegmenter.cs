/*
 * Splits outgoing byte PDUs into 512-byte segments and puts incoming segments back together. Each
 * segment starts with a 5-byte header: byte 0 is 255, bytes 1–2 hold a big-endian sequence number,
 * byte 3 holds the segment count and byte 4 the 1-based segment index. The first incoming PDU
 * whose first byte is not 255 turns segmenting off in both directions, and the layer then passes
 * data through unchanged until the next connect turns it back on. Partial messages wait in
 * _inputBuffer, keyed by sequence number, until every part has arrived.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("PDU segmenter")]
	[System.Runtime.Serialization.DataContract(Name = "OzP_UdpSegmenter", Namespace = "Ozeki")]
	public class OzP_UDPSegmenter : OzP
    {
        private const int _normalsegmentSize = 512;
        private const int _metaTagsInSegment = 5;
        /// <summary>
        /// A marker in the first byte that tells segmented PDUs apart; receiving any other first
        /// byte switches segmenting off.
        /// </summary>
        private const byte _firstMetaByte = 255;

        private int segmentSize;
        private int segmentSizeOfData;
        /// <summary>
        /// Counts outgoing messages. init sets it to zero, but a reconnect does not reset it.
        /// </summary>
        private ushort seqnumber;
        private Boolean enabled;

        private Object _sync;
        /// <summary>
        /// Maps each sequence number to one slot per expected segment; a null slot means that part
        /// has not arrived yet.
        /// </summary>
        private Dictionary<int, Byte[][]> _inputBuffer;

        public override String ProtocolName {
            get { return "UDP Segmenter";}
        }

        private void setupSegmentSize() {
            enabled = true;
            seqnumber = 0;
			segmentSize = _normalsegmentSize;
            segmentSizeOfData = segmentSize - _metaTagsInSegment;
        }
        /// <summary>
        /// Re-arms segmenting and clears partial messages. It leaves seqnumber alone.
        /// </summary>
        private void reset() {
            enabled = true;
            _sync = new Object();
            _inputBuffer = new Dictionary<int, Byte[][]>();
        }

        public override String ToString()
		{
            return "OzP_UDPSegmenter";
        }

		protected override OzConnectionState PerformConnect()
		{
            reset();
			return base.PerformConnect();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data) {

            if (!enabled) {
                return base.ProcessDataReceivedFromLayerBelow(ref data);
            }

            lock (_sync) {
                Byte[] pduByteArray;
                Byte[] payLoad;
                pduByteArray = ((OzPDU)data).Bytes;


                // An empty PDU skips this branch and is rejected as invalid by the length check
                // below.
                if (pduByteArray.Length > 0 && pduByteArray[0] != _firstMetaByte) { // if it is not segmented
                    enabled = false;
                    return base.ProcessDataReceivedFromLayerBelow(ref data);
                }
                else {
                    if (pduByteArray.Length < _metaTagsInSegment) {
                        return PDUReceivedResultType.InvalidDataReceived;
                    }

                    // Example: header bytes [255, 1, 44, 3, 2] give sequence 300, part 2 of 3.
                    var sn = pduByteArray[1] * 256 + pduByteArray[2]; // seq number
                    var total = pduByteArray[3]; // ? of ?
                    int no = pduByteArray[4];
                    if (total == 0 || no < 1 || no > total) {
                        return PDUReceivedResultType.InvalidDataReceived;
                    }
                    payLoad = new byte[pduByteArray.Length - 5];
                    System.Buffer.BlockCopy(pduByteArray, 5, payLoad, 0, payLoad.Length);

                    if (!_inputBuffer.ContainsKey(sn)) {
                        // The slot count comes from the first part seen for a sequence number. A
                        // later part that claims a larger total is rejected by the check below.
                        _inputBuffer.Add(sn, new Byte[total][]);
                    }

                    Byte[][] buffer = _inputBuffer[sn];

                    if (no > buffer.Length) {
                        return PDUReceivedResultType.InvalidDataReceived;
                    }

                    buffer[no-1] = payLoad;
                    // Partial messages whose sequence number is more than 10 away from the current
                    // one are discarded, including one that is still incomplete.
                    cleanInputBuffer(sn);

                    int totalsize = 0;

                    for (int i = 0; i < buffer.Length; i++) {
                        if (buffer[i] == null) {
                            // Any missing part means the message is not complete yet, so nothing
                            // goes upward.
                            return PDUReceivedResultType.DoNothing;
                        }
                        totalsize += buffer[i].Length;
                    }

                    var result = new byte[totalsize];

                    int offset = 0;
                    for (int i = 0; i < buffer.Length; i++) {
                        System.Buffer.BlockCopy(buffer[i], 0, result, offset, buffer[i].Length);
                        offset += buffer[i].Length;
                    }

                    // The entry is removed once the parts are joined, so a repeated part starts a
                    // new buffer for that sequence number.
                    _inputBuffer.Remove(sn);
                    data = new OzPDUString(result);

                    return PDUReceivedResultType.SendToLayerAbove;
                }
            }
        }

        private void cleanInputBuffer(int seqnumbger) {
            List<int> keysToRemove = new List<int>();
            foreach (var item in _inputBuffer) {
                // Example: current 300 removes 289 (distance 11) but keeps 295. Because the
                // distance is plain, 65535 and 0 are far apart.
                if (Math.Abs(item.Key - seqnumbger) > 10) {
                    keysToRemove.Add(item.Key);
                }
            }
            foreach (var item in keysToRemove) {
                _inputBuffer.Remove(item);
            }
        }

		protected override Ozeki.OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
            if (!enabled) {
				return base.PerformSendData(data, out transferReferenceIDorErrorMessage);
            }

            transferReferenceIDorErrorMessage = null;

            byte[] dataBytes = ((OzPDU)data).Bytes;



            if (dataBytes.Length == 0) {
                // Empty data sends nothing and reports success straight away.
                return OzProcResult.Success;
            }

            // If no segment fails, the caller gets the result of the last segment sent.
            OzProcResult result = OzProcResult.RemoteProcessing;

            // The sum is an int, so 65535 + 1 becomes 0 after the cast. The first message sent
            // after init uses 1.
            seqnumber = (UInt16) unchecked(seqnumber + 1);

            // CyneTraStrings.ByteSplit is given segmentSizeOfData, which is 507: 512 minus the 5
            // header bytes.
            List<byte[]> segments = CyneTraStrings.ByteSplit(dataBytes, segmentSizeOfData);

            for(int i = 1; i <= segments.Count; i++)
            {
                byte[] ms = new byte[segments[i-1].Length + _metaTagsInSegment];

                ms[0] = _firstMetaByte;
                ms[1] = (byte) ((seqnumber >> 8) & 0xff);
                ms[2] = (byte) (seqnumber & 0xff);
                ms[3] = (byte) segments.Count;
                ms[4] = (byte)i;

                Buffer.BlockCopy(segments[i-1], 0, ms, _metaTagsInSegment, segments[i-1].Length);

                OzPDUString p = new OzPDUString(ms);
                // The original data rides on every segment so that submit callbacks can report it
                // instead of the segment.
                p.Tag = data;

                result = SendDataToLayerBelow(p, out transferReferenceIDorErrorMessage);

                // Segments after a failed one are not sent.
                if (result == OzProcResult.Failed) {
                    return OzProcResult.Failed;
                }
            }

            return result;
        }

		public override void CallOnSubmitFailed(object pdu, string errorMessage)
		{
            if (!enabled) {
                base.CallOnSubmitFailed(pdu, errorMessage);
                return;
            }
            OzPDU lastPdu = (OzPDU) pdu;
			// Bytes 3 and 4 match only on the final segment, so a multi-segment message reports
			// its outcome once, for the original data.
			if (lastPdu.Bytes[3] != lastPdu.Bytes[4])
			{
				return; // it was not the last PDU
			}
			base.CallOnSubmitFailed(((OzPDU)pdu).Tag, errorMessage);
		}

        public override void CallOnSubmitSuccessful(Object pdu, String transferReferneceID)
		{
            if (!enabled) {
                base.CallOnSubmitSuccessful(pdu, transferReferneceID);
                return;
            }
            OzPDU lastPdu = (OzPDU)pdu;
			if (lastPdu.Bytes[3] != lastPdu.Bytes[4])
			{
				return; // it was not the last PDU
			}

			base.CallOnSubmitSuccessful(((OzPDU)pdu).Tag, transferReferneceID);
		}



        public OzP_UDPSegmenter()
            : base("P:UDPSegmenter") {
            init();


        }

        public OzP_UDPSegmenter(OzConf_P conf)
            : base(conf, "P:UDPSegmenter (" + conf.Name + ")") {
            init();


        }

        private void init() {
            reset();
            setupSegmentSize();
        }

	}
}
