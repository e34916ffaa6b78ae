using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace Ozeki.WbXml
{
    /// <summary>
    /// Static helpers that write WBXML into a StringBuilder, one char per byte, and read it back
    /// from a StreamReader one char per byte. The encoding, string table and code page are static,
    /// so every caller in the process shares them and concurrent encodes or decodes interfere.
    /// </summary>
    public class ozBaseThingsForWBXML
    {
        /// <summary>
        /// Kodolas szerint a kodolo Encoding valtozonak. Default ertek UTF-8.
        /// </summary>
        public static System.Text.Encoding CurrentEncoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// A line-ok nevet-et tartalmazo byte-okat tartalmazo list-ets byte tombox-ka lehet alakitani.
        /// Ez a string table wbxml-ban, es fordetottan.
        /// </summary>
        public static byte[] stringTable = null;
        /// <summary>
        /// Tracks the code page last written by changeCodePageIfNecessary. It starts at 0 and is
        /// never reset here, so a second document built in the same process may skip a needed
        /// SWITCH_PAGE.
        /// </summary>
        public static int currentCodePage = 0;

        #region WAP-OTA browser settings related bytes
        public const string WAP_OTA_stringOfCharacteristicList = "CHARACTERISTIC-LIST";
        public const string WAP_OTA_stringOfCharacteristic = "CHARACTERISTIC";
        public const string WAP_OTA_stringOfParm = "PARM";
        public const int WAP_OTA_ByteValOfCharacteristicList = 5;
        public const int WAP_OTA_ByteValOfCharacteristic = 6;
        public const int WAP_OTA_ByteValOfParm = 7;

        /// <summary>
        /// Added to a tag token to flag content (0x40), attributes (0x80) or both (0xC0). For
        /// example, PARM 7 with attributes becomes 0x87.
        /// </summary>
        public const int nodeWithContentBytevalModifier = 0x40;
        public const int nodeWithAttributeBytevalModifier = 0x80;
        public const int nodeWithContentAndAttributeBytevalModifier = 0xc0;

        public const int WAP_OTA_ParmNameBearerByte = 18;
        public const int WAP_OTA_ParmNamePPPAuthtypeByte = 34;
        public const int WAP_OTA_ParmNamePPPAuthnameByte = 35;
        public const int WAP_OTA_ParmNamePPPAuthsecretByte = 36;
        public const int WAP_OTA_ParmNamePPPLogintypeByte = 29;
        public const int WAP_OTA_ParmNameProxyByte = 19;
        public const int WAP_OTA_ParmNameProxyTypeByte = 22;
        public const int WAP_OTA_ParmNameProxyAuthnameByte = 24;
        public const int WAP_OTA_ParmNameProxyAuthsecretByte = 25;
        public const int WAP_OTA_ParmNameProxyLogintypeByte = 30;
        public const int WAP_OTA_ParmNamePortByte = 20;
        public const int WAP_OTA_ParmNameCSDDialstringByte = 33;
        public const int WAP_OTA_ParmNameCSDCallTypeByte = 40;
        public const int WAP_OTA_ParmNameCSDCallspeedByte = 41;
        public const int WAP_OTA_ParmNameISPNameByte = 126;
        public const int WAP_OTA_ParmNameSMSSMSCAddressByte = 26;
        public const int WAP_OTA_ParmNameUSSDServiceCodeByte = 27;
        public const int WAP_OTA_ParmNameGPRSAccessPointNameByte = 28;
        public const int WAP_OTA_ParmNameNameByte = 21;
        public const int WAP_OTA_ParmNameURLByte = 23;

        /// <summary>
        /// Version of Wapforum OTA Browser Settings Format
        /// </summary>
        public const int WAP_OTA_WBXMLversion = 0x01;
        /// <summary>
        /// Version of WAP-OTA Browser Settings MIMEs
        /// </summary>
        public const int WAP_OTA_upi = 0x01;
        /// <summary>
        /// MIB id of supports character set
        /// </summary>
        public const int WAP_OTA_charset = 106;
        /// <summary>
        /// WAP OTA Browser Settings string table length 0x00 (0). So no string table, inline strings are used
        /// </summary>
        public const int WAP_OTA_string_table_length = 0x00;
        /// <summary>
        /// END token b0000 0001 1
        /// </summary>
        public const int WAP_OTA_end = 0x01;
        /// <summary>
        /// VALUE token b0001 0001 17
        /// </summary>
        public const int WAP_OTA_value = 0x11;
        /// <summary>
        /// I_STR token b0000 0011 3
        /// </summary>
        public const int WAP_OTA_inline_string_start = 0x03;
        /// <summary>
        /// null b0000 0000 0
        /// </summary>
        public const int WAP_OTA_inline_string_end = 0x00;
        /// <summary>
        /// STR_T token b1000 0011 131
        /// </summary>
        public const int WAP_OTA_string_table_reference_follow = 0x83;
        /// <summary>
        /// EXT_I_0 token
        ///	immediate value is an entity (mb_u_int32) that refers to a single character in the Unicode character set [ ]
        /// </summary>
        public const int WAP_OTA_entity = 0x02;
        /// <summary>
        /// OPAQUE token	b1100 0011
        ///	Opaque token is followed by a counter indicating number of bytes of opaque values
        /// </summary>
        public const int WAP_OTA_opaque = 0xc3;
        /// <summary>
        /// TRUE token 00101100
        /// </summary>
        public const int WAP_OTA_true = 0x2c;
        /// <summary>
        /// FALSE token 11
        /// </summary>
        public const int WAP_OTA_false = 0x0b;
        /// <summary>
        /// EXT_T_0 token = 128 dec
        /// </summary>
        public const int WAP_OTA_EXT_T_0 = 0x80;
        /// <summary>
        /// element token = SWITCH_PAGE 0 dec
        /// </summary>
        public const int WAP_OTA_Switch_codepage = 0;
        #endregion

        #region WAP-OTA WBXML for SyncML Synchronization Settings format
        public const string WAP_OTA_stringOfSMLSyncSettings = "SyncSettings";
        public const string WAP_OTA_stringOfSMLVersion = "Version";
        public const string WAP_OTA_stringOfSMLHostAddr = "HostAddr";
        public const string WAP_OTA_stringOfSMLPort = "Port";
        public const string WAP_OTA_stringOfSMLRemoteDB = "RemoteDB";
        public const string WAP_OTA_stringOfSMLCTType = "CTType";
        public const string WAP_OTA_stringOfSMLCTVer = "CTVer";
        public const string WAP_OTA_stringOfSMLURI = "URI";
        public const string WAP_OTA_stringOfSMLName = "Name";
        public const string WAP_OTA_stringOfSMLAuth = "Auth";
        public const string WAP_OTA_stringOfSMLAuthLevel = "AuthLevel";
        public const string WAP_OTA_stringOfSMLAuthScheme = "AuthScheme";
        public const string WAP_OTA_stringOfSMLUsername = "Username";
        public const string WAP_OTA_stringOfSMLCred = "Cred";
        public const string WAP_OTA_stringOfSMLConRef = "ConRef";
        public const string WAP_OTA_stringOfSMLConType = "ConType";
        public const string WAP_OTA_stringOfSMLBearer = "Bearer";
        public const string WAP_OTA_stringOfSMLAddrType = "AddrType";
        public const string WAP_OTA_stringOfSMLAddr = "Addr";
        public const string WAP_OTA_stringOfSMLRefID = "RefID";

        public const int WAP_OTA_ByteValOfSMLSyncSettings = 21;
        public const int WAP_OTA_ByteValOfSMLVersion = 24;
        public const int WAP_OTA_ByteValOfSMLHostAddr = 16;
        public const int WAP_OTA_ByteValOfSMLPort = 18;
        public const int WAP_OTA_ByteValOfSMLRemoteDB = 20;
        public const int WAP_OTA_ByteValOfSMLCTType = 14;
        public const int WAP_OTA_ByteValOfSMLCTVer = 15;
        public const int WAP_OTA_ByteValOfSMLURI = 22;
        public const int WAP_OTA_ByteValOfSMLName = 17;
        public const int WAP_OTA_ByteValOfSMLAuth = 7;
        public const int WAP_OTA_ByteValOfSMLAuthLevel = 8;
        public const int WAP_OTA_ByteValOfSMLAuthScheme = 9;
        public const int WAP_OTA_ByteValOfSMLUsername = 23;
        public const int WAP_OTA_ByteValOfSMLCred = 13;
        public const int WAP_OTA_ByteValOfSMLConRef = 11;
        public const int WAP_OTA_ByteValOfSMLConType = 12;
        public const int WAP_OTA_ByteValOfSMLBearer = 10;
        public const int WAP_OTA_ByteValOfSMLAddrType = 6;
        public const int WAP_OTA_ByteValOfSMLAddr = 5;
        public const int WAP_OTA_ByteValOfSMLRefID = 19;
        #endregion

        #region OMA WV CSP WBXML
        public const string WAP_OMA_stringOfWVWVCSPMessage = "WV-CSP-Message";
        public const int WAP_OMA_ByteValOfWVWVCSPMessage = 9;

        public const string WAP_OMA_stringOfWVContentData = "ContentData";
        public const string WAP_OMA_stringOfWVContentEncoding = "ContentEncoding";

        public const string WAP_OMA_stringOfWVAttrName = "xmlns";
        public const string WAP_OMA_stringOfWVAttrXMLNSCSP = "http://www.wireless-village.org/CSP";
        public const string WAP_OMA_stringOfWVAttrXMLNSPA = "http://www.wireless-village.org/PA";
        public const string WAP_OMA_stringOfWVAttrXMLNSTRC = "http://www.wireless-village.org/TRC";
        public const int WAP_OMA_ByteValOfWVAttrXMLNSCSP = 5;
        public const int WAP_OMA_ByteValOfWVAttrXMLNSPA = 6;
        public const int WAP_OMA_ByteValOfWVAttrXMLNSTRC = 7;

        public const int WAP_OMA_WAPProvisioningDocPublicIdentifier = 11;

        public const string WAP_OMA_stringOfWAPProvisioningDoc = "wap-provisioningdoc";
        public const int WAP_OMA_ByteValOfWAPProvisioningDoc = 5;

        public const string WAP_OMA_stringOfWAPProvisioningCharacteristic = "characteristic";
        public const int WAP_OMA_ByteValOfWAPProvisioningCharacteristic = 6;

        public const string WAP_OMA_stringOfWAPProvisioningParm = "parm";
        public const int WAP_OMA_ByteValOfWAPProvisioningParm = 7;

        public const string WAP_OMA_stringOfWAPProvisioningAttrType = "type";
        public const int WAP_OMA_ByteValOfWAPProvisioningAttrType = 80;

        public const string WAP_OMA_stringOfWAPProvisioningAttrName = "name";
        public const int WAP_OMA_ByteValOfWAPProvisioningAttrName = 5;

        public const string WAP_OMA_stringOfWAPProvisioningAttrValue = "value";
        public const int WAP_OMA_ByteValOfWAPProvisioningAttrValue = 6;

        public const string WAP_OMA_stringOfWAPProvisioningAttrVersion = "version";
        public const int WAP_OMA_ByteValOfWAPProvisioningAttrVersion = 69;

        public const string WAP_OMA_stringOfWAPProvisioningAttrVersionIs1Dot0 = "1.0";
        public const int WAP_OMA_ByteValOfWAPProvisioningAttrVersionIs1Dot0 = 70;

        public const string WAP_OMA_stringOfWAPProvisioningAttrNameAAUTHTYPE = "AAUTHTYPE";
        #endregion


        #region For Encoding numbers to or read from WBXML:
        /// <summary>
        /// Beerget egy wbxml bufferba a byte elott elirt 4 elemu byte tombot.
        /// </summary>
        /// <param name="WBXMLVersion"></param>
        /// <param name="publicIdentifier"></param>
        /// <param name="sb"></param>
        public static void startWBXMLCode(StringBuilder sb, int WBXMLVersion, int publicIdentifier)
        {
            // The header is version, public id, charset 106 and a zero string-table length.
            // Because the length is always written as 0, a string table built with
            // appendStringToStringTable is not emitted by this call.
            sb.Append((char)WBXMLVersion/*version*/);
            sb.Append((char)publicIdentifier /*public indentifier*/);
            sb.Append((char)WAP_OTA_charset /*charset*/);
            sb.Append((char)WAP_OTA_string_table_length /*string table length*/);
        }


        /// <summary>
        /// The token byte is assumed to stay below 0x40 so that adding the flag does not carry into
        /// another bit. For example, 5 with content and attributes becomes 0xC5.
        /// </summary>
        public static void tagStart2WBXML(StringBuilder sb, bool hasAttribute, bool hasContent, int byteVal)
        {
            if (hasAttribute & hasContent)
            {
                sb.Append((char)(byteVal + nodeWithContentAndAttributeBytevalModifier));
            }
            else if (hasAttribute)
            {
                sb.Append((char)(byteVal + nodeWithAttributeBytevalModifier));
            }
            else if (hasContent)
            {
                sb.Append((char)(byteVal + nodeWithContentBytevalModifier));
            }
            else
            {
                sb.Append((char)byteVal);
            }
        }


        public static void tagEnd2WBXML(StringBuilder sb)
        {
            sb.Append((char)WAP_OTA_end);
        }


        /// <summary>
        /// Egy darab intt alakit at egy mb_u_int32 tipusra.
        /// </summary>
        /// <param name="integ"></param>
        /// <returns></returns>
        public static byte[] createMBUInt32FromInt(int integ)
        {
            // Builds a multi-byte unsigned int: 7 bits per byte, most significant group first,
            // with bit 0x80 set on every byte except the last. For example, 300 becomes 0x82 0x2C.
            List<byte> intList = new List<byte>();
            int currentNumber = integ;

            do
            {
                int currentWbxmlChar = currentNumber & 0x7F/*127*/;

                // The loop stops once the remaining value is zero. A zero input produces no bytes
                // here and gets its single 0 byte after the loop.
                if (currentWbxmlChar <= 0 && currentNumber == 0)
                {
                    break;
                }

                // Only the first group extracted, the low 7 bits, lacks the continuation bit. It
                // ends up last after the reverse.
                if (currentNumber != integ)
                {
                    intList.Add((byte)(currentWbxmlChar + 0x80));
                }
                else
                {
                    intList.Add((byte)currentWbxmlChar);
                }
                currentNumber = currentNumber >> 7;
            }
            while (true);

            intList.Reverse();

            if (intList.Count == 0)
            {
                intList.Add(0);
            }

            return intList.ToArray();
        }


        /// <summary>
        /// egy mb_u_int32 byte tombot int-te alakit vissza.
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static int createIntFromMBUInt32(byte[] byteArray)
        {
            // Each non-last byte has 0x80 subtracted and is shifted by 7 times the number of bytes
            // after it. For example, 0x82 0x2C gives (2<<7)|44 = 300.
            int shifter = byteArray.Length - 1;
            int[] vectorIntIndex = new int[byteArray.Length];

            for (int i = 0; i < byteArray.Length; i++)
            {
                if (i != byteArray.Length - 1)
                {
                    vectorIntIndex[i] = (byteArray[i] - 128) << 7 * shifter;
                }
                else
                {
                    vectorIntIndex[i] = byteArray[i];
                }
                shifter--;
            }

            int intVal = 0;
            for (int i = 0; i < vectorIntIndex.Length; i++)
            {
                intVal = intVal | vectorIntIndex[i];
            }

            return intVal;
        }


        public static bool isLastMBUInt32Element(byte b)
        {
            if (b >= 0x80)
            {
                return false;
            }

            return true;
        }


        public static void putMBUInt32ToWBXML(StringBuilder sb, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append((char)bytes[i]);
            }
        }


        public static byte[] getMBUInt32FromWBXML(StreamReader sr)
        {
            List<byte> intList = new List<byte>();

            // Reads until a byte below 0x80 ends the number or the stream runs out. On an empty
            // stream it returns an empty array, which decodes to 0.
            while (sr.Peek() >= 0)
            {
                int currentChar = sr.Read();
                intList.Add((byte)currentChar);
                if (isLastMBUInt32Element((byte)currentChar))
                {
                    break;
                }
            }

            return intList.ToArray();
        }
        #endregion


        #region entity
        /// <summary>
        /// void putEntityToWBXML(StringBuilder sb, char ch)
        /// Beirja a StringBuilder-be a megfelelo adatokat egy entity-nek.
        /// Az entity c card es z-cip.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="ch"></param>
        public static void putEntityToWBXML(StringBuilder sb, char ch)
        {
            // An entity is EXT_I_0 followed by the character code as a multi-byte int, so one char
            // becomes 2 to 4 bytes.
            byte[] mbuInt32 = createMBUInt32FromInt(ch);
            sb.Append((char)WAP_OTA_entity);
            putMBUInt32ToWBXML(sb, mbuInt32);
        }


        /// <summary>
        /// void getEntityFromWBXML(StreamReader sr, StringBuilder sb)
        /// Beolvas egy entity-t a WBXML bol.
        /// A tag a kiirodik egy StringBuilder-be.
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="sb"></param>
        public static void getEntityFromWBXML(StreamReader sr, StringBuilder sb)
        {
            byte[] mbuInt32 = getMBUInt32FromWBXML(sr);
            sb.Append((char)createIntFromMBUInt32(mbuInt32));
        }
        #endregion


        #region integer
        /// <summary>
        /// Beirja a StringBuilder-be a megfelelo byte-okat, hogy legyen egy darab integer.
        /// Az integer-t ugy irja bele a _sb StringBuilder-be hogy leirja hogy ez inline integer,
        /// majd bele irja az integer-be levo elemek darabszamat byte-okkal (a negyesevel kapott bytes 
        /// darabszamat kodolja be MBU_INT32 byte tipusba), leirja az integert 
        /// (txt sorozatbol byte-kat csinalunk (ASCII)).
        /// Ezt a fuggvenyt a ozInlineString2WBXML-bol hivjak.
        /// </summary>
        /// <param name="sb">WBXML-t tartalmazo StringBuilder</param>
        /// <param name="integ">A beletenni kivant inline integer.</param>
        public static void putIntegerToWBXML(StringBuilder sb, int integ)
        {
            // The integer is sent as OPAQUE big-endian bytes with no leading zero bytes. For
            // example, 0x1234 gives C3 02 12 34. A leading "0" is added to odd-length hex so that
            // every pair forms one byte.
            sb.Append((char)WAP_OTA_opaque);
            string hexStringForNumbers = String.Format("{0:X}", integ);
            if (hexStringForNumbers.Length % 2 != 0)
            {
                hexStringForNumbers = "0" + hexStringForNumbers;
            }

            putMBUInt32ToWBXML(sb, createMBUInt32FromInt(hexStringForNumbers.Length / 2));

            for (int i = 0; i < hexStringForNumbers.Length; i += 2)
            {
                string hexChar = hexStringForNumbers[i].ToString() + hexStringForNumbers[i + 1].ToString();
                sb.Append((char)int.Parse(hexChar, NumberStyles.HexNumber));
            }
        }


        public static void getIntegerFromWBXML(StreamReader sr, StringBuilder sb)
        {
            int len = createIntFromMBUInt32(getMBUInt32FromWBXML(sr));

            StringBuilder strBuild = new StringBuilder();
            // The loop stops early at end of stream, so a truncated value is parsed from fewer
            // bytes without reporting an error. Zero bytes produce an empty hex string, which
            // int.Parse cannot parse.
            for (int i = 0; i < len && sr.Peek() >= 0; i++)
            {
                // The bytes are rebuilt into a hex string and parsed back, then appended as
                // decimal text.
                strBuild.Append(String.Format("{0:X2}", sr.Read()));
            }

            sb.Append(int.Parse(strBuild.ToString(), NumberStyles.HexNumber).ToString());
        }
        #endregion


        #region inline string codes
        /// <summary>
        /// void ozInlineString2WBXML(StringBuilder sb, string Value)
        /// Keres egy StringBuilder@, es egy string-et. Ez a string lesz a StringBuilder-be annyi byte-ba, hanyadikan minden byte-t a StringBuilder-be irja.
        /// Eloszor a byte-ok ele elegyzi a jelzo byte-ot, mely tudatja hogy ez dummy inline string.
        /// </summary>
        /// <param name="sb">StringBuilder-nek</param>
        /// <param name="Value">string</param>
        public static void inlineString2WBXML(StringBuilder sb, string Value)
        {
            sb.Append((char)WAP_OTA_inline_string_start);
            // The value is encoded with CurrentEncoding and written between I_STR and a 0
            // terminator. A 0 byte inside the encoded value would end the string early on reading.
            byte[] ba = CurrentEncoding.GetBytes(Value);
            for (int i = 0; i < ba.Length; i++)
            {
                sb.Append((char)ba[i]);
            }
            sb.Append((char)WAP_OTA_inline_string_end);
        }


        public static string fromWBXMLInlineStringReader(StreamReader sr, ArrayList errorList)
        {
            List<byte> bytes = new List<byte>();

            // Reads up to the 0 terminator, which is consumed but not kept. If there is no
            // terminator, it reads to the end of the stream. The errorList argument is never used.
            while (sr.Peek() >= 0)
            {
                bool endFound = false;
                int byteI = sr.Read();
                if (byteI == WAP_OTA_inline_string_end)
                {
                    endFound = true;
                }
                else
                {
                    bytes.Add((byte)byteI);
                }

                if (endFound)
                {
                    break;
                }
            }

            return CurrentEncoding.GetString(bytes.ToArray());
        }
        #endregion


        #region STR_T
        public static void getStringTableFromWBXML(StreamReader sr, ArrayList errorList)
        {
            List<byte> sTables = new List<byte>();

            //StringTable lehet null is, csak hogy jelölje hogy nincs stringTable, ezt olvassa ki!
            if (sr.Peek() >= 0)
            {
                // The table length is a multi-byte int followed by that many raw bytes. A short
                // read is recorded as UnexpectedEndOfFile, and the partial table is still kept.
                int readLen = createIntFromMBUInt32(getMBUInt32FromWBXML(sr));
                if (readLen != 0)
                {
                    int j = 0;
                    for (; j < readLen && sr.Peek() >= 0; j++)
                    {
                        sTables.Add((byte)sr.Read());
                    }

                    if (j != readLen)
                    {
                        ozXMLError error = new ozXMLError((int)ozXMLError.errorCodes.UnexpectedEndOfFile, "Length of string table is not correct!");
                        errorList.Add(error);
                    }
                }
            }

            // A zero-length or missing table leaves stringTable null, so later STR_T lookups
            // return null.
            if (sTables.Count != 0)
            {
                stringTable = sTables.ToArray();
            }
            else
            {
                stringTable = null;
            }
        }


        public static string getStringFromStringTable(StreamReader sr)
        {
            if (null == stringTable)
            {
                return null;
            }

            List<byte> bytList = new List<byte>();
            // The value read here is the byte offset into the table, not a length. The string runs
            // from that offset to the next 0 byte or the end of the table, and an offset past the
            // end yields an empty string.
            int lenOfString = createIntFromMBUInt32(getMBUInt32FromWBXML(sr));

            for (int i = lenOfString; i >= 0 && i < stringTable.Length && stringTable[i] != 0; i++)
            {
                bytList.Add(stringTable[i]);
            }

            return CurrentEncoding.GetString(bytList.ToArray());
        }


        /// <summary>
        /// Each appended string is stored 0-terminated at the end of the table, so its offset is
        /// the table length before the call. Duplicate strings are stored again.
        /// </summary>
        public static void appendStringToStringTable(string appendableString)
        {
            List<byte> intermedBuffer = new List<byte>();
            if (null != stringTable)
            {
                for (int i = 0; i < stringTable.Length; i++)
                {
                    intermedBuffer.Add(stringTable[i]);
                }
            }

            byte[] bytes = CurrentEncoding.GetBytes(appendableString);
            for (int i = 0; i < bytes.Length; i++)
            {
                intermedBuffer.Add(bytes[i]);
            }
            intermedBuffer.Add(0);

            stringTable = intermedBuffer.ToArray();
        }


        public static void putStringTableToWBXML(StringBuilder sb)
        {
            if (null != stringTable)
            {
                // The length is written as a multi-byte int and then the raw bytes. A null table
                // is written as length 0.
                putMBUInt32ToWBXML(sb, createMBUInt32FromInt(stringTable.Length));
                for (int i = 0; i < stringTable.Length; i++)
                {
                    sb.Append((char)(stringTable[i]));
                }
            }
            else
            {
                putMBUInt32ToWBXML(sb, createMBUInt32FromInt(0));
            }
        }
        #endregion


        #region OPAQUE
        //A szeveg hossza byte-okban lesz.
        /// <summary>
        /// Beletesz egy OPAUE tipusu adatot a wbxmlbe
        /// Elobb egy jeloleset! Majd beirja a bytehosszat mb_uint32 formatumban, majd beirja az adatokat plain text-kent.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="data"></param>
        public static void putBinaryDataToWBXML(StringBuilder sb, string data)
        {
            // The length is data.Length in chars, and each char is written as one char. Only chars
            // up to 0xFF map to single bytes, so the count matches bytes only for such data.
            sb.Append((char)WAP_OTA_opaque);
            putMBUInt32ToWBXML(sb, createMBUInt32FromInt(data.Length));
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i]);
            }
        }


        /// <summary>
        /// Beolvassa az opaque adatokat, majd a string builderbe beleirja az opaque stringet.
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="sb"></param>
        /// <param name="errorList"></param>
        public static void getBinaryDataFromWBXML(StreamReader sr, StringBuilder sb, ArrayList errorList)
        {
            ozXMLError errNOT_BINARY = new ozXMLError((int)ozXMLError.errorCodes.WBXMLParsingError,
                "Not binary data format!");

            if (sr.Peek() >= 0)
            {
                // Unlike the integer reader, this one expects to consume the OPAQUE token itself,
                // so callers must not have read it already.
                if (sr.Read() != WAP_OTA_opaque)
                {
                    errorList.Add(errNOT_BINARY);
                    return;
                }
                int len = createIntFromMBUInt32(getMBUInt32FromWBXML(sr));
                // A short stream ends the copy quietly, with no error added.
                for (int i = 0; i < len && sr.Peek() >= 0; i++)
                {
                    char tempChar = (char)sr.Read();
                    sb.Append(tempChar);
                }
            }
        }
        #endregion


        #region dateTime
        // Binary date can be added as an inline string because the data format follows the attribute name. The time and date are separated using a “T” delimiter.

        /// <summary>
        /// A kerdeses idot beleteszi a WBXML-be a String builderbe.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="dateAndTime"></param>
        public static void putDateAndTimeStringToWBXML(StringBuilder sb, string dateAndTime)
        {
            inlineString2WBXML(sb, dateAndTime);
        }


        /// <summary>
        /// Beolvassa az aktualisan kereses szerinti datumot a wbmxlbol, belemeti az input parameterekbe.
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        /// <param name="timeZone"></param>
        /// <param name="errorList"></param>
        public static void getDateAndTimeFromWBXML(StreamReader sr, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second, ref byte timeZone, ArrayList errorList)
        {
            ozXMLError errDATETIME = new ozXMLError((int)ozXMLError.errorCodes.WBXMLParsingError, "Wrong date and time format in this context!");

            if (sr.Peek() >= 0)
            {
                int status = sr.Read();
                if (status == WAP_OTA_opaque)
                {
                    int dataLen = createIntFromMBUInt32(getMBUInt32FromWBXML(sr));
                    int[] dateTimeData = new int[6];
                    // At least 6 bytes are required. Extra bytes are read and dropped so the
                    // stream stays aligned after this value.
                    if (dataLen < dateTimeData.Length)
                    {
                        errorList.Add(errDATETIME);
                        return;
                    }
                    int readCount = 0;
                    for (int i = 0; i < dataLen && sr.Peek() >= 0; i++)
                    {
                        int readByte = sr.Read();
                        if (i < dateTimeData.Length)
                        {
                            dateTimeData[i] = readByte;
                        }
                        readCount++;
                    }
                    if (readCount < dateTimeData.Length)
                    {
                        errorList.Add(errDATETIME);
                        return;
                    }

                    // Bits are packed across bytes 0 to 4: year is 12 bits, month 4, day 5, hour
                    // 5, minute 6, second 6. Byte 5 is the time zone. The mask on byte 3 is the
                    // constant 15 (0x0F), which gives the low 4 bits of minute.
                    timeZone = (byte)dateTimeData[5];
                    second = dateTimeData[4] & 0x3F;
                    minute = (dateTimeData[4] >> 6) + ((dateTimeData[3] & WAP_OTA_ByteValOfSMLCTVer) << 2);
                    hour = (dateTimeData[3] >> 4) + ((dateTimeData[2] & 0x01) << 4);
                    day = (dateTimeData[2] & 0x3F) >> 1;
                    month = (dateTimeData[2] >> 6) + ((dateTimeData[1] & 0x03) << 2);
                    year = (dateTimeData[1] >> 2) + ((dateTimeData[0] & 0x3F) << 6);
                }
                else
                {
                    errorList.Add(errDATETIME);
                    return;
                }
            }
        }


        /// <summary>
        /// stringbe beolvassa a datumot
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="sb"></param>
        /// <param name="errorList"></param>
        public static void getDateAndTimeStringFromWBXML(StreamReader sr, StringBuilder sb, ArrayList errorList)
        {
            sb.Append(fromWBXMLInlineStringReader(sr, errorList));
        }
        #endregion


        /// <summary>
        /// Ellenorzi, hogy a kodolor inputString bytehosszabol hosszabb-e, mintsem amennyi maximumban kodolhato legyen
        /// Eg: AAuthName ppp-nel nem lehet 32 byte nel hoszabb, ugy kell hasznalni ezt hogy ha inputString bytehosszabol hosszabb akkor false-t ad vissza
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="maxLengthInBytes"></param>
        /// <returns></returns>
        public static bool isGoodStringLengthInBytes(string inputString, int maxLengthInBytes)
        {
            // The check counts encoded bytes, not chars, so a multi-byte UTF-8 character counts
            // more than once against the limit.
            byte[] b = CurrentEncoding.GetBytes(inputString);
            if (b.Length > maxLengthInBytes)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Ha a paraeterben levo inputWBXML bufferba nem megfelelo codePage-ben kerult belepakolasa legyen a codepage,
        /// akkor beleirja a WBXMLbufferba ezt encoding-ot, es azutan beleirja az adott codePage byte-jat.
        /// Ezutan az uj codepage-jet lementi a currentbyte valtozoba.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="codePAGE"></param>
        public static void changeCodePageIfNecessary(StringBuilder sb, int codePAGE)
        {
            // SWITCH_PAGE (0) and the page byte are written only when the page differs from the
            // static current page, which is then updated.
            if (currentCodePage != codePAGE)
            {
                sb.Append((char)WAP_OTA_Switch_codepage);
                sb.Append((char)codePAGE);

                currentCodePage = codePAGE;
            }
        }


        #region misc string proccessing helper function
        public static ArrayList getOTABrowserSettingsParmNames()
        {
            const string frstMarker = "//";
            StreamReader sr = null;
            ArrayList alist = new ArrayList();

            try
            {
                // Reads the embedded resource line by line. Lines that are exactly "//" or empty
                // are skipped, and everything else is returned as a name. On any failure, the
                // names read so far are returned.
                string resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".infofiles." + "OTABrowsSetParmNames.txt";
                sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
                while (!sr.EndOfStream)
                {
                    string currentLine = sr.ReadLine();
                    switch (currentLine)
                    {
                        case frstMarker:
                            break;

                        case "":
                            break;

                        default:
                            alist.Add(currentLine);
                            break;
                    }
                }

                sr.Close();

            }

            catch (Exception exp1)
            {
                string exceptStr = exp1.Message;
                try
                {
                    sr.Close();

                }
                catch (Exception except)
                {
                    string strExcept = except.Message;
                }
            }
            finally
            {
                if (null != sr)
                {
                    sr.Close(); sr.Dispose(); sr = null;
                }
            }
            return alist;
        }


        public static string replaceSpecialCharacters(string input)
        {
            // "&" must be replaced first, or the "&" in entities produced by the later
            // replacements would be escaped again.
            return input.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
        #endregion misc string function
    }
}
