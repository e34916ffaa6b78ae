/*
 * Serializes MMS messages into binary PDU bytes. EncodeMessage writes a send request header field
 * by field, then appends a multipart body whose parts come from EncodePart; EncodeReport writes a
 * short response PDU. Each header is a field byte followed by a value in one of a few forms:
 * null-terminated ASCII text, a single token byte, or a length-prefixed number. The private
 * helpers supply those forms: WriteValueLength and EncodeUintvarNumber for lengths,
 * EncodeMultiByteNumber and EncodeTime for numeric values, and EncodeContentType for well-known
 * media codes. Each method builds into its own fresh MemoryStream, although EncodeMessage may add
 * a SMIL attachment to the message it is given.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using quareZo;

namespace briviLix
{
    /// <summary>
    /// Encode EaifPdu
    /// </summary>
    public class EaifEncoder
    {
        /// <summary>
        /// Encode the input message.
        /// </summary>
        /// <param name="mms">Message to encode.</param>
        /// <returns>Encoded message</returns>
        public static byte[] EncodeMessage(MMSMessage mms)
        {
            // Only a message type of 0x00 is encoded; any other value skips the whole block and
            // returns an empty array.
            MemoryStream output = new MemoryStream();

            // HTTP sending message type
            if (mms.hMessageType == 0x00) // M-Send.req
            {
                // Message type
                output.WriteByte(Convert.ToByte(0x8c));
                // The message type value is the type plus the high bit, which is always 0x80 here
                // because of the check above.
                output.WriteByte(Convert.ToByte(mms.hMessageType + 0x80));
                // Transaction Id
                output.WriteByte(Convert.ToByte(0x98));
                // The transaction id is written as ASCII text ending in a null byte; the To and
                // Subject fields below use the same text-then-0x00 form.
                byte[] temp = Encoding.ASCII.GetBytes(mms.hTransactionId);                
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);
                // MMS Version
                output.WriteByte(Convert.ToByte(0x8d));
                // The version is a single byte; EncodeReport writes 0x91 instead.
                output.WriteByte(0x90);
                // Date - not mandatory
                output.WriteByte(Convert.ToByte(0x85));
                // EncodeTime returns [0x80 + n, then n bytes]. Removing 0x80 turns the first byte
                // into the short length n, so n + 1 bytes are written. Example: a time needing 4
                // bytes starts 0x84, becomes 0x04, and 5 bytes are written.
                temp = EncodeTime(System.DateTime.UtcNow);
                temp[0] -= 0x80;
                output.Write(temp, 0, temp[0] + 1);
                // From
                output.WriteByte(Convert.ToByte(0x89));

                // The value length counts the 0x80 token and the trailing null as well as the
                // address text, so "12345" gives 7. This count matches the bytes written only
                // while the address is plain ASCII.
                temp = WriteValueLength(mms.hFrom.Length + 2);
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x80);
                temp = Encoding.ASCII.GetBytes(mms.hFrom);
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);

                // To
                output.WriteByte(Convert.ToByte(0x97));
                // The recipient address gets the "/TYPE=PLMN" suffix before its null terminator.
                temp = Encoding.ASCII.GetBytes(mms.getRecipient() + "/TYPE=PLMN");
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);

                // Subject
                output.WriteByte(Convert.ToByte(0x96));

                temp = Encoding.ASCII.GetBytes(mms.subject);
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);

                // Delivery Report
                output.WriteByte(Convert.ToByte(0x86));
                // This field and the two yes/no fields below use 0x80 for true and 0x81 for false.
                output.WriteByte(mms.deliveryReport ? Convert.ToByte(0x80) : Convert.ToByte(0x81));

                // Sender Visibility
                output.WriteByte(Convert.ToByte(0x94));
                output.WriteByte(mms.hSenderVisibility ? Convert.ToByte(0x80) : Convert.ToByte(0x81));

                // Read Reply
                output.WriteByte(Convert.ToByte(0x90));
                output.WriteByte(mms.readReply ? Convert.ToByte(0x80) : Convert.ToByte(0x81));

                //Message Class - Not mandatory
                output.WriteByte(Convert.ToByte(0x8a));
                // The message class is converted to a single byte with no length prefix.
                output.WriteByte(Convert.ToByte(mms.messageClass));

                //Expiry - Not mandatory
                output.WriteByte(Convert.ToByte(0x88));
                // Example: hExpiry 86400 encodes to [0x83, 0x01, 0x51, 0x80], so n = 3. The field
                // is 0x88, length 5, 0x01 (Convert.ToByte(true)), short length 3, then the three
                // bytes. The outer length n + 2 covers the 0x01 token and the one-byte short
                // length, which stays one byte while n is at most 30.
                byte[] encoded = EncodeMultiByteNumber(mms.hExpiry);
                temp = WriteValueLength(encoded[0] - 0x80 + 2L);
                output.Write(temp, 0, temp.Length);
                output.WriteByte(Convert.ToByte(true));
                temp = WriteValueLength(encoded[0] - 0x80);
                output.Write(temp, 0, temp.Length);
                output.Write(encoded, 1, encoded[0] - 0x80);

                //Delivery Time - Not mandatory
                output.WriteByte(Convert.ToByte(0x87));
                // This uses the same layout as Expiry, taking its value from hDeliveryTime.
                encoded = EncodeMultiByteNumber(mms.hDeliveryTime);
                temp = WriteValueLength(encoded[0] - 0x80 + 2L);
                output.Write(temp, 0, temp.Length);
                output.WriteByte(Convert.ToByte(true));
                temp = WriteValueLength(encoded[0] - 0x80);
                output.Write(temp, 0, temp.Length);
                output.Write(encoded, 1, encoded[0] - 0x80);

                // Priority - Not mandatory
                output.WriteByte(Convert.ToByte(0x8f));
                // The priority is written as one raw byte.
                output.WriteByte(Convert.ToByte(mms.hPriority));
                
                // Content type - mandatory
                output.WriteByte(0x84);

                // MIME encapsulation
                // Content-Type
                int a = "application/vnd.wap.multipart.related".Length;
                int b = "A0".Length;
                // This is the length of the content-type value. It counts 1 for 0xb3, then a + 2
                // for 0x89, the 37-character type name and its null, then b + 2 for 0x8a, "A0" and
                // its null: 1 + 39 + 4 = 44. Because 44 exceeds 30, WriteValueLength emits 0x1f
                // followed by the uintvar byte 0x2c.
                int len = 1 + (a + 2) + (b + 2);
                temp = WriteValueLength(len);
                output.Write(temp, 0, temp.Length);
                // 0xb3 is 0x33, the EncodeContentType code for
                // application/vnd.wap.multipart.related, with the high bit set.
                output.WriteByte(Convert.ToByte(0xb3));

                // 0x89 and 0x8a each introduce a null-terminated text parameter, and both are
                // counted in len above.
                output.WriteByte(0x89);
                temp = Encoding.ASCII.GetBytes("application/vnd.wap.multipart.related");
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);

                // Start part
                output.WriteByte(0x8a);
                // The start parameter is always the fixed text "A0".
                temp = Encoding.ASCII.GetBytes("A0");
                output.Write(temp, 0, temp.Length);
                output.WriteByte(0x00);

                // Write attachments
                if (!mms.attachments.hasSMIL())
                {
                    // When no SMIL part exists, one is built from the message and added to the
                    // message's own attachment list. This changes the caller's message, and the
                    // part count below includes the new part.
                    SMIL smil = new SMIL();
                    string buildSmil = smil.buildFromMMS(mms);
                    mms.attachments.addSMIL(buildSmil);
                }

                // The part count is cast to one byte; for fewer than 128 parts this is the same as
                // its uintvar form.
                output.WriteByte((byte)(mms.attachments.Count));
                foreach (MMSMessageAttachment part in (ArrayList)mms.attachments)
                {
                    // Each part's encoded bytes are appended in list order, directly after the
                    // count.
                    temp = EncodePart(part);
                    output.Write(temp, 0, temp.Length);
                }
            }

            return output.ToArray();
        }


        /// <summary>
        /// Encode a report for the message.
        /// </summary>
        /// <param name="mms"></param>
        /// <returns></returns>
        internal static byte[] EncodeReport(MMSMessage mms)
        {
            // Builds a fixed-shape response: type byte 0x8b, the message id as transaction id,
            // version 0x91, the current date, the recipient and a status byte.
            MemoryStream output = new MemoryStream();

            // M-NotifyResp.ind
            output.WriteByte(0x8c);
            output.WriteByte(0x8b);

            // Transaction Id
            output.WriteByte(0x98);
            // The transaction id here is taken from hMessageId, not hTransactionId.
            output.Write(Encoding.ASCII.GetBytes(mms.hMessageId), 0, Encoding.ASCII.GetBytes(mms.hMessageId).Length);
            output.WriteByte(0x00);

            // MMS Version
            output.WriteByte(0x8d);
            output.WriteByte(0x91);

            // Date
            output.WriteByte(0x85);
            // The date is encoded as in EncodeMessage: the 0x80 marker is stripped so that the
            // first byte becomes the length.
            byte[] temp = EncodeTime(System.DateTime.UtcNow);
            temp[0] -= 0x80;
            output.Write(temp, 0, temp[0] + 1);

            // To
            output.WriteByte(0x97);
            temp = Encoding.ASCII.GetBytes(mms.getRecipient() + "/TYPE=PLMN");
            output.Write(temp, 0, temp.Length);
            output.WriteByte(0x00);

            // Status
            output.WriteByte(0x95);
            // The status value 0x03 is written exactly as it stands.
            output.WriteByte(0x03);

            return output.ToArray();
        }



        /// <summary>
        /// Encode a content type.
        /// </summary>
        /// <param name="s">Content type</param>
        /// <returns>Content type code</returns>
        private static byte EncodeContentType(string s)
        {
            // Content-Type Registrations
            // Number   Media            Type

            // 0x00     */*
            if (s.ToLowerInvariant().Equals("*/*")) return 0x00;

            // 0x01     text/*
            if (s.ToLowerInvariant().Equals("text/*")) return 0x01;

            // 0x02     text/html
            if (s.ToLowerInvariant().Equals("text/html")) return 0x02;

            // 0x03     text/plain
            if (s.ToLowerInvariant().Equals("text/plain")) return 0x03;

            // 0x04     text/x-hdml
            if (s.ToLowerInvariant().Equals("text/x-hdml")) return 0x04;

            // 0x05     text/x-ttml
            if (s.ToLowerInvariant().Equals("text/x-ttml")) return 0x05;

            // 0x06     text/x-vCalendar
            if (s.ToLowerInvariant().Equals("text/x-vcalendar")) return 0x06;

            // 0x07     text/x-vCard
            if (s.ToLowerInvariant().Equals("text/x-vcard")) return 0x07;

            // 0x08     text/vnd.wap.wml
            if (s.ToLowerInvariant().Equals("text/vnd.wap.wml")) return 0x08;

            // 0x09     text/vnd.wap.wmlscript
            if (s.ToLowerInvariant().Equals("text/vnd.wap.wmlscript")) return 0x09;

            // 0x0A     text/vnd.wap.channel
            if (s.ToLowerInvariant().Equals("text/vnd.wap.channel")) return 0x0A;

            // 0x0B     multipart/*
            if (s.ToLowerInvariant().Equals("multipart/*")) return 0x0B;

            // 0x0C     multipart/mixed
            if (s.ToLowerInvariant().Equals("multipart/mixed")) return 0x0C;

            // 0x0D     multipart/form-data
            if (s.ToLowerInvariant().Equals("multipart/form-data")) return 0x0D;

            // 0x0E     multipart/byteranges
            if (s.ToLowerInvariant().Equals("multipart/byteranges")) return 0x0E;

            // 0x0F     multipart/alternative
            if (s.ToLowerInvariant().Equals("multipart/alternative")) return 0x0F;

            // 0x10     application/*
            if (s.ToLowerInvariant().Equals("application/*")) return 0x10;

            // 0x11     application/java-vm
            if (s.ToLowerInvariant().Equals("application/java-vm")) return 0x11;

            // 0x12     application/x-www-form-urlencoded
            if (s.ToLowerInvariant().Equals("application/x-www-form-urlencoded")) return 0x12;

            // 0x13     application/x-hdmlc
            if (s.ToLowerInvariant().Equals("application/x-hdmlc")) return 0x13;

            // 0x14     application/vnd.wap.wmlc
            if (s.ToLowerInvariant().Equals("application/vnd.wap.wmlc")) return 0x14;

            // 0x15     application/vnd.wap.wmlscriptc
            if (s.ToLowerInvariant().Equals("application/vnd.wap.wmlscriptc")) return 0x15;

            // 0x16     application/vnd.wap.channelc
            if (s.ToLowerInvariant().Equals("application/vnd.wap.channelc")) return 0x16;

            // 0x17     application/vnd.wap.uaprof
            if (s.ToLowerInvariant().Equals("application/vnd.wap.uaprof")) return 0x17;

            // 0x18     application/vnd.wap.wtls-ca-certificate
            if (s.ToLowerInvariant().Equals("application/vnd.wap.wtls-ca-certificate")) return 0x18;

            // 0x19     application/vnd.wap.wtls-user-certificate
            if (s.ToLowerInvariant().Equals("application/vnd.wap.wtls-user-certificate")) return 0x19;

            // 0x1A     application/x-x509-ca-cert
            if (s.ToLowerInvariant().Equals("application/x-x509-ca-cert")) return 0x1A;

            // 0x1B     application/x-x509-user-cert
            if (s.ToLowerInvariant().Equals("application/x-x509-user-cert")) return 0x1B;

            // 0x1C     image/*
            if (s.ToLowerInvariant().Equals("image/*")) return 0x1C;

            // 0x1D     image/gif
            if (s.ToLowerInvariant().Equals("image/gif")) return 0x1D;

            // 0x1E     image/jpeg
            if (s.ToLowerInvariant().Equals("image/jpeg")) return 0x1E;

            // 0x1F     image/tiff
            if (s.ToLowerInvariant().Equals("image/tiff")) return 0x1F;

            // 0x20     image/png
            if (s.ToLowerInvariant().Equals("image/png")) return 0x20;

            // 0x21     image/vnd.wap.wbmp
            if (s.ToLowerInvariant().Equals("image/vnd.wap.wbmp")) return 0x21;

            // 0x22     application/vnd.wap.multipart.*
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.*")) return 0x22;

            // 0x23     application/vnd.wap.multipart.mixed
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.mixed")) return 0x23;

            // 0x24     application/vnd.wap.multipart.form-data
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.form-data")) return 0x24;

            // 0x25     application/vnd.wap.multipart.byteranges
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.byteranges")) return 0x25;

            // 0x26     application/vnd.wap.multipart.alternative
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.alternative")) return 0x26;

            // 0x27     application/xml
            if (s.ToLowerInvariant().Equals("application/xml")) return 0x27;

            // 0x28     text/xml
            if (s.ToLowerInvariant().Equals("text/xml")) return 0x28;

            // 0x29     application/vnd.wap.wbxml
            if (s.ToLowerInvariant().Equals("application/vnd.wap.wbxml")) return 0x29;

            // 0x2A     application/x-x968-cross-cert
            if (s.ToLowerInvariant().Equals("application/x-x968-cross-cert")) return 0x2A;

            // 0x2B     application/x-x968-ca-cert
            if (s.ToLowerInvariant().Equals("application/x-x968-ca-cert")) return 0x2B;

            // 0x2C     application/x-x968-user-cert
            if (s.ToLowerInvariant().Equals("application/x-x968-user-cert")) return 0x2C;

            // 0x2D     text/vnd.wap.si
            if (s.ToLowerInvariant().Equals("text/vnd.wap.si")) return 0x2D;

            // 0x2E     application/vnd.wap.sic
            if (s.ToLowerInvariant().Equals("application/vnd.wap.sic")) return 0x2E;

            // 0x2F     text/vnd.wap.sl
            if (s.ToLowerInvariant().Equals("text/vnd.wap.sl")) return 0x2F;

            // 0x30     application/vnd.wap.slc
            if (s.ToLowerInvariant().Equals("application/vnd.wap.slc")) return 0x30;

            // 0x31     text/vnd.wap.co
            if (s.ToLowerInvariant().Equals("text/vnd.wap.co")) return 0x31;

            // 0x32     application/vnd.wap.coc
            if (s.ToLowerInvariant().Equals("application/vnd.wap.coc")) return 0x32;

            // 0x33     application/vnd.wap.multipart.related
            if (s.ToLowerInvariant().Equals("application/vnd.wap.multipart.related")) return 0x33;

            // 0x34     application/vnd.wap.sia
            if (s.ToLowerInvariant().Equals("application/vnd.wap.sia")) return 0x34;

            // 0x35     text/vnd.wap.connectivity-xml
            if (s.ToLowerInvariant().Equals("text/vnd.wap.connectivity-xml")) return 0x35;

            // 0x36     application/vnd.wap.connectivity-wbxml
            if (s.ToLowerInvariant().Equals("application/vnd.wap.connectivity-wbxml")) return 0x36;

            return 0x00;
        }


        /// <summary>
        /// Encode an MMS message attachment.
        /// </summary>
        /// <param name="att">MMS consern.</param>
        /// <returns>Part in byte[].</returns>
        private static byte[] EncodePart(MMSMessageAttachment att)
        {
            byte[] buffer;
            var output = new MemoryStream();
            // The data length comes from the file size on disk, and the same file is then streamed
            // as the part body.
            var info = new FileInfo(att.getFullPath());
            var reader = new BinaryReader(new FileStream(att.getFullPath(), FileMode.Open, FileAccess.Read));
            // ContentId is the byte count of the Content-ID header written near the end. For an id
            // starting with '<' it counts 0xc0, 0x22, the id and a null (2 + length + 1);
            // otherwise it counts 0x8e, the id and a null (1 + length + 1). For example, "<a1>"
            // gives 7 and "a1" gives 4. An empty id leaves it at 0, matching the header being
            // skipped.
            int ContentId = 0;
            if (att.getID().Length > 0)
            {
                if (Encoding.ASCII.GetBytes(att.getID())[0] == '<')
                {
                    ContentId = 2 + att.getID().Length + 1;
                }
                else
                {
                    ContentId = 1 + att.getID().Length + 1;
                }
            }

            long length = info.Length;
            // Known types yield 0x81 and above; 0x80 means the table gave 0x00.
            int contentType = EncodeContentType(att.contentType) + 0x80;

            if (contentType > 0x80)
            {
                // Content type is given.
                if (contentType == 0x83)
                {
                    // Application/SMIL
                    buffer = EncodeUintvarNumber(4 + ContentId);
                    // This branch runs for code 0x03, which the table maps to text/plain. The
                    // header length 4 + ContentId counts the length byte 0x03, the media byte 0x83
                    // and the two parameter bytes 0x81 0x83. EncodeUintvarNumber puts the digit
                    // count in buffer[0], so only the digits from index 1 are written.
                    output.Write(buffer, 1, buffer[0]);
                    buffer = EncodeUintvarNumber(length);
                    // The part layout is: header length, data length, the headers (content type
                    // first, then Content-ID), and then the data.
                    output.Write(buffer, 1, buffer[0]);
                    // 0x03 is the length of the three content-type bytes that follow it.
                    output.WriteByte(0x03);
                    output.WriteByte(Convert.ToByte(contentType));
                    output.WriteByte(0x81);
                    output.WriteByte(0x83);
                }
                else
                {
                    // Other content 
                    buffer = EncodeUintvarNumber(1 + ContentId);
                    // Other well-known types take a single header byte, so the header length is 1
                    // + ContentId.
                    output.Write(buffer, 1, buffer[0]);
                    buffer = EncodeUintvarNumber(length);
                    output.Write(buffer, 1, buffer[0]);
                    output.WriteByte(Convert.ToByte(contentType));
                }
            }
            else
            {
                // Text based content type.
                if (att.contentType.ToLowerInvariant().Equals("application/smil"))
                {
                    // Application/SMIL
                    buffer = EncodeUintvarNumber(1 + att.contentType.Length + 3 + ContentId);
                    // For a textual application/smil type, 0x13 (19) covers the 16-character name,
                    // its null and the two parameter bytes. Adding that length byte gives 1 + 16 +
                    // 3 = 20 header bytes, plus ContentId.
                    output.Write(buffer, 1, buffer[0]);
                    buffer = EncodeUintvarNumber(length);
                    output.Write(buffer, 1, buffer[0]);
                    output.WriteByte(0x13);
                    buffer = Encoding.ASCII.GetBytes(att.contentType);
                    output.Write(buffer, 0, buffer.Length);
                    output.WriteByte(0x00);
                    output.WriteByte(0x81);
                    output.WriteByte(0x83);
                }
                else
                {
                    // Other content
                    buffer = EncodeUintvarNumber(att.contentType.Length + 1 + ContentId);
                    // Any other textual type is written as its name followed by a null, so the
                    // header length is length + 1 + ContentId. For example, "audio/amr" gives 10
                    // plus ContentId.
                    output.Write(buffer, 1, buffer[0]);
                    buffer = EncodeUintvarNumber(length);
                    output.Write(buffer, 1, buffer[0]);
                    buffer = Encoding.ASCII.GetBytes(att.contentType);
                    output.Write(buffer, 0, buffer.Length);
                    output.WriteByte(0x00);
                }
            }

            // Content id
            if (att.getID().Length > 0)
            {
                // These bytes must add up to the ContentId value computed at the top, because the
                // header length written earlier already counted them.
                if (Encoding.ASCII.GetBytes(att.getID())[0] == '<')
                {
                    output.WriteByte(0xc0);
                    output.WriteByte(0x22);
                    buffer = Encoding.ASCII.GetBytes(att.getID());
                    output.Write(buffer, 0, buffer.Length);
                    output.WriteByte(0x00);
                }
                else
                {
                    output.WriteByte(0x8e);
                    buffer = Encoding.ASCII.GetBytes(att.getID());
                    output.Write(buffer, 0, buffer.Length);
                    output.WriteByte(0x00);
                }
            }

            // Content
            byte[] fileBuffer = new byte[1024];
            int read;
            // The body is copied in 1024-byte chunks until Read returns 0.
            while ((read = reader.Read(fileBuffer, 0, 1024)) != 0)
            {
                output.Write(fileBuffer, 0, read);
            }
            reader.Close();

            return output.ToArray();
        }


        /// <summary>
        /// Encoding an int into a byte[] in variable length form.
        /// </summary>
        /// <param name="l">int that we want to encode.</param>
        /// <returns>byte[] contains variable length form of an int.</returns>
        private static byte[] WriteValueLength(long l)
        {
            MemoryStream output = new MemoryStream();

            // Lengths up to 30 fit in one byte; larger ones are written as 0x1f followed by a
            // uintvar. For example, 5 becomes 0x05 and 44 becomes 0x1f 0x2c.
            if (l <= 30)
            {
                output.WriteByte((byte)l);
            }
            else
            {
                output.WriteByte(0x1f);
                byte[] buffer = EncodeUintvarNumber(l);
                output.Write(buffer, 1, buffer[0]);
            }

            return output.ToArray();
        }

        /// <summary>
        /// Encode an uintvar number from a long into a byte[].
        /// </summary>
        /// <param name="l">Value to encode.</param>
        /// <returns>Encoded value.</returns>
        private static byte[] EncodeUintvarNumber(long l)
        {
            // In the result, dest[0] holds the number of digits, followed by the base-128 digits
            // with the most significant first.
            byte[] dest = new byte[32];
            byte i = 0;
            long number = l;


            // Clearing memory
            for (int k = 0; k < 32; k++)
            {
                dest[k] = 0;
            }

            // Digits are found by dividing by 128^4 down to 128^0, which covers values up to 128^5
            // - 1. Leading zero digits are skipped until the first non-zero one appears.
            for (int j = 4; j >= 0; j--)
            {
                long q = 1; //pow(128, j);

                for (int h = 0; h < j; h++)
                {
                    q = q * 128;
                }

                byte actual = (byte)(number / q);


                if (actual != 0 || i != 0)
                {
                    int next = (int)(number % q);

                    dest[i + 1] = actual;

                    // Every digit except the last gets the 0x80 continuation bit. Example: 300 =
                    // 2*128 + 44 gives dest = [2, 0x82, 0x2c].
                    if (j != 0)
                    {
                        // Add 128 bit
                        dest[i + 1] += 0x80;
                    }

                    number = next;

                    i++;
                }
            }

            // Zero never produces a digit, so it yields a count of 0 and callers write no bytes
            // for it.
            dest[0] = i;

            return dest;
        }

        /// <summary>
        /// Encode a multibyte number.
        /// </summary>
        /// <param name="number">Number to encode.</param>
        /// <returns>Encoded value.</returns>
        private static byte[] EncodeMultiByteNumber(long number)
        {
            // This has the same shape as EncodeUintvarNumber but uses base 256 and no continuation
            // bits.
            byte[] dest = new byte[32];
            byte i = 0;

            // Clearing memory
            for (int k = 0; k < 32; k++)
            {
                dest[k] = 0;
            }


            for (int j = 4; j >= 0; j--)
            {
                long actualpower = 1;

                for (int k = 0; k < j; k++)
                {
                    actualpower = actualpower * 256;
                }

                int actual = (int)(number / actualpower);

                // Leading zero bytes are skipped; for example, 86400 yields 0x01, 0x51, 0x80.
                if (actual != 0 || i != 0)
                {
                    int next = (int)(number % actualpower);
                    dest[i + 1] = System.Convert.ToByte(actual);
                    number = next;
                    i++;
                }
            }

            // Multibyte length representation.
            dest[0] = (byte)(i + 0x80);

            // The first byte is the byte count plus 0x80, which callers subtract to get the count
            // back; zero gives just [0x80].
            return dest;
        }



        /// <summary>
        /// Converts a time to whole seconds since the Unix epoch, truncated to int, and encodes
        /// them with EncodeMultiByteNumber, so the result starts with 0x80 plus the byte count.
        /// </summary>
        private static byte[] EncodeTime(DateTime dateTime)
        {
            return EncodeMultiByteNumber((int)((dateTime - (new DateTime(1970, 1, 1))).TotalSeconds));
        }

    } // EaifEncoder end
} // namespace end
