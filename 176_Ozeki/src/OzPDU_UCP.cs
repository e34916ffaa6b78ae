/*
 * Builds and parses parts of UCP messages. OzPDU_UCP holds shared helpers: checksum, address
 * checks, timestamp formats and extra-service parsing. It also assembles a full message. A
 * subclass supplies its data fields through ToPDUString. BuildPDU measures that text, writes the
 * length into the header, joins header and data with '/' and appends the checksum. setPDUHeader
 * must run first, because BuildPDU returns an empty string while there is no header.
 * OzPDU_UCP_PtEncoder packs text into GSM 7-bit septets and back, in several variants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
namespace Ozeki
{
    public class OzPDU_UCP : OzPDU_UCPBase
    {
        /// <summary>
        /// Framing characters that surround a complete message; the result of BuildPDU does not
        /// include them.
        /// </summary>
        public const char STX = '\x02';
        public const char ETX = '\x03';
        /// <summary>
        /// Field delimiter that BuildPDU puts between the header and data fields and after the last
        /// data field.
        /// </summary>
        public const char SEPARATOR = '/';
        public const char LISTSEPARATOR = ',';

        /// <summary>
        /// Operation type codes are two-character strings, the same form the header's OT getter
        /// returns after left-padding with '0'.
        /// </summary>
        public const string OT_SMT_ALERT_OPERATION = "31";
        public const string OT_SUBMIT_SHORT_MESSAGE = "51";
        public const string OT_DELIVER_SHORT_MESSAGE = "52";
        public const string OT_DELIVER_NOTIFICATION = "53";
        public const string OT_MODIFY_MESSAGE = "54";
        public const string OT_INQUIRY_MESSAGE = "55";
        public const string OT_DELETE_MESSAGE = "56";
        public const string OT_RESPONSE_INQUIRY_MESSAGE = "57";
        public const string OT_RESPONSE_DELETE_MESSAGE = "58";
        public const string OT_SESSION_MANAGEMENT = "60";
        public const string OT_LIST_MANAGEMENT = "61";
        public const string OT_LEGACY_CALL_INPUT = "01";

        /// <summary>
        /// Set by setPDUHeader; BuildPDU needs it and fills in its LEN field itself.
        /// </summary>
        public OzPDU_UCPHeader header = null;

        public object Tag = null;
        /// <summary>
        /// The base ToPDUString returns this after the type name, for messages without a
        /// field-level override.
        /// </summary>
        public string RawPDU = null;

        
        /// <summary>
        /// Adds the character codes, keeping the sum modulo 256 after each step, then prints it as
        /// two uppercase hex digits. For "AB" the sum is 0x41 + 0x42 = 0x83, giving "83".
        /// </summary>
        public static string CalculateChecksum(string str)
        {
            int sum = 0;

            foreach (char ch in str.ToCharArray())
            {
                sum += ch;
                sum %= 256;
            }

            return sum.ToString("X2");
        }

        /// <summary>
        /// Keeps only the low 8 bits of each character, so characters above 0xFF lose their high
        /// byte; ByteArrayToString maps each byte back to a character 0-255.
        /// </summary>
        public static byte[] StringToByteArray(string instr)
        {
            byte[] outBytes = new byte[instr.Length];
            for (int i = 0; i < instr.Length; i++)
            {
                outBytes[i] = (byte)(instr[i] & 0xff);
            }

            return outBytes;
        }

        public static string ByteArrayToString(byte[] inbytes)
        {
            StringBuilder sb = new StringBuilder(inbytes.Length);

            for (int i = 0; i < inbytes.Length; i++)
            {
                sb.Append((char)inbytes[i]);
            }

            return sb.ToString();
        }

        public static bool isInternationalAddress(string OAdC)
        {
            string truncOAdC = "";
            return isInternationalAddress(OAdC, out truncOAdC);
        }

        /// <summary>
        /// Accepts a '+' or "00" prefix followed only by digits and returns the rest in truncOAdC,
        /// so "+12345" gives "12345" and true. truncOAdC is set even when the remainder holds a
        /// non-digit and false is returned. A bare "+" returns true with an empty remainder,
        /// because isNumeric accepts an empty string.
        /// </summary>
        public static bool isInternationalAddress(string OAdC, out string truncOAdC)
        {
            truncOAdC = "";
            if (OAdC.StartsWith("+"))
            {
                truncOAdC = OAdC.Substring(1);
                return isNumeric(truncOAdC);
            }
            else if (OAdC.StartsWith("00"))
            {
                truncOAdC = OAdC.Substring(2);
                return isNumeric(truncOAdC);
            }

            return false;
        }

        /// <summary>
        /// Returns true for an empty string, since the loop has nothing to reject.
        /// </summary>
        public static bool isNumeric(string OAdC)
        {
            foreach (char ch in OAdC)
            {
                if ((ch < '0') || (ch > '9'))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects all-digit text, including the empty string through isNumeric, and any character
        /// outside printable ASCII from space to tilde. So "12" is false and "A1" is true.
        /// </summary>
        public static bool isAlphaNumeric(string OAdC)
        {
            if (isNumeric(OAdC))
                return false;

            foreach (char ch in OAdC)
            {
                if ((ch < ' ') || (ch > '~'))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Two digits each for day, month, year, hour, minute and second: 12 characters in all.
        /// </summary>
        public static string getDateTimeAsStringDayFirst(DateTime dt)
        {
            return dt.ToString("ddMMyyHHmmss");
        }

        /// <summary>
        /// Parses with the current culture (null provider) and returns DateTime.MinValue instead of
        /// throwing for any text that does not match the format.
        /// </summary>
        public static DateTime getDateTimeFromStringDayFirst(string timeString)
        {
            try
            {
                return DateTime.ParseExact(timeString, "ddMMyyHHmmss", null);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Same fields as the day-first form, but ordered year, month, day.
        /// </summary>
        public static string getDateTimeAsStringYearFirst(DateTime dt)
        {
            return dt.ToString("yyMMddHHmmss");
        }

        public static DateTime getDateTimeFromStringYearFirst(string timeString)
        {
            try
            {
                return DateTime.ParseExact(timeString, "yyMMddHHmmss", null);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Decodes the IRA text, then reads items made of a type character, a length character and
        /// that many data characters. The type becomes a one-character key, and a repeated type
        /// keeps its first value. A single trailing character is ignored. If decoding or a
        /// substring fails, an "ERROR" entry with the exception message is added next to the items
        /// already read. It cannot clash with item keys, which are one character long.
        /// </summary>
        public static Dictionary<string, string> ParseXSer(string XSerIRA)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                string data = OzPDU_UCP_IRAEncoder.DecodeStringDataFromIRA(XSerIRA);

                while (data.Length > 1)
                {
                    char TT = data[0];
                    char LL = data[1];
                    // The char LL converts to its code as an int, so a length character with code
                    // 3 takes the next three characters.
                    string DD = data.Substring(2, LL);
                    data = data.Substring(2 + LL);

                    if (!result.ContainsKey(TT.ToString()))
                    {
                        result.Add(TT.ToString(), DD);
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add("ERROR", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Drops everything before the first digit, such as a leading STX, so STX + "01/..."
        /// becomes "01/...". Text with no digit gives an empty string.
        /// </summary>
        public static string trimPDUString(string pduString)
        {
            if (pduString == null)
            {
                return null;
            }

            int i = 0;

            for (i = 0; i < pduString.Length; i++)
            {
                if (isNumeric(pduString[i]))
                {
                    break;
                }
            }

            return pduString.Substring(i);
        }

        public static bool isNumeric(char ch)
        {
            return isNumeric(ch.ToString());
        }
        /// <summary>
        /// Creates the new header before validating. A trn longer than two characters, or an OR
        /// other than exactly "O" or "R", throws and leaves the new header with only the fields set
        /// so far. OT is stored unchecked; the header's OT getter checks its length when it is
        /// read.
        /// </summary>
        public void setPDUHeader(string trn, string OR, string OT)
        {
            header = new OzPDU_UCPHeader();
            if (trn.Length > 2)
            {
                throw new Exception("Invalid TRN");
            }
            header.TRN = trn;
            if ((OR != "O") && (OR != "R"))
            {
                throw new Exception("Invalid OR");
            }
            header.OR = OR;
            header.OT = OT;
        }



        /// <summary>
        /// Subclasses override this to return their data fields joined by SEPARATOR, without
        /// header, trailing separator or checksum; BuildPDU wraps the result.
        /// </summary>
        public virtual string ToPDUString()
        {


            return this.GetType()?.ToString() + ". " + this.RawPDU;
        }

        /// <summary>
        /// Builds the data text first because its length feeds LEN. The 14 covers the header
        /// (2+1+5+1+1+1+2 = 13 characters) plus the separator after it; 1 is the trailing separator
        /// and 2 the checksum. Example: data "N/02/" (5 characters) gives 22, written "00022".
        /// </summary>
        public string BuildPDU(bool includeChecksum)
        {
            if (header == null)
            {
                return "";
            }

            string pdu = ToPDUString();
            header.LEN = (14 + pdu.Length + 1 + 2).ToString("D5");

            // Header fields come from the header getters, which pad TRN and OT and throw if a
            // mandatory field is unset. The checksum covers this whole text, including both
            // separators.
            string result = header.ToPDUString() + SEPARATOR + pdu + SEPARATOR;

            string CHKSM = "";

            if (includeChecksum)
                CHKSM = CalculateChecksum(result);

            result = result + CHKSM;

            return result;
        }

        public override string ToString()
        {
            return this.GetType().Name;
        }

        public OzPDU_UCP()
            : base()
        {
        }

        /// <summary>
        /// Lets subclasses supply their own presence table in place of the empty one the base
        /// constructor creates.
        /// </summary>
        protected OzPDU_UCP(Dictionary<string, string> newPresence)
            : base()
        {
            this.Presence = newPresence;
        }

    }

    /// <summary>
    /// One extra-service item as raw bytes: type, length and data, stored as given.
    /// </summary>
    public class OzPDU_UCPXSer_Item
    {
        public byte TT;
        public byte LL;
        public byte[] DD;

        public OzPDU_UCPXSer_Item(byte tt, byte ll, byte[] dd)
        {
            this.TT = tt;
            this.LL = ll;
            this.DD = dd;
        }
    }

    /// <summary>
    /// Converts between text and GSM 7-bit packing, where each septet continues in the bits the
    /// previous one left free. The UCP-prefixed methods work with hex text that starts with two hex
    /// digits giving the number of hex digits that carry data. The other methods return packed
    /// bytes, or a string of byte-valued characters with a separate bit count.
    /// </summary>
    public static class OzPDU_UCP_PtEncoder
    {
        /// <summary>
        /// Keeps a running bit count that drops by 8 each time a byte is emitted, and builds the
        /// length prefix from the hex text already written. For "AB", the second septet completes
        /// byte 0x41 and leaves 0x21, so the result is "04" + "4121".
        /// </summary>
        public static string UCPPack_old(string instr)
        {
            if (string.IsNullOrEmpty(instr))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder((instr.Length + 10));

            string szGSM7_Encoded = OzPDU_UCP_Gsm7Encoder.GetEncodedString(instr);

            int szRes = 0;

            int data = 0;
            int dataLenBits = 0;
            int counter = 0;

            foreach (char ch in szGSM7_Encoded)
            {
                counter++;
                byte septet = (byte)(ch & 0x7f);

                dataLenBits += 7;

                if (dataLenBits > 8)
                {
                    dataLenBits -= 8;

                    data += ((septet & ((1 << (7 - dataLenBits)) - 1)) << (8 - (7 - dataLenBits)));

                    sb.Append(data.ToString("X2"));

                    data = septet >> (7 - dataLenBits);
                }
                else
                {
                    data += septet << (dataLenBits - 7);
                }

                if (counter == szGSM7_Encoded.Length)
                {
                    szRes = sb.Length + 1;
                    sb.Append(data.ToString("X2"));
                    if (dataLenBits > 4)
                    {
                        szRes++;
                    }
                }
            }

            return (szRes.ToString("X2") + sb.ToString());
        }

        public static string UCPPackFast(string instr)
        {
            if ((instr == null) || (instr.Length == 0))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder((instr.Length + 10));

            string szGSM7_Encoded = OzPDU_UCP_Gsm7Encoder.GetEncodedString(instr);

            int szRes = 0;

            int data = 0;
            int dataLenBits = 0;

            foreach (char ch in szGSM7_Encoded)
            {
                byte septet = (byte)(ch & 0x7f);

                if ((dataLenBits & 0x07) != 0) //not full byte yet, needs padding
                {
                    dataLenBits += 7;

                    // Fills the top of the current byte with the low 7-r bits of the septet, where
                    // r is the new bit count mod 8. The septet's remaining high bits start the
                    // next byte. For 'B' (0x42) after 'A', r = 6: one bit (0) completes 0x41, and
                    // 0x42 >> 1 = 0x21 carries over.
                    data += ((septet & ((1 << (7 - (dataLenBits & 0x07))) - 1)) << (8 - (7 - (dataLenBits & 0x07))));
                    sb.Append(data.ToString("X2"));
                    data = septet >> (7 - (dataLenBits & 0x07));
                }
                else  //if dataLenBits==0 then this is the first iteration, always do it
                {
                    data += septet << (dataLenBits & 0x07); //append new data to what is left over from previous members
                    dataLenBits += 7;
                }

                // On the last septet, when all length*7 bits are used, the count is dataLenBits/4,
                // plus one if a partial byte is flushed. For "AB" that is 14/4 = 3, plus 1, giving
                // "04".
                if (dataLenBits == (szGSM7_Encoded.Length * 7))
                {
                    szRes = dataLenBits / 4;
                    if ((dataLenBits & 0x07) != 0)
                    {
                        sb.Append(data.ToString("X2"));
                        szRes++;
                    }
                }
            }

            return (szRes.ToString("X2") + sb.ToString());
        }

        /// <summary>
        /// Reads the hex-digit count from the first two characters and parses (count+1)/2 bytes. It
        /// extracts septets while a whole 7 bits fit in count*4 bits, then passes them through the
        /// GSM decoder. For "044121", count 4 gives 16 bits and septets at bits 0 and 7; a third at
        /// bit 14 would end at 21.
        /// </summary>
        public static string UCPUnPackFast(string instr)
        {
            if ((instr == null) || (instr.Length < 4))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder((instr.Length + 10));

            int Length = byte.Parse(instr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);

            byte[] inbytes = new byte[(Length + 1) / 2];

            if (inbytes.Length > (instr.Length - 1))
            {
                return "Error!"; ;
            }

            for (int i = 0; i < inbytes.Length; i++)
            {
                inbytes[i] = byte.Parse(instr.Substring(2 + 2 * i, 2), NumberStyles.HexNumber);
            }
            int i2;
            for (i2 = 0; (i2 + 7) <= (Length * 4); i2 += 7)
            {
                // A septet starting at bit offset 2-7 runs into the next byte. Its low 8-offset
                // bits come from the top of this byte and its remaining offset-1 bits from the
                // bottom of the next. Offsets 0 and 1 fit inside one byte.
                if (((i2 & 0x07) + 7) > 8)
                {
                    sb.Append((char)(((inbytes[i2 >> 3] >> 8 - (8 - (i2 & 0x07))) & ((1 << (8 - (i2 & 0x07))) - 1)) + (((inbytes[(i2 >> 3) + 1] & ((1 << ((i2 & 0x07) - 1)) - 1)) << (7 - ((i2 & 0x07) - 1)))))); //use this on ALL bytes!
                }
                else
                {
                    sb.Append((char)((inbytes[i2 >> 3] >> (i2 & 0x07)) & 0x7f));
                }
            }

            return OzPDU_UCP_Gsm7Encoder.GetDecodedString(sb.ToString());
        }

        /// <summary>
        /// Masks each character to 7 bits before packing, with no GSM conversion.
        /// </summary>
        public static byte[] Pack7Bit(string instr, out int bitLength)
        {
            byte[] inbytes = new byte[instr.Length];

            for (int i = 0; i < instr.Length; i++)
            {
                inbytes[i] = (byte)(instr[i] & 0x7f);
            }

            return Pack7Bit(inbytes, out bitLength);
        }

        /// <summary>
        /// Writes the same bit layout as UCPPackFast into ceil(bits/8) bytes. A completed byte goes
        /// to index (dataLenBits &gt;&gt; 3) - 1, and a final partial byte to dataLenBits &gt;&gt;
        /// 3. Null or empty input returns null with bitLength 0.
        /// </summary>
        public static byte[] Pack7Bit(byte[] inbytes, out int bitLength)
        {
            bitLength = 0;

            if ((inbytes == null) || (inbytes.Length == 0))
            {
                return null;
            }

            bitLength = inbytes.Length * 7;
            byte[] outBytes = new byte[(((bitLength % 8) == 0) ? (bitLength / 8) : ((bitLength / 8) + 1))];

            int data = 0;
            int dataLenBits = 0;

            foreach (byte b in inbytes)
            {
                byte septet = (byte)(b & 0x7f);

                if ((dataLenBits & 0x07) != 0) //not full byte yet, needs padding
                {
                    dataLenBits += 7;

                    data += ((septet & ((1 << (7 - (dataLenBits & 0x07))) - 1)) << (8 - (7 - (dataLenBits & 0x07))));
                    outBytes[(dataLenBits>> 3)-1] = (byte)data;
                    data = septet >> (7 - (dataLenBits & 0x07));
                }
                else  //if dataLenBits==0 then this is the first iteration, always do it
                {
                    data += septet << (dataLenBits & 0x07); //append new data to what is left over from previous members
                    dataLenBits += 7;
                }

                if (dataLenBits==bitLength)
                {
                    if ((dataLenBits & 0x07) != 0)
                    {
                        outBytes[dataLenBits >> 3] = (byte)data;
                    }
                }
            }

            return outBytes;
        }

        public static byte[] UnPack7Bit(string instr, int bitLength)
        {
            byte[] inbytes = new byte[instr.Length];

            for (int i = 0; i < instr.Length; i++)
            {
                inbytes[i] = (byte)(instr[i] & 0xff);
            }

            return UnPack7Bit(inbytes, bitLength);
        }
        /// <summary>
        /// Returns LengthMaxBits / 7 septets, each at index i2/7. The loop stops at the last 7-bit
        /// window that ends within LengthMaxBits rounded down to a multiple of 4.
        /// </summary>
        public static byte[] UnPack7Bit(byte[] inbytes, int LengthMaxBits)
        {
            if (inbytes == null)
            {
                return null;
            }

            int bytes = LengthMaxBits / 4;
            byte[] outBytes = new byte[(LengthMaxBits / 7)];

            for (int i2 = 0; (i2 + 7) <= bytes * 4; i2 += 7)
            {
                // Same two-byte split as in UCPUnPackFast.
                if (((i2 & 0x07) + 7) > 8)
                {
                    outBytes[i2 / 7] = (byte)(((inbytes[i2 >> 3] >> 8 - (8 - (i2 & 0x07))) & ((1 << (8 - (i2 & 0x07))) - 1)) + (((inbytes[(i2 >> 3) + 1] & ((1 << ((i2 & 0x07) - 1)) - 1)) << (7 - ((i2 & 0x07) - 1)))));//use this on ALL bytes!
                }
                else
                {
                    outBytes[i2 / 7] = (byte)(((inbytes[i2 >> 3] >> (i2 & 0x07)) & 0x7f));
                }
            }

            return outBytes;
        }

        /// <summary>
        /// Unpacks the septets, then runs them through the GSM decoder as characters.
        /// </summary>
        public static string UnPackGSM7Bit(string instr, int bitLength)
        {
            StringBuilder sb;

            byte[] inbytes = UnPack7Bit(instr, bitLength);
            sb = new StringBuilder(inbytes.Length);
            for (int i = 0; i < inbytes.Length; i++)
            {
                sb.Append((char)inbytes[i]);
            }

            return OzPDU_UCP_Gsm7Encoder.GetDecodedString(sb.ToString());
        }

        public static byte[] PackGSM7Bit(string instr, out int bitLength)
        {
            return Pack7Bit(OzPDU_UCP_Gsm7Encoder.GetEncodedString(instr), out bitLength);
        }

        /// <summary>
        /// Takes the same input as UCPUnPackFast but unpacks through UnPackGSM7Bit with count*4
        /// bits.
        /// </summary>
        public static string UCPUnPackSlow(string instr)
        {
            byte Length = byte.Parse(instr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int bits = Length * 4;
            char[] Chars = new char[(Length + 1) / 2];
            if (Chars.Length > (instr.Length - 1))
            {
                return "Error!"; ;
            }

            for (int i = 0; i < Chars.Length; i++)
            {
                Chars[i] = (char)byte.Parse(instr.Substring(2 + 2 * i, 2), NumberStyles.HexNumber);
            }

            return UnPackGSM7Bit(new string(Chars), bits);
        }
        /// <summary>
        /// Packs via PackGSM7Bit and prefixes ceil(bits/4) as two hex digits, with BitConverter's
        /// dashes removed. "AB" has 14 bits, giving "04" + "4121".
        /// </summary>
        public static string UCPPackSlow(string instr)
        {
            int bits = 0;
            byte[] PackedBytes = PackGSM7Bit(instr, out bits);
            int length = bits / 4;

            if ((bits % 4) != 0)
            {
                length++;
            }

            return (length.ToString("X2") + BitConverter.ToString(PackedBytes).Replace("-", ""));
        }

        /// <summary>
        /// Checks that the text holds the (count+1)/2 bytes the count needs and unpacks count*4
        /// bits. Seven characters pack to 49 bits, so the count is 13 and 52 bits are read. Septets
        /// at 0 through 42 fit; one at 49 would not.
        /// </summary>
        public static string UCPUnPackString(string instr)
        {
            int Length = byte.Parse(instr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int bits = Length * 4;
            if (((Length + 1) / 2) > ((instr.Length - 2) / 2))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < ((Length + 1) / 2); i++)
            {
                sb.Append((char)byte.Parse(instr.Substring(2 + 2 * i, 2), NumberStyles.HexNumber));
            }


            return UnPackGSM7BitString(sb.ToString(), bits);
        }

        /// <summary>
        /// Empty text maps to "00" here, because PackString returns the text "Error!" for it. The
        /// count is ceil(bits/4): 7 characters give 49 bits and "0D", 8 give 56 bits and "0E".
        /// </summary>
        public static string UCPPackString(string instr)
        {
            if (instr == "")
            {
                return "00";
            }

            int bits = 0;
            string PackedBytes = PackGSM7BitString(instr, out bits);
            int length = bits / 4;

            if ((bits % 4) != 0)
            {
                length++;
            }

            StringBuilder sb = new StringBuilder();

            foreach (char ch in PackedBytes)
            {
                // Each packed character holds one byte, written as two hex digits.
                sb.Append((ch & 0xff).ToString("X2"));
            }

            return (length.ToString("X2") + sb.ToString());
        }

        public static string PackGSM7BitString(string instr)
        {
            int i = 0;
            return PackGSM7BitString(instr, out i);
        }

        public static string PackGSM7BitString(string instr, out int bitLength)
        {
            return PackString(OzPDU_UCP_Gsm7Encoder.GetEncodedString(instr), out bitLength);
        }

        /// <summary>
        /// Treats every character as a full byte, so n characters give floor(8n/7) septets; 7
        /// characters give 8.
        /// </summary>
        public static string UnPackGSM7BitString(string instr)
        {
            return UnPackGSM7BitString(instr, (instr.Length * 8));
        }

        public static string UnPackGSM7BitString(string instr, int LengthMaxBits)
        {
            return OzPDU_UCP_Gsm7Encoder.GetDecodedString(UnPackString(instr, LengthMaxBits));
        }

        /// <summary>
        /// Returns one character per output byte (values 0-255) instead of hex. bitLength is 7 per
        /// input character, so empty input gives bitLength 0 and the text "Error!".
        /// </summary>
        public static string PackString(string instr, out int bitLength)
        {
            bitLength = instr.Length * 7;

            if ((instr == null) || (instr.Length == 0))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder((instr.Length + 10));

            int data = 0;
            int dataLenBits = 0;

            foreach (char ch in instr)
            {
                int septet = ch & 0x7f;

                if ((dataLenBits & 0x07) != 0) //not full byte yet, needs padding
                {
                    dataLenBits += 7;

                    data += ((septet & ((1 << (7 - (dataLenBits & 0x07))) - 1)) << (8 - (7 - (dataLenBits & 0x07))));
                    sb.Append((char)data);
                    data = septet >> (7 - (dataLenBits & 0x07));
                }
                else  //if dataLenBits==0 then this is the first iteration, always do it
                {
                    data += septet << (dataLenBits & 0x07); //append new data to what is left over from previous members
                    dataLenBits += 7;
                }

                // After the last septet, a byte with free high bits is still pending. It is
                // flushed unless the total is a multiple of 8, in which case the last septet
                // already completed it.
                if (dataLenBits == bitLength)
                {
                    if ((dataLenBits & 0x07) != 0)
                    {
                        sb.Append((char)data);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Needs exactly ceil(LengthMaxBits/8) characters, otherwise returns "Error!". For bytes
        /// 0x41 0x21 and 14 bits, the septet at bit 0 is 0x41. The septet at bit 7 joins bit 7 of
        /// the first byte (0) with the second byte's low 6 bits shifted up one: 0x42.
        /// </summary>
        public static string UnPackString(string instr, int LengthMaxBits)
        {
            if ((instr == null) || (instr.Length == 0))
            {
                return "Error!";
            }

            StringBuilder sb = new StringBuilder((instr.Length + 10));

            byte[] inbytes = new byte[((LengthMaxBits % 8) == 0) ? (LengthMaxBits / 8) : ((LengthMaxBits / 8) + 1)];

            if (inbytes.Length != instr.Length)
            {
                return "Error!";
            }

            for (int i = 0; i < inbytes.Length; i++)
            {
                inbytes[i] = (byte)(instr[i] & 0xff);
            }

            for(int i2 = 0; i2 + 7 <= LengthMaxBits; i2 += 7)
            {
                // Same two-byte split as in UCPUnPackFast.
                if (((i2 & 0x07) + 7) > 8)
                {
                    sb.Append((char)(((inbytes[i2 >> 3] >> (8 - (8 - (i2 & 0x07)))) & ((1 << (8 - (i2 & 0x07))) - 1)) + (((inbytes[(i2 >> 3) + 1] & ((1 << ((i2 & 0x07) - 1)) - 1)) << (7 - ((i2 & 0x07) - 1)))))); //use this on ALL bytes!
                }
                else
                {
                    sb.Append((char)(((inbytes[i2 >> 3] >> (i2 & 0x07)) & 0x7f))); //use this on ALL bytes!
                }
            }

            return sb.ToString();
        }
    }
}
