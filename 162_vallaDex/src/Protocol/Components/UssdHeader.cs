/*
 * Fixed 20-byte header that starts every message: five 4-byte unsigned fields in the order length,
 * command id, status, sender and receiver. Decode reads them in the same order GetBytes writes
 * them, so the two must change together. CommandLength starts at 20, the header alone, and
 * UssdPdu.Encode replaces it with the full message size.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol.Components
{
    public class UssdHeader
    {
        public uint CommandLength { get; set; }
        public CommandId CommandId { get; set; }
        public uint CommandStatus { get; set; }
        public uint SenderCb { get; set; }
        public uint ReceiverCb { get; set; }

        /// <summary>
        /// Fields other than CommandLength stay zero until set or decoded.
        /// </summary>
        public UssdHeader()
        {
            CommandLength = 20;
        }

        public UssdHeader(CommandId commandId, uint commandStatus, uint senderCb, uint receiverCb)
        {
            CommandId = commandId;
            CommandStatus = commandStatus;
            SenderCb = senderCb;
            ReceiverCb = receiverCb;
            CommandLength = 20;
        }

        public UssdHeader(CommandId commandId)
        {
            CommandId = commandId;
            CommandLength = 20;
        }

        public static UssdHeader Decode(byte[] buffer, ref int index)
        {
            // Object initializers run in source order, so the five reads take bytes 0-3, 4-7,
            // 8-11, 12-15 and 16-19 counted from the starting index. Any CommandId number is
            // accepted here; UssdPdu.Decode rejects ones it has no case for.
            var header = new UssdHeader
            {
                CommandLength = Decoder.GetUint(buffer, ref index),
                CommandId = (CommandId)Decoder.GetUint(buffer, ref index),
                CommandStatus = Decoder.GetUint(buffer, ref index),
                SenderCb = Decoder.GetUint(buffer, ref index),
                ReceiverCb = Decoder.GetUint(buffer, ref index)
            };
            return header;
        }

        public byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                var bytes = Encoder.GetBytes(CommandLength);
                memoryStream.Write(bytes, 0, bytes.Length);

                // The command id goes out as its four-byte numeric value.
                bytes = Encoder.GetBytes((uint)CommandId);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(CommandStatus);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(SenderCb);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(ReceiverCb);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("CommandLength: {0}, CommandId: {1}, CommandStatus: {2}, SenderCb: {3}, ReceiverCb: {4}",
                CommandLength, CommandId, CommandStatus, SenderCb, ReceiverCb);
        }
    }
}
