/*
 * Represents the fixed SMPP header as four fields kept in Fields in wire order: command length,
 * command id, command status and sequence number. Every constructor fills the four fields and
 * registers them through initFields, so the inherited encoding emits them in that order. Decode
 * runs the field decoders in sequence and stops at the first failure. DecodeFast reads the same
 * four values straight from fixed offsets 0, 4, 8 and 12 without the per-field decoders.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUHeader : OzSmpp_PDUSegment
    {
        /// <summary>Length of the header in bytes.</summary>
        public const int HEADERLENGTH = 16;

        public OzSmpp_CommandId CommandId;
        public OzSmpp_CommandStatus CommandStatus;
        public OzSmpp_SequenceNumber SequenceNumber;
        public OzSmpp_CommandLength CommandLength;

        private void initFields()
        {
            // This order sets the encoded byte order, so it must match Decode and DecodeFast.
            Fields.Add(CommandLength);
            Fields.Add(CommandId);
            Fields.Add(CommandStatus);
            Fields.Add(SequenceNumber);
        }

        public OzSmpp_PDUHeader()
            : base()
        {
            CommandLength = new OzSmpp_CommandLength();
            CommandId = new OzSmpp_CommandId();
            CommandStatus = new OzSmpp_CommandStatus();
            SequenceNumber = new OzSmpp_SequenceNumber();
            this.initFields();
        }

        /// <summary>
        /// Decodes from position 0 of the given array, recording success in decoded and the reason
        /// for any failure in errorMessage.
        /// </summary>
        public OzSmpp_PDUHeader(byte[] bytes) : this()
        {
            OriginalBytes = bytes;
            int pos = 0;
            this.decoded = Decode(bytes, ref pos, ref this.errorMessage);
        }

        /// <summary>
        /// With no explicit initializer the parameterless base segment constructor still runs, so
        /// Fields exists before initFields adds to it.
        /// </summary>
        public OzSmpp_PDUHeader(UInt32 commandLength, OzSmpp_CommandId.Name commandId, OzSmpp_CommandStatus.StatusName commandStatus, UInt32 seqNumber)
        {
            this.CommandLength = new OzSmpp_CommandLength(commandLength);
            this.CommandId = new OzSmpp_CommandId(commandId);
            this.CommandStatus = new OzSmpp_CommandStatus(commandStatus);
            this.SequenceNumber = new OzSmpp_SequenceNumber(seqNumber);
            this.initFields();
        }


        public OzSmpp_PDUHeader(OzSmpp_CommandLength commandLength, OzSmpp_CommandId commandId, OzSmpp_CommandStatus commandStatus, OzSmpp_SequenceNumber seqNumber)
        {
            this.CommandLength = commandLength;
            this.CommandId = commandId;
            this.CommandStatus = commandStatus;
            this.SequenceNumber = seqNumber;
            this.initFields();
        }

        /// <summary>
        /// pos ends past the last field that decoded; a failure partway leaves earlier fields
        /// decoded and later ones at their previous values.
        /// </summary>
        public override bool Decode(byte[] pdu, ref int pos, ref string errMsg)
        {
            if (!this.CommandLength.Decode(pdu, ref pos, ref errMsg)) { return false; }
            if (!this.CommandId.Decode(pdu, ref pos, ref errMsg)) { return false; }
            if (!this.CommandStatus.Decode(pdu, ref pos, ref errMsg)) { return false; }
            if (!this.SequenceNumber.Decode(pdu, ref pos, ref errMsg)) { return false; }

            return true;
        }

        /// <summary>
        /// Needs at least 16 bytes, because the copies at offsets 0 to 12 are not bounds-checked.
        /// It sets only the field values, not OriginalBytes or any position.
        /// </summary>
        public void DecodeFast(byte[] pdu)
        {
            byte[] lengthBytes = new byte[4];
            Buffer.BlockCopy(pdu, 0, lengthBytes, 0, 4);
            
            // Check for endiannes
            if (BitConverter.IsLittleEndian)
            {
                // Reversal turns big-endian wire order into host order; bytes 00 00 00 10 read as
                // 16.
                Array.Reverse(lengthBytes);
            }
            this.CommandLength.Value = BitConverter.ToUInt32(lengthBytes, 0);

            byte[] commandIdBytes = new byte[4];
            Buffer.BlockCopy(pdu, 4, commandIdBytes, 0, 4);

            // Check for endiannes
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(commandIdBytes);
            }
            this.CommandId.Value = BitConverter.ToUInt32(commandIdBytes, 0);

            byte[] commandStatus = new byte[4];
            Buffer.BlockCopy(pdu, 8, commandStatus, 0, 4);

            // Check for endiannes
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(commandStatus);
            }
            this.CommandStatus.Value = BitConverter.ToUInt32(commandStatus, 0);

            byte[] sequenceNumber = new byte[4];
            Buffer.BlockCopy(pdu, 12, sequenceNumber, 0, 4);

            // Check for endiannes
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(sequenceNumber);
            }
            this.SequenceNumber.Value = BitConverter.ToUInt32(sequenceNumber, 0);
        }

        public override string ToString()
        {
            return CyneTraStrings.ToHexString(Encode()) + "\r\n" +
                   CyneTraStrings.Trim(CommandLength.ToString()) + "\r\n" +
                   CyneTraStrings.Trim(CommandId.ToString()) + "\r\n" +
                   CyneTraStrings.Trim(CommandStatus.ToString()) + "\r\n" +
                   CyneTraStrings.Trim(SequenceNumber.ToString()) + "\r\n";
        }
    }
}
