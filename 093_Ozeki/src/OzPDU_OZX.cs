/*
 * Defines the packets of a binary request/response protocol and how each is framed. Every packet
 * starts with a one-byte command ID. Packets whose HasData returns true follow it with a 4-byte
 * payload length and the payload from EncodeData. Decode reads the command byte, gets a matching
 * empty subclass from GetCommandInstance, checks the length against the buffer, and lets the
 * subclass's DecodeData fill its fields. It then moves the caller's offset to the end of the
 * frame. Subclasses build their payloads with the CyneTraBytes writers and must read them back in
 * the same order.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Subclasses override GetCommandID and HasData, and EncodeData and DecodeData when they carry
    /// fields. A plain base instance reports command 0 and no data.
    /// </summary>
    public class OzPDU_OZX
    {
        
        /// <summary>
        /// Command IDs come in pairs: each request has an odd value and its response is the next
        /// even value. GetCommandInstance maps these values back to subclasses, so a new command
        /// needs a constant, a subclass and a case there.
        /// </summary>
        public const byte Login = 1;
        public const byte Login_Resp = 2;
        
        public const byte Keepalive = 3;
        public const byte Keepalive_Resp = 4;

        public const byte Send = 5;
        public const byte Send_Resp = 6;

        public const byte Send_Success = 7;
        public const byte Send_Success_Resp = 8;

        public const byte Send_Failed = 9;
        public const byte Send_Failed_Resp = 10;

        public const byte Send_DeliverySuccess = 11;
        public const byte Send_DeliverySuccess_Resp = 12;

        public const byte Send_DeliveryFailed = 13;
        public const byte Send_DeliveryFailed_Resp = 14;

        public const byte Send_Viewed = 15;
        public const byte Send_Viewed_Resp = 16;
        
        public virtual byte GetCommandID()
        {
            return 0;
        }

        public virtual bool HasData()
        {
            return false;
        }

        public byte[] Encode()
        {
            // A packet without data is a single byte with no length field. For example, a
            // keepalive encodes to the one byte 3.
            if (!HasData())
            {
                return new byte[] { GetCommandID() };
            }

            byte[] data = EncodeData();

            // The frame is command byte, 4-byte payload length, then payload, hence the +5.
            // Example: a Send_Success_Resp with MessageID "42" has a 6-byte payload (prefix 4 + 2
            // bytes) and an 11-byte frame.
            byte[] len_bytes = CyneTraBytes.IntToBytes(data.Length);

            byte[] ret = new byte[data.Length + 5];

            ret[0] = GetCommandID();
            Buffer.BlockCopy(len_bytes, 0, ret, 1, 4);
            Buffer.BlockCopy(data, 0, ret, 5, data.Length);

            return ret;
        }

        protected virtual byte[] EncodeData()
        {            
            return new byte[0];
        }

        public static OzPDU_OZX Decode(byte[] src, ref int offset)
        {
            // Returns null rather than throwing when there is no byte at offset to read a command
            // from.
            if (offset < 0 || offset >= src.Length)
                return null;

            // The command byte is consumed before the lookup, so for an unknown command the caller
            // gets null with offset already moved by one.
            byte command = src[offset++];

            OzPDU_OZX ret = GetCommandInstance(command);

            if (ret == null)
                return null;

            if (!ret.HasData())
                return ret;

            // A null here or at the length check below means the frame is incomplete. Offset has
            // already moved past the bytes read so far.
            if (src.Length - offset < 4)
                return null;

            // The length is checked against the buffer but is not used to bound DecodeData. Each
            // subclass reads its own fields, then offset is moved to the end of the stated payload.
            int len = CyneTraBytes.BytesToInt(src, ref offset);

            if (len < 0 || src.Length - offset < len)
            {
                //len of received data is small
                return null;
            }

            // Example: a 6-byte payload starting at offset 5 leaves offset at 11, however many
            // bytes DecodeData read.
            int dataStart = offset;
            // Exceptions from the field readers, such as a bad string length, propagate out of
            // Decode instead of turning into null.
            DecodeData(src, ref offset, ret);
            offset = dataStart + len;

            return ret;
        }

        /// <summary>
        /// Dispatches to the packet's protected DecodeData override, which reads at offset and
        /// advances it.
        /// </summary>
        public static void DecodeData(byte[] src, ref int offset, OzPDU_OZX commandInstance)
        {
            commandInstance.DecodeData(src, ref offset);
        }

        /// <summary>
        /// Returns a new, empty packet for a command ID, or null for any value not listed,
        /// including 0.
        /// </summary>
        public static OzPDU_OZX GetCommandInstance(byte command)
        {
            switch (command)
            {
                case Login:
                    return new OzPDU_OZX_Login();                
                case Login_Resp:
                    return new OzPDU_OZX_Login_Resp();

                case Keepalive:
                    return new OzPDU_OZX_Keepalive();
                case Keepalive_Resp:
                    return new OzPDU_OZX_Keepalive_Resp();

                case Send:
                    return new OzPDU_OZX_Send();
                case Send_Resp:
                    return new OzPDU_OZX_Send_Resp();

                case Send_Success:
                    return new OzPDU_OZX_Send_Success();
                case Send_Success_Resp:
                    return new OzPDU_OZX_Send_Success_Resp();

                case Send_Failed:
                    return new OzPDU_OZX_Send_Failed();                
                case Send_Failed_Resp:
                    return new OzPDU_OZX_Send_Failed_Resp();

                case Send_DeliverySuccess:
                    return new OzPDU_OZX_Send_DeliverySuccess();                
                case Send_DeliverySuccess_Resp:
                    return new OzPDU_OZX_Send_DeliverySuccess_Resp();

                case Send_DeliveryFailed:
                    return new OzPDU_OZX_Send_DeliveryFailed();                
                case Send_DeliveryFailed_Resp:
                    return new OzPDU_OZX_Send_DeliveryFailed_Resp();

                case Send_Viewed:
                    return new OzPDU_OZX_Send_Viewed();                
                case Send_Viewed_Resp:
                    return new OzPDU_OZX_Send_Viewed_Resp();
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// Used by packets with no fields: it reads nothing and leaves offset unchanged.
        /// </summary>
        protected virtual void DecodeData(byte[] src, ref int offset)
        {
        }
    }

    public class OzPDU_OZX_Login : OzPDU_OZX
    {
        public string Username;
        public string Password;
        public byte ProtocolVersion;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Login;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// ProtocolVersion defaults to 1 for outgoing logins; decoding overwrites it with the
        /// received byte.
        /// </summary>
        public OzPDU_OZX_Login()
        {
            ProtocolVersion = 1;
        }

        /// <summary>
        /// The payload is the version byte, then username and password as length-prefixed strings.
        /// The password starts at 1 plus the username's encoded length. Example: "u" and "p" give 1
        /// + 5 + 5 = 11 bytes.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] username_bytes = CyneTraBytes.StringToBytes(Username);
            byte[] password_bytes = CyneTraBytes.StringToBytes(Password);

            byte[] ret = new byte[1 + username_bytes.Length + password_bytes.Length];

            ret[0] = ProtocolVersion;

            Buffer.BlockCopy(username_bytes, 0, ret, 1, username_bytes.Length);
            Buffer.BlockCopy(password_bytes, 0, ret, username_bytes.Length+1, password_bytes.Length);

            return ret;
        }
        
        protected override void DecodeData(byte[] src, ref int offset)
        {
            ProtocolVersion = src[offset++];
            Username = CyneTraBytes.BytesToString(src, ref offset);
            Password = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Login_Resp : OzPDU_OZX
    {
        public bool Success;
        public string Message;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Login_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Success defaults to true, so a response must set it to false to report failure.
        /// </summary>
        public OzPDU_OZX_Login_Resp()
        {
            Success = true;
        }

        /// <summary>
        /// The payload is one success byte followed by the message string; a null Message goes out
        /// as an empty string.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] message_bytes = CyneTraBytes.StringToBytes(Message);

            byte[] ret = new byte[1 + message_bytes.Length];

            ret[0] = CyneTraBytes.BoolToByte(Success);

            Buffer.BlockCopy(message_bytes, 0, ret, 1, message_bytes.Length);

            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            Success = CyneTraBytes.BytesToBool(src, ref offset);
            Message = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    /// <summary>
    /// A keepalive carries no payload, so both request and response are one byte on the wire.
    /// </summary>
    public class OzPDU_OZX_Keepalive : OzPDU_OZX
    {
        public override byte GetCommandID()
        {
            return OzPDU_OZX.Keepalive;
        }

        public override bool HasData()
        {
            return false;
        }
    }

    public class OzPDU_OZX_Keepalive_Resp : OzPDU_OZX
    {
        public override byte GetCommandID()
        {
            return OzPDU_OZX.Keepalive_Resp;
        }

        public override bool HasData()
        {
            return false;
        }
    }

    public class OzPDU_OZX_Send : OzPDU_OZX
    {
        public OzMessage Message;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Starts with an empty message. Decoding replaces it with one from the message factory
        /// rather than filling this one.
        /// </summary>
        public OzPDU_OZX_Send()
        {
            Message = new OzMessage();
        }

        /// <summary>
        /// The whole message layout from CyneTraBytes becomes the payload, and its length goes into
        /// the frame header.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.MessageToBytes(Message);
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            Message = CyneTraBytes.BytesToMessage(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Resp : OzPDU_OZX
    {        
        public bool Accepted;
        public string MessageID;
        public string RejectReason;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Accepted defaults to true.
        /// </summary>
        public OzPDU_OZX_Send_Resp()
        {
            Accepted = true;
        }

        /// <summary>
        /// The payload is the accepted byte, then the MessageID and RejectReason strings. Both
        /// prefixes are always written, and a null string goes out as an empty one.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] message_id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] reject_bytes = CyneTraBytes.StringToBytes(RejectReason);

            byte[] ret = new byte[1 + message_id_bytes.Length + reject_bytes.Length];
            ret[0] = CyneTraBytes.BoolToByte(Accepted);

            Buffer.BlockCopy(message_id_bytes, 0, ret, 1, message_id_bytes.Length);
            Buffer.BlockCopy(reject_bytes, 0, ret, 1 + message_id_bytes.Length, reject_bytes.Length);

            return ret;
        }


        protected override void DecodeData(byte[] src, ref int offset)
        {
            Accepted = CyneTraBytes.BytesToBool(src, ref offset);
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            RejectReason = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Success : OzPDU_OZX
    {
        public string MessageID;
        public DateTime SendDate;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Success;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// The payload is MessageID followed by the 8-byte UTC date. Example: MessageID "42" gives
        /// 6 + 8 = 14 bytes.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] date_bytes = CyneTraBytes.DateToBytes(SendDate);

            byte[] ret = new byte[id_bytes.Length + date_bytes.Length];

            Buffer.BlockCopy(id_bytes, 0, ret, 0, id_bytes.Length);
            Buffer.BlockCopy(date_bytes, 0, ret, id_bytes.Length, date_bytes.Length);

            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            SendDate = CyneTraBytes.BytesToDate(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Success_Resp : OzPDU_OZX
    {
        public string MessageID;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Success_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Sends only the ID string.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.StringToBytes(MessageID);
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Failed : OzPDU_OZX
    {
        public DateTime SendFailedDate;
        public string MessageID;
        public string Reason;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Failed;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// The wire order is ID, reason, then date, which differs from the order the fields are
        /// declared in; DecodeData follows the wire order.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] message_bytes = CyneTraBytes.StringToBytes(Reason);
            byte[] date_bytes = CyneTraBytes.DateToBytes(SendFailedDate);

            byte[] ret = new byte[id_bytes.Length + message_bytes.Length + date_bytes.Length];

            Buffer.BlockCopy(id_bytes, 0, ret, 0, id_bytes.Length);
            Buffer.BlockCopy(message_bytes, 0, ret, id_bytes.Length, message_bytes.Length);
            Buffer.BlockCopy(date_bytes, 0, ret, id_bytes.Length+message_bytes.Length, date_bytes.Length);            
            
            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            Reason = CyneTraBytes.BytesToString(src, ref offset);
            SendFailedDate = CyneTraBytes.BytesToDate(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Failed_Resp : OzPDU_OZX
    {
        public string MessageID;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Failed_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Sends only the ID string.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.StringToBytes(MessageID);
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_DeliverySuccess : OzPDU_OZX
    {
        public string MessageID;        
        public DateTime DeliveryDate;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_DeliverySuccess;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Same ID-then-date layout as Send_Success.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] date_bytes = CyneTraBytes.DateToBytes(DeliveryDate);

            byte[] ret = new byte[id_bytes.Length + date_bytes.Length];

            Buffer.BlockCopy(id_bytes, 0, ret, 0, id_bytes.Length);
            Buffer.BlockCopy(date_bytes, 0, ret, id_bytes.Length, date_bytes.Length);

            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            DeliveryDate = CyneTraBytes.BytesToDate(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_DeliverySuccess_Resp : OzPDU_OZX
    {
        public string MessageID;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_DeliverySuccess_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Sends only the ID string.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.StringToBytes(MessageID);
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_DeliveryFailed : OzPDU_OZX
    {
        public string MessageID;
        public DateTime DeliveryFailedDate;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_DeliveryFailed;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Same ID-then-date layout as Send_Success; the receiver tells the two apart only by
        /// command ID.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] date_bytes = CyneTraBytes.DateToBytes(DeliveryFailedDate);

            byte[] ret = new byte[id_bytes.Length + date_bytes.Length];

            Buffer.BlockCopy(id_bytes, 0, ret, 0, id_bytes.Length);
            Buffer.BlockCopy(date_bytes, 0, ret, id_bytes.Length, date_bytes.Length);

            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            DeliveryFailedDate = CyneTraBytes.BytesToDate(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_DeliveryFailed_Resp : OzPDU_OZX
    {
        public string MessageID;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_DeliveryFailed_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Sends only the ID string.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.StringToBytes(MessageID);
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Viewed : OzPDU_OZX
    {
        public string MessageID;
        public DateTime ViewDate;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Viewed;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// Same ID-then-date layout as the other status reports.
        /// </summary>
        protected override byte[] EncodeData()
        {
            byte[] id_bytes = CyneTraBytes.StringToBytes(MessageID);
            byte[] date_bytes = CyneTraBytes.DateToBytes(ViewDate);

            byte[] ret = new byte[id_bytes.Length + date_bytes.Length];

            Buffer.BlockCopy(id_bytes, 0, ret, 0, id_bytes.Length);
            Buffer.BlockCopy(date_bytes, 0, ret, id_bytes.Length, date_bytes.Length);

            return ret;
        }

        protected override void DecodeData(byte[] src, ref int offset)
        {
            MessageID = CyneTraBytes.BytesToString(src, ref offset);
            ViewDate = CyneTraBytes.BytesToDate(src, ref offset);
        }
    }

    public class OzPDU_OZX_Send_Viewed_Resp : OzPDU_OZX
    {
        public string MessageID;

        public override byte GetCommandID()
        {
            return OzPDU_OZX.Send_Viewed_Resp;
        }

        public override bool HasData()
        {
            return true;
        }

        /// <summary>
        /// The payload is only the length-prefixed MessageID.
        /// </summary>
        protected override byte[] EncodeData()
        {
            return CyneTraBytes.StringToBytes(MessageID);
        }
    }
}
