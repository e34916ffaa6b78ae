/*
 * Converts message fields to a flat byte layout and back, and the protocol packets build on these
 * pieces. Each writer returns a new array for one value. Each reader takes the shared buffer and a
 * ref offset, reads at that position and moves the offset past what it consumed. A record is
 * therefore decoded by calling the readers in exactly the order the writer emitted the fields.
 * Strings are a 4-byte length followed by UTF-8 bytes, dates are 8 bytes of UTC ticks, bools are
 * one byte, and integers use BitConverter's platform byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    
    public static class CyneTraBytes
    {        
        /// <summary>
        /// Each field's bytes are added to a list while their lengths are summed in offset; then
        /// one array of that total is allocated and the pieces are copied in. The field order here
        /// is the wire format and must match BytesToMessage field for field. Example: eight null
        /// strings take 8×4 = 32 bytes, three dates 24, three bools 3 and an empty tag block 4, for
        /// 63 bytes.
        /// </summary>
        public static byte[] MessageToBytes(OzMessage msg)
        {
            int offset = 0;

            List<byte[]> ret = new List<byte[]>();

            append(ret, StringToBytes(msg.ID), ref offset);
            append(ret, StringToBytes(msg.FromConnection), ref offset);
            append(ret, StringToBytes(msg.FromAddress), ref offset);
            append(ret, StringToBytes(msg.FromStation), ref offset);
            append(ret, StringToBytes(msg.ToConnection), ref offset);
            append(ret, StringToBytes(msg.ToAddress), ref offset);
            append(ret, StringToBytes(msg.ToStation), ref offset);
            append(ret, StringToBytes(msg.Text), ref offset);            
            append(ret, DateToBytes(msg.CreateDate), ref offset);
            append(ret, DateToBytes(msg.ValidUntil), ref offset);
            append(ret, DateToBytes(msg.TimeToSend), ref offset);
            append(ret, BoolToBytes(msg.IsSubmitReportRequested), ref offset);
            append(ret, BoolToBytes(msg.IsDeliveryReportRequested), ref offset);
            append(ret, BoolToBytes(msg.IsViewReportRequested), ref offset);
            append(ret, TagsToBytes(msg.Tags.GetTagsCopy()), ref offset);

            int offset2 = 0;

            byte[] msg_bytes = new byte[offset];

            foreach (byte[] b in ret)
            {
                Buffer.BlockCopy(b, 0, msg_bytes, offset2, b.Length);
                offset2 += b.Length;
            }            
            
            return msg_bytes;
        }

        /// <summary>
        /// Keeps the running total in step with the list, so MessageToBytes can size its output
        /// before copying.
        /// </summary>
        private static void append(List<byte[]> list, byte[] ret, ref int offset)
        {
            list.Add(ret);
            offset += ret.Length;
        }

        /// <summary>
        /// Reads the fields in the order MessageToBytes wrote them and leaves offset just past the
        /// tag block. Any reader throws if the buffer ends early.
        /// </summary>
        public static OzMessage BytesToMessage(byte[] bytes, ref int offset)
        {
            OzMessage ret = (OzMessage)OZX.OzxMessageFactory.Instance.Create();

            ret.ID = BytesToString(bytes, ref offset);
            ret.FromConnection = BytesToString(bytes, ref offset);
            ret.FromAddress = BytesToString(bytes, ref offset);
            ret.FromStation = BytesToString(bytes, ref offset);
            ret.ToConnection = BytesToString(bytes, ref offset);
            ret.ToAddress = BytesToString(bytes, ref offset);
            ret.ToStation = BytesToString(bytes, ref offset);
            ret.Text = BytesToString(bytes, ref offset);
            ret.CreateDate = BytesToDate(bytes, ref offset);
            ret.ValidUntil = BytesToDate(bytes, ref offset);
            ret.TimeToSend = BytesToDate(bytes, ref offset);
            ret.IsSubmitReportRequested = BytesToBool(bytes, ref offset);
            ret.IsDeliveryReportRequested = BytesToBool(bytes, ref offset);            
            ret.IsViewReportRequested = BytesToBool(bytes, ref offset);

            Dictionary<string, string> tags = BytesToTags(bytes, ref offset);

            foreach (KeyValuePair<string,string> tag in tags)
            {
                ret.Tags.AddTag(tag.Key, tag.Value);   
            }

            return ret;
        }

        public static byte[] StringToBytes(string s)
        {
            // A null string is written as four zero bytes, which is a length of 0, so it reads
            // back as an empty string rather than null.
            if (s == null)
                return new byte[4];

            byte[] s_bytes = Encoding.UTF8.GetBytes(s);
            // The prefix counts UTF-8 bytes, not characters: "é" is one character but two bytes,
            // giving a prefix of 2 and 6 bytes in all.
            byte[] len_bytes = BitConverter.GetBytes(s_bytes.Length);

            byte[] ret = new byte[len_bytes.Length + s_bytes.Length];

            Buffer.BlockCopy(len_bytes, 0, ret, 0, len_bytes.Length);
            Buffer.BlockCopy(s_bytes, 0, ret, len_bytes.Length, s_bytes.Length);
            
            return ret;
        }

        public static string BytesToString(byte[] src, ref int offset)
        {
            Int32 bytelen = BitConverter.ToInt32(src, offset);
            offset += 4;

            // A negative length, or one longer than what remains after the prefix, throws here
            // instead of reading past the buffer. A prefix of 0 yields an empty string.
            if (bytelen < 0 || bytelen > src.Length - offset)
                throw new ArgumentOutOfRangeException("src", "String length exceeds the available data.");

            string ret = Encoding.UTF8.GetString(src, offset, bytelen);
            offset += bytelen;	

            return ret;
        }

        public static byte[] DateToBytes(DateTime d)
        {            
            // ToUniversalTime treats an Unspecified DateTime as local time before converting it.
            Int64 time = d.ToUniversalTime().Ticks;
            return BitConverter.GetBytes(time);
        }

        public static DateTime BytesToDate(byte[] src, ref int offset)
        {
            Int64 time = BitConverter.ToInt64(src, offset);
            offset += 8;

            // The stored ticks carry no kind bits, so FromBinary gives an Unspecified value, which
            // ToLocalTime treats as UTC. The result is the same instant in the reader's local
            // zone.
            DateTime d = DateTime.FromBinary(time);

            DateTime ret = d.ToLocalTime();

            return ret;
        }

        public static byte[] IntToBytes(int i)
        {
            return BitConverter.GetBytes(i);
        }

        public static int BytesToInt(byte[] src, ref int offset)
        {
            Int32 ret = BitConverter.ToInt32(src, offset);
            offset += 4;

            return ret;
        }

        public static byte[] BoolToBytes(bool b)
        {
            byte[] ret = new byte[1];

            if (b)
                ret[0] = 1;
            else
                ret[0] = 0;

            return ret;
        }

        public static byte BoolToByte(bool b)
        {
            if (b)
                return 1;
            else
                return 0;
        }

        public static bool BytesToBool(byte[] src, ref int offset)
        {
            bool ret = false;
            // Only the byte value 1 reads as true; 0 and every other value read as false.
            if (src[offset] == 1)
                ret = true;

            offset += 1;

            return ret;
        }

        /// <summary>
        /// The layout is a 4-byte tag count, then a key string and a value string for each tag, in
        /// the dictionary's enumeration order. Example: one tag "a"="b" gives 4 + 5 + 5 = 14 bytes.
        /// </summary>
        public static byte[] TagsToBytes(Dictionary<string, string> tags)
        {
            byte[] count_bytes = System.BitConverter.GetBytes(tags.Count);

            int offset = 0;

            List<byte[]> bytes = new List<byte[]>();

            foreach (var tag in tags)
            {
                byte[] key_bytes = StringToBytes(tag.Key);
                byte[] value_bytes = StringToBytes(tag.Value);

                byte[] tag_bytes = new byte[key_bytes.Length + value_bytes.Length];

                Buffer.BlockCopy(key_bytes, 0, tag_bytes, 0, key_bytes.Length);
                Buffer.BlockCopy(value_bytes, 0, tag_bytes, key_bytes.Length, value_bytes.Length);

                bytes.Add(tag_bytes);
                // Here offset sums only the tag bodies; the 4-byte count is added when the final
                // array is sized.
                offset += tag_bytes.Length;
            }


            int offset2 = 0;
            byte[] ret = new byte[count_bytes.Length + offset];

            Buffer.BlockCopy(count_bytes, 0, ret, 0, count_bytes.Length);
            offset2 += count_bytes.Length;

            foreach (byte[] ba in bytes)
            {
                Buffer.BlockCopy(ba, 0, ret, offset2, ba.Length);
                offset2 += ba.Length;
            }

            return ret;
        }

        public static Dictionary<string, string> BytesToTags(byte[] bytes, ref int offset)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            int tag_count = System.BitConverter.ToInt32(bytes, offset);
            offset += 4;

            // Each tag needs at least 8 bytes (two empty length prefixes). A count larger than the
            // remaining bytes divided by 8 is therefore rejected before the loop. Example: 20
            // remaining bytes allow at most 2 tags.
            if (tag_count < 0 || tag_count > (bytes.Length - offset) / 8)
                throw new ArgumentOutOfRangeException("bytes", "Tag count exceeds the available data.");

            for (int i = 0; i < tag_count; i++)
            {
                string key = BytesToString(bytes, ref offset);
                string value = BytesToString(bytes, ref offset);

                // Dictionary.Add throws if the same key appears twice in the data.
                ret.Add(key, value);
            }

            return ret;
        }
    }
}
