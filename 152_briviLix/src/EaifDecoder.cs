/*
 * Decodes binary multimedia message buffers and delivery reports, and renders a decoded message as
 * XML. DecodeMessage and DecodeReport walk a stream of header fields, each marked by a code byte
 * with the high bit set, and store recognised values on their result objects. When DecodeMessage
 * reaches the content-type field, it hands the rest of the buffer to one of two multipart body
 * readers. Those readers write each part to a file through SaveAttachment and register it on the
 * message. Every reader takes the cursor by ref and leaves it just past what it consumed, so each
 * call must start where the previous one stopped.
 */
using CyneTra;
using ozConnectionAPI;
using quareZo;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace briviLix
{
	/// <summary>
	/// Has no state of its own: every member is static and works only on the buffer, cursor and
	/// objects passed in.
	/// </summary>
	internal class EaifDecoder
	{
		/// <summary>
		/// Builds the message from its header fields and saves each body part as a file under
		/// attachmentPath. A buffer that is cut short makes the array reads throw
		/// IndexOutOfRangeException.
		/// </summary>
		internal static MMSMessage DecodeMessage(byte[] newbuff, string attachmentPath)
		{
			MMSMessage message = new MMSMessage(attachmentPath);
			string fromAddress = "";
			byte messageType = 0;
			int i = 0;
			// The first byte must be 140 (140 - 128 = 12); only then is the following byte read as
			// the message type.
			if ((newbuff[i++] - 128 != 12 ? 0 : 1) != 0)
			{
				int messageTypePos = i;
				i = messageTypePos + 1;
				messageType = newbuff[messageTypePos];
				message.hMessageType = messageType;
			}
			// A type byte other than 128, or a missing leading 140, leaves messageType at 128's
			// rival value and stops decoding here, before any field is read.
			if (messageType != 128)
			{
				throw new Exception("Invalid message format");
			}
			// Each pass reads one code byte. A code with no matching case consumes only that byte,
			// so its value bytes are read as the next codes.
			while (i < newbuff.Length)
			{
				// The subtraction is cast back to byte and wraps: a code byte of 5 gives 5 - 128 =
				// -123, which becomes 133 and matches no case.
				switch ((byte)(newbuff[i++] - 128))
				{
					case 1:
					{
						// Text fields end at a zero byte. ReadField returns the bytes before it
						// and moves the cursor past it, so a field that starts with zero yields an
						// empty string.
						byte[] bccBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.hBcc.Add(Encoding.ASCII.GetString(bccBytes));
						break;
					}
					case 2:
					{
						byte[] ccBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.hCc.Add(Encoding.ASCII.GetString(ccBytes));
						break;
					}
					case 4:
					{
						// The byte after the code selects the form of the value. 179 (51 + 128) is
						// the related multipart type with no length prefix. Below 32 is a
						// length-prefixed value. From 32 to 128 is zero-terminated text. Above 128
						// is a one-byte well-known code.
						int contentTypePos = i;
						i = contentTypePos + 1;
						byte contentTypeCode = newbuff[contentTypePos];
						// The text branch keeps this first lookup as contentType. The text it
						// reads only advances the cursor.
						string contentType = EaifDecoder.ReadWellKnownMedia(contentTypeCode);
						if (contentTypeCode - 128 != 51)
						{
							if (contentTypeCode < 32)
							{
								// Steps back so that ReadContentTypeValue sees the length byte
								// itself.
								i--;
								contentType = EaifDecoder.ReadContentTypeValue(newbuff, ref i);
							}
							else if (contentTypeCode - 128 <= 0)
							{
								i--;
								byte[] contentTypeBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(contentTypeBytes);
							}
							else
							{
								// The byte wraps, for example 131 + 128 = 259, which becomes 3.
								// ReadWellKnownMedia masks to the low seven bits, so both 131 and
								// 3 give "text/plain".
								contentTypeCode += 128;
								contentType = EaifDecoder.ReadWellKnownMedia(contentTypeCode);
							}
						}
						else
						{
							// Optional parameters tagged 137 and 138, each followed by
							// zero-terminated text, are read only to move the cursor past them.
							if (newbuff[i] == 137)
							{
								i++;
								byte[] typeParameter = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(typeParameter);
							}
							if (newbuff[i] == 138)
							{
								i++;
								byte[] startParameter = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(startParameter);
							}
						}
						// Only the exact related type goes to the related reader. Every other
						// type, including the empty string from an unknown code, goes to the mixed
						// reader. The loop then resumes wherever the body reader left the cursor.
						if (contentType.Equals("application/vnd.wap.multipart.related"))
						{
							EaifDecoder.ReadMmBodyMultiPartRelated(newbuff, ref i, ref message, attachmentPath);
							break;
						}
						else
						{
							EaifDecoder.ReadMmBodyMultiPartMixed(newbuff, ref i, ref message, attachmentPath);
							break;
						}
					}
					case 5:
					{
						// Layout is one length byte, then that many big-endian bytes counting
						// seconds from the start of 1970. For example, length 2 with bytes 0x01
						// 0x00 gives 256 seconds.
						byte dateLength = newbuff[i++];
						long dateSeconds = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, dateLength);
						DateTime date = new DateTime(1970, 1, 1);
						date = date.AddMilliseconds(dateSeconds * 1000);
						date = date.ToLocalTime();
						date.ToString();
						break;
					}
					case 6:
					{
						int deliveryReportPos = i;
						i = deliveryReportPos + 1;
						byte deliveryReport = newbuff[deliveryReportPos];
						message.hDeliveryReport = deliveryReport == 128;
						break;
					}
					case 7:
					{
						// Layout is a length byte and one skipped byte, then the real length byte
						// and the integer itself. The first length read is overwritten, and
						// hDeliveryTime stores the raw integer, not the converted date.
						byte deliveryTimeLength = newbuff[i++];
						i++;
						deliveryTimeLength = newbuff[i++];
						long deliveryTime = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, deliveryTimeLength);
						DateTime dateTime = new DateTime(1970, 1, 1);
						dateTime = dateTime.AddMilliseconds(deliveryTime * 1000);
						dateTime = dateTime.ToLocalTime();
						dateTime.ToString();
						message.hDeliveryTime = deliveryTime;
						break;
					}
					case 8:
					{
						// Uses the same four-part layout as the delivery time, and hExpiry keeps
						// the raw integer.
						byte expiryLength = newbuff[i++];
						i++;
						expiryLength = newbuff[i++];
						long expiry = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, expiryLength);
						DateTime expiryDate = new DateTime(1970, 1, 1);
						expiryDate = expiryDate.AddMilliseconds(expiry * 1000);
						expiryDate = expiryDate.ToLocalTime();
						expiryDate.ToString();
						message.hExpiry = expiry;
						break;
					}
					case 9:
					{
						// Skips the length byte. Only when the next byte is 128 is a
						// zero-terminated address read. Otherwise hFrom is set to the empty
						// string.
						i++;
						if (newbuff[i++] == 128)
						{
							byte[] fromBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
							fromAddress = Encoding.ASCII.GetString(fromBytes);
						}
						message.hFrom = fromAddress;
						break;
					}
					case 10:
					{
						// Overwrites hMessageType, replacing the 128 that was checked at the
						// start.
						int messageClassPos = i;
						i = messageClassPos + 1;
						messageType = newbuff[messageClassPos];
						message.hMessageType = messageType;
						break;
					}
					case 13:
					{
						// Read only so that the cursor stays aligned on the next code byte.
						int versionPos = i;
						i = versionPos + 1;
						byte version = newbuff[versionPos];
						break;
					}
					case 15:
					{
						int priorityPos = i;
						i = priorityPos + 1;
						message.hPriority = Convert.ToChar(newbuff[priorityPos]);
						break;
					}
					case 16:
					{
						// The flag is true only when the byte is exactly 128.
						int readReplyPos = i;
						i = readReplyPos + 1;
						byte readReply = newbuff[readReplyPos];
						message.hDeliveryReport = readReply == 128;
						break;
					}
					case 20:
					{
						int senderVisibilityPos = i;
						i = senderVisibilityPos + 1;
						byte senderVisibility = newbuff[senderVisibilityPos];
						message.hDeliveryReport = senderVisibility == 128;
						break;
					}
					case 22:
					{
						byte[] subjectBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
						string subject = Encoding.ASCII.GetString(subjectBytes);
						message.subject = subject;
						break;
					}
					case 23:
					{
						// Each recipient field is added separately, so repeated fields accumulate.
						byte[] recipientBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.addRecipientTel(Encoding.ASCII.GetString(recipientBytes));
						break;
					}
					case 24:
					{
						byte[] transactionIdBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
						string transactionId = Encoding.ASCII.GetString(transactionIdBytes);
						message.hTransactionId = transactionId;
						break;
					}
				}
			}
			return message;
		}

		/// <summary>
		/// Uses the same leading framing as DecodeMessage, but accepts only type 134. Any other
		/// type returns a report with its default values and raises no exception.
		/// </summary>
		internal static ozConnectionAPI.OzConnectionDeliveryReport DecodeReport(byte[] newbuff)
		{
			int i = 0;
			byte messageType = 0;
			string receivers = "";
			string timestamp = "";
			OzConnectionDeliveryReport ozConnectionDeliveryReport = new OzConnectionDeliveryReport();
			if ((newbuff[i++] - 128 != 12 ? 0 : 1) != 0)
			{
				int messageTypePos = i;
				i = messageTypePos + 1;
				messageType = newbuff[messageTypePos];
			}
			if (messageType == 134)
			{
				while (i < newbuff.Length)
				{
					switch ((byte)(newbuff[i++] - 128))
					{
						case 5:
						{
							// The formatted time is kept in timestamp, so a date field must come
							// before the status field for the time to appear in the status
							// message. Otherwise the text ends in an empty timestamp.
							int dateLengthPos = i;
							i = dateLengthPos + 1;
							byte dateLength = newbuff[dateLengthPos];
							long dateSeconds = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, dateLength);
							DateTime date = new DateTime(1970, 1, 1);
							date = date.AddMilliseconds(dateSeconds * 1000);
							date = date.ToLocalTime();
							timestamp = date.ToString();
							OzConnectionDeliveryReport ozConnectionDeliveryReport1 = ozConnectionDeliveryReport;
							date = new DateTime(1970, 1, 1);
							date = date.AddMilliseconds(dateSeconds * 1000);
							ozConnectionDeliveryReport1.SentTime = date.ToLocalTime();
							break;
						}
						case 11:
						{
							byte[] messageIdBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
							string messageId = Encoding.ASCII.GetString(messageIdBytes);
							ozConnectionDeliveryReport.ReferenceMessageId = messageId;
							break;
						}
						case 13:
						{
							int versionPos = i;
							i = versionPos + 1;
							byte version = newbuff[versionPos];
							break;
						}
						case 21:
						{
							int statusPos = i;
							i = statusPos + 1;
							// Mapping: 128 is expired and 130 rejected. 131 is deferred, 132
							// unrecognized, 133 indeterminate and 135 unreachable, and all of
							// these give DELIVERY_FAILED. 129, 134, any value above 135 and any
							// value below 128 give DELIVERED.
							char status = Convert.ToChar(newbuff[statusPos]);
							if (status > '\u0080')
							{
								if (status == '\u0082')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivery was impossible, because the network rejected this message. Timestamp: ", timestamp);
									break;
								}
								else if (status == '\u0083')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Deferred message. Timestamp: ", timestamp);
									break;
								}
								else if (status == '\u0085' || status == '\u0087')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat((status == '\u0085' ? "Indeterminate message status" : "Message recipient unreachable"), ". Timestamp: ", timestamp);
									break;
								}
								else if (status != '\u0084')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivered to destination. Timestamp: ", timestamp);
									break;
								}
								else
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Unrecognized message. Timestamp: ", timestamp);
									break;
								}
							}
							else if (status != '\u0080')
							{
								ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERED;
								ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivered to destination. Timestamp: ", timestamp);
								break;
							}
							else
							{
								ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
								ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivery was impossible, because the deliverty time expired. Timestamp: ", timestamp);
								break;
							}
						}
						case 23:
						{
							byte[] receiverBytes = EaifDecoder.ReadField(newbuff, ref i, 0);
							// Receivers build up as a comma-separated list with a trailing ", ",
							// and Receiver is reassigned every time. For example, "+123/TYPE=PLMN"
							// becomes "+123, " after lowercasing and removing the type suffix.
							receivers = string.Concat(receivers, Encoding.ASCII.GetString(receiverBytes), ", ");
							ozConnectionDeliveryReport.Receiver = receivers.ToLowerInvariant().Replace("/type=plmn", "");
							break;
						}
					}
				}
			}
			return ozConnectionDeliveryReport;
		}

		/// <summary>
		/// Copies exactly count bytes after a bounds check, and throws the same exception as a bad
		/// message type. For example, with a buffer of 10 bytes, index 8 and count 3 fail because 8
		/// &gt; 10 - 3.
		/// </summary>
		private static byte[] ReadField(byte[] data, int index, int count)
		{
			if (count < 0 || index < 0 || index > data.Length - count)
			{
				throw new Exception("Invalid message format");
			}
			byte[] field = new byte[count];
			for (int i = 0; i < count; i++)
			{
				field[i] = data[index + i];
			}
			return field;
		}

		/// <summary>
		/// Scans for the delimiter with no bounds check. If the delimiter is absent, data[index]
		/// throws IndexOutOfRangeException. The delimiter is consumed but left out of the result.
		/// </summary>
		private static byte[] ReadField(byte[] data, ref int index, byte delimiter)
		{
			MemoryStream memoryStream = new MemoryStream();
			int start = index;
			while (data[index] != delimiter)
			{
				index = index + 1;
			}
			memoryStream.Write(data, start, index - start);
			index = index + 1;
			return memoryStream.ToArray();
		}

		/// <summary>
		/// A C# byte is already in the range 0 to 255, so the value comes back unchanged, widened
		/// to int.
		/// </summary>
		private static int UnsignedByte(byte value)
		{
			if (value < 0)
			{
				return value + 256;
			}
			return value;
		}

		/// <summary>
		/// Keeps the low seven bits. For example, 0x9E becomes 0x1E, which is 30.
		/// </summary>
		private static byte DecodeByte(byte value)
		{
			return (byte)(value & 127);
		}

		/// <summary>
		/// The first pass counts bytes up to and including the first one without the high bit. The
		/// second pass adds their low seven bits, from last to first, with weights that grow by
		/// 128. For example, 0x81 0x05 has length 2, and 5*1 + 1*128 = 133. The cursor advances by
		/// 2.
		/// </summary>
		private static int ReadUintvar(byte[] data, ref int idx)
		{
			int value = 0;
			int firstByte = EaifDecoder.UnsignedByte(data[idx]);
			if (firstByte < 128)
			{
				value = firstByte;
				idx = idx + 1;
			}
			else
			{
				bool more = true;
				short offset = 0;
				while (more)
				{
					more = (data[idx + offset] & 128) == 128;
					offset = (short)(offset + 1);
				}
				int length = offset;
				int multiplier = 1;
				offset = (short)(length - 1);
				while (offset >= 0)
				{
					int digit = EaifDecoder.DecodeByte(data[idx + offset]) * multiplier;
					multiplier = multiplier * 128;
					value = value + digit;
					offset = (short)(offset - 1);
				}
				idx = idx + length;
			}
			return value;
		}

		/// <summary>
		/// Looks up the low seven bits in a fixed table of codes 0 to 75, so 0x9E and 0x1E both
		/// give "image/jpeg". Codes above 75 give the empty string.
		/// </summary>
		private static string ReadWellKnownMedia(byte ctype)
		{
			string mediaType;
			byte code = EaifDecoder.DecodeByte(ctype);
			switch (code)
			{
				case 0:
				{
					mediaType = "*/*";
					break;
				}
				case 1:
				{
					mediaType = "text/*";
					break;
				}
				case 2:
				{
					mediaType = "text/html";
					break;
				}
				case 3:
				{
					mediaType = "text/plain";
					break;
				}
				case 4:
				{
					mediaType = "text/x-hdml";
					break;
				}
				case 5:
				{
					mediaType = "text/x-ttml";
					break;
				}
				case 6:
				{
					mediaType = "text/x-vCalendar";
					break;
				}
				case 7:
				{
					mediaType = "text/x-vCard";
					break;
				}
				case 8:
				{
					mediaType = "text/vnd.wap.wml";
					break;
				}
				case 9:
				{
					mediaType = "text/vnd.wap.wmlscript";
					break;
				}
				case 10:
				{
					mediaType = "text/vnd.wap.channel";
					break;
				}
				case 11:
				{
					mediaType = "multipart/*";
					break;
				}
				case 12:
				{
					mediaType = "multipart/mixed";
					break;
				}
				case 13:
				{
					mediaType = "multipart/form-data";
					break;
				}
				case 14:
				{
					mediaType = "multipart/byteranges";
					break;
				}
				case 15:
				{
					mediaType = "multipart/alternative";
					break;
				}
				case 16:
				{
					mediaType = "application/*";
					break;
				}
				case 17:
				{
					mediaType = "application/java-vm";
					break;
				}
				case 18:
				{
					mediaType = "application/x-www-form-urlencoded";
					break;
				}
				case 19:
				{
					mediaType = "application/x-hdmlc";
					break;
				}
				case 20:
				{
					mediaType = "application/vnd.wap.wmlc";
					break;
				}
				case 21:
				{
					mediaType = "application/vnd.wap.wmlscriptc";
					break;
				}
				case 22:
				{
					mediaType = "application/vnd.wap.channelc";
					break;
				}
				case 23:
				{
					mediaType = "application/vnd.wap.uaprof";
					break;
				}
				case 24:
				{
					mediaType = "application/vnd.wap.wtls-ca-certificate";
					break;
				}
				case 25:
				{
					mediaType = "application/vnd.wap.wtls-user-certificate";
					break;
				}
				case 26:
				{
					mediaType = "application/x-x509-ca-cert";
					break;
				}
				case 27:
				{
					mediaType = "application/x-x509-user-cert";
					break;
				}
				case 28:
				{
					mediaType = "image/*";
					break;
				}
				case 29:
				{
					mediaType = "image/gif";
					break;
				}
				case 30:
				{
					mediaType = "image/jpeg";
					break;
				}
				case 31:
				{
					mediaType = "image/tiff";
					break;
				}
				case 32:
				{
					mediaType = "image/png";
					break;
				}
				case 33:
				{
					mediaType = "image/vnd.wap.wbmp";
					break;
				}
				case 34:
				{
					mediaType = "application/vnd.wap.multipart.*";
					break;
				}
				case 35:
				{
					mediaType = "application/vnd.wap.multipart.mixed";
					break;
				}
				case 36:
				{
					mediaType = "application/vnd.wap.multipart.form-data";
					break;
				}
				case 37:
				{
					mediaType = "application/vnd.wap.multipart.byteranges";
					break;
				}
				case 38:
				{
					mediaType = "application/vnd.wap.multipart.alternative";
					break;
				}
				case 39:
				{
					mediaType = "application/xml";
					break;
				}
				case 40:
				{
					mediaType = "text/xml";
					break;
				}
				case 41:
				{
					mediaType = "application/vnd.wap.wbxml";
					break;
				}
				case 42:
				{
					mediaType = "application/x-x968-cross-cert";
					break;
				}
				case 43:
				{
					mediaType = "application/x-x968-ca-cert";
					break;
				}
				case 44:
				{
					mediaType = "application/x-x968-user-cert";
					break;
				}
				case 45:
				{
					mediaType = "text/vnd.wap.si";
					break;
				}
				case 46:
				{
					mediaType = "application/vnd.wap.sic";
					break;
				}
				case 47:
				{
					mediaType = "text/vnd.wap.sl";
					break;
				}
				case 48:
				{
					mediaType = "application/vnd.wap.slc";
					break;
				}
				case 49:
				{
					mediaType = "text/vnd.wap.co";
					break;
				}
				case 50:
				{
					mediaType = "application/vnd.wap.coc";
					break;
				}
				case 51:
				{
					mediaType = "application/vnd.wap.multipart.related";
					break;
				}
				case 52:
				{
					mediaType = "application/vnd.wap.sia";
					break;
				}
				case 53:
				{
					mediaType = "text/vnd.wap.connectivity-xml";
					break;
				}
				case 54:
				{
					mediaType = "application/vnd.wap.connectivity-wbxml";
					break;
				}
				case 55:
				{
					mediaType = "application/pkcs7-mime";
					break;
				}
				case 56:
				{
					mediaType = "application/vnd.wap.hashed-certificate";
					break;
				}
				case 57:
				{
					mediaType = "application/vnd.wap.signed-certificate";
					break;
				}
				case 58:
				{
					mediaType = "application/vnd.wap.cert-response";
					break;
				}
				case 59:
				{
					mediaType = "application/xhtml+xml";
					break;
				}
				case 60:
				{
					mediaType = "application/wml+xml";
					break;
				}
				case 61:
				{
					mediaType = "text/css";
					break;
				}
				case 62:
				{
					mediaType = "application/vnd.wap.mms-message";
					break;
				}
				case 63:
				{
					mediaType = "application/vnd.wap.rollover-certificate";
					break;
				}
				case 64:
				{
					mediaType = "application/vnd.wap.locc+wbxml";
					break;
				}
				case 65:
				{
					mediaType = "application/vnd.wap.loc+xml";
					break;
				}
				case 66:
				{
					mediaType = "application/vnd.syncml.dm+wbxml";
					break;
				}
				case 67:
				{
					mediaType = "application/vnd.syncml.dm+xml";
					break;
				}
				case 68:
				{
					mediaType = "application/vnd.syncml.notification";
					break;
				}
				case 69:
				{
					mediaType = "application/vnd.wap.xhtml+xml";
					break;
				}
				default:
				{
					if (code == 70)
					{
						mediaType = "application/vnd.wv.csp.cir";
						break;
					}
					else if (code == 71)
					{
						mediaType = "application/vnd.oma.dd+xml";
						break;
					}
					else if (code == 72)
					{
						mediaType = "application/vnd.oma.drm.message";
						break;
					}
					else if (code == 73)
					{
						mediaType = "application/vnd.oma.drm.content";
						break;
					}
					else if (code != 74)
					{
						if (code != 75)
						{
							mediaType = "";
							break;
						}
						else
						{
							mediaType = "application/vnd.oma.drm.rights+wbxml";
							break;
						}
					}
					else
					{
						mediaType = "application/vnd.oma.drm.rights+xml";
						break;
					}
				}
			}
			return mediaType;
		}

		/// <summary>
		/// Skips one optional leading byte 34, then appends each byte as a character until a zero
		/// byte, and consumes that zero. With no zero before the end of the buffer, the read throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static string ReadTextString(byte[] data, ref int idx)
		{
			string text = "";
			if (data[idx] == 34)
			{
				idx = idx + 1;
			}
			while (data[idx] > 0)
			{
				int pos = idx;
				idx = pos + 1;
				text = string.Concat(text, ((char)data[pos]).ToString());
			}
			idx = idx + 1;
			return text;
		}

		/// <summary>
		/// A byte below 31 is the length itself, and 31 means a uintvar length follows. A byte
		/// above 31 is still consumed but gives length 0. For example, 0x1F 0x81 0x05 gives 133.
		/// </summary>
		private static int ReadValueLength(byte[] data, ref int idx)
		{
			int length = 0;
			int pos = idx;
			idx = pos + 1;
			byte lengthByte = data[pos];
			if (lengthByte < 31)
			{
				length = lengthByte;
			}
			else if (lengthByte == 31)
			{
				length = EaifDecoder.ReadUintvar(data, ref idx);
			}
			return length;
		}

		/// <summary>
		/// Accepts three forms: a one-byte well-known code (128 and up), zero-terminated text (32
		/// to 127), or a length-prefixed value (below 32).
		/// </summary>
		private static string ReadContentTypeValue(byte[] data, ref int idx)
		{
			int firstByte = EaifDecoder.UnsignedByte(data[idx]);
			string contentType = "";
			if (firstByte >= 128)
			{
				int pos = idx;
				idx = pos + 1;
				contentType = EaifDecoder.ReadWellKnownMedia(data[pos]);
			}
			else
			{
				if (firstByte >= 32 && firstByte < 128)
				{
					contentType = EaifDecoder.ReadTextString(data, ref idx);
				}
				else if (firstByte < 32)
				{
					// For the length-prefixed form, both branches end with the cursor at
					// valueStart + valueLength, so trailing parameters are skipped. For example,
					// length 3 with the value starting at 11 leaves the cursor at 14.
					int valueLength = EaifDecoder.ReadValueLength(data, ref idx);
					if (EaifDecoder.UnsignedByte(data[idx]) < 128)
					{
						int valueStart = idx;
						contentType = EaifDecoder.ReadTextString(data, ref idx);
						idx = valueStart + valueLength;
					}
					else
					{
						int pos = idx;
						idx = pos + 1;
						int valueStart = pos;
						int mediaPos = idx;
						idx = mediaPos + 1;
						contentType = EaifDecoder.ReadWellKnownMedia(data[mediaPos]);
						if (contentType.Equals("application/vnd.wap.multipart.related"))
						{
							EaifDecoder.DecodeByte(data[idx]);
						}
						idx = valueStart + valueLength;
					}
				}
			}
			return contentType;
		}

		/// <summary>
		/// The part count is a single byte. Each part has a uintvar header length and a uintvar
		/// data length, then its headers. After the content type and an optional 142-tagged text
		/// header, the cursor jumps to headersStart + headersLength whatever was actually read. For
		/// example, headers of 5 bytes starting at 20 with 1000 data bytes place the data at 25 to
		/// 1024 and the next part at 1025.
		/// </summary>
		private static void ReadMmBodyMultiPartMixed(byte[] data, ref int idx, ref MMSMessage mms, string path)
		{
			int pos = idx;
			idx = pos + 1;
			byte partCount = data[pos];
			int partIndex = 0;
			while (partIndex < partCount)
			{
				int headersLength = EaifDecoder.ReadUintvar(data, ref idx);
				int dataLength = EaifDecoder.ReadUintvar(data, ref idx);
				int headersStart = idx;
				string contentType = EaifDecoder.ReadContentTypeValue(data, ref idx);
				if (EaifDecoder.UnsignedByte(data[idx]) == 142)
				{
					idx = idx + 1;
					EaifDecoder.ReadTextString(data, ref idx);
				}
				idx = headersStart + headersLength;
				// ReadField checks that the data lies inside the buffer before SaveAttachment
				// writes it out.
				EaifDecoder.SaveAttachment(EaifDecoder.ReadField(data, idx, dataLength), contentType, partIndex, ref mms, path);
				idx = idx + dataLength;
				partIndex++;
			}
		}

		/// <summary>
		/// Same part layout as the mixed reader. The optional text header is read only when header
		/// bytes remain after the content type and the tag's low seven bits are 14 or 64.
		/// </summary>
		private static void ReadMmBodyMultiPartRelated(byte[] data, ref int idx, ref MMSMessage mms, string path)
		{
			int partIndex = 0;
			int pos = idx;
			idx = pos + 1;
			byte partCount = data[pos];
			while (partIndex < partCount)
			{
				int headersLength = EaifDecoder.ReadUintvar(data, ref idx);
				int dataLength = EaifDecoder.ReadUintvar(data, ref idx);
				int headersStart = idx;
				string contentType = EaifDecoder.ReadContentTypeValue(data, ref idx);
				int headersRead = idx - headersStart;
				if (headersLength - headersRead > 0 && (EaifDecoder.DecodeByte(data[idx]) == 14 || EaifDecoder.DecodeByte(data[idx]) == 64))
				{
					idx = idx + 1;
					EaifDecoder.ReadTextString(data, ref idx);
				}
				idx = headersStart + headersLength;
				EaifDecoder.SaveAttachment(EaifDecoder.ReadField(data, idx, dataLength), contentType, partIndex, ref mms, path);
				idx = idx + dataLength;
				partIndex++;
			}
		}

		/// <summary>
		/// Matching is case-insensitive because of lowercasing. Types not listed give an empty
		/// extension, so the saved file has none. Note that "image/jpeg" gives ".jpeg" and
		/// "image/jpg" gives ".jpg".
		/// </summary>
		private static string MakeExtension(string contentType)
		{
			string extension;
			string lowerInvariant = contentType.ToLowerInvariant();
			if (lowerInvariant != null)
			{
				switch (lowerInvariant)
				{
					case "application/smil":
					{
						extension = ".smil";
						break;
					}
					case "video/mp4":
					{
						extension = ".mp4";
						break;
					}
					case "video/mov":
					{
						extension = ".mov";
						break;
					}
					case "video/avi":
					{
						extension = ".avi";
						break;
					}
					case "video/mpg":
					{
						extension = ".mpg";
						break;
					}
					case "video/mpeg":
					{
						extension = ".mpeg";
						break;
					}
					case "video/x-flv":
					{
						extension = ".flv";
						break;
					}
					case "video/divx":
					{
						extension = ".divx";
						break;
					}
					case "video/movie":
					{
						extension = ".movie";
						break;
					}
					case "video/qti":
					{
						extension = ".qti";
						break;
					}
					case "video/qtif":
					{
						extension = ".qtif";
						break;
					}
					case "video/rlm":
					{
						extension = ".rlm";
						break;
					}
					case "video/r3t":
					{
						extension = ".r3t";
						break;
					}
					case "video/rec":
					{
						extension = ".rec";
						break;
					}
					case "video/rpm":
					{
						extension = ".rpm";
						break;
					}
					case "video/x-ogm":
					{
						extension = ".ogm";
						break;
					}
					case "audio/3gp":
					{
						extension = ".3gp";
						break;
					}
					case "audio/wav":
					{
						extension = ".wav";
						break;
					}
					case "audio/aac":
					{
						extension = ".aac";
						break;
					}
					case "image/gif":
					{
						extension = ".gif";
						break;
					}
					case "image/jpg":
					{
						extension = ".jpg";
						break;
					}
					case "image/png":
					{
						extension = ".png";
						break;
					}
					case "image/tif":
					{
						extension = ".tif";
						break;
					}
					case "image/bmp":
					{
						extension = ".bmp";
						break;
					}
					case "image/tiff":
					{
						extension = ".tiff";
						break;
					}
					case "image/vnd.wap.wbmp":
					{
						extension = ".wbmp";
						break;
					}
					case "image/jpeg":
					{
						extension = ".jpeg";
						break;
					}
					case "image/wav":
					{
						extension = ".wav";
						break;
					}
					case "audio/mp3":
					{
						extension = ".mp3";
						break;
					}
					case "audio/amr":
					{
						extension = ".amr";
						break;
					}
					case "audio/mid":
					{
						extension = ".mid";
						break;
					}
					case "text/plain":
					case "text/*":
					{
						extension = ".txt";
						break;
					}
					case "text/html":
					{
						extension = ".html";
						break;
					}
					case "text/vnd.wap.wml":
					{
						extension = ".wml";
						break;
					}
					default:
					{
						extension = "";
						break;
					}
				}
			}
			else
			{
				extension = "";
			}
			return extension;
		}

		/// <summary>
		/// Reads length bytes as a big-endian number. For example, 0x01 0x00 0x02 gives 2 + 0*256 +
		/// 1*65536 = 65538. A length of 0 returns 0 and leaves the cursor where it was.
		/// </summary>
		private static long ReadMultipleByteInt(byte[] data, ref int idx, int length)
		{
			long value = 0;
			int first = idx;
			int last = idx + length - 1;
			int multiplier = 1;
			for (int j = last; j >= first; j--)
			{
				int byteValue = EaifDecoder.UnsignedByte(data[j]);
				value = value + byteValue * multiplier;
				multiplier = multiplier * 256;
			}
			idx = last + 1;
			return value;
		}

		/// <summary>
		/// Names each file from the part index plus an extension, for example part 2 of "image/gif"
		/// becomes attachment_2.gif. FileMode.Create overwrites an existing file of that name, so
		/// decoding two messages into one directory replaces the earlier parts.
		/// </summary>
		private static void SaveAttachment(byte[] data, string contentType, int partIndex, ref MMSMessage mms, string path)
		{
			string filePath = string.Concat(path, CyneTraStrings.FileSep, "attachment_", partIndex.ToString(), EaifDecoder.MakeExtension(contentType));
			using (BinaryWriter binaryWriter = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
			{
				// The using block closes the file before the path is registered on the message.
				binaryWriter.Write(data, 0, data.Length);
			}
			mms.addAttachment(filePath);
		}

		/// <summary>
		/// Writes an MMS root element with its optional fields, then one attachment element per
		/// file. No XML declaration is written, because WriteStartDocument is never called.
		/// </summary>
		internal static string Mms2MessageData(MMSMessage mms)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.WriteStartElement("MMS");
			if (!string.IsNullOrEmpty(mms.subject))
			{
				xmlTextWriter.WriteStartElement("subject");
				xmlTextWriter.WriteString(mms.subject);
				xmlTextWriter.WriteEndElement();
			}
			string messageText = mms.getMessageText();
			if (messageText.Length > 0)
			{
				xmlTextWriter.WriteStartElement("messagetext");
				xmlTextWriter.WriteString(messageText);
				xmlTextWriter.WriteEndElement();
			}
			// Each optional element is written only when its availability flag is set, with "ON"
			// or "OFF" for the boolean values.
			if (mms.flagDeliveryReportAvailable)
			{
				xmlTextWriter.WriteStartElement("deliveryreport");
				xmlTextWriter.WriteString((mms.deliveryReport ? "ON" : "OFF"));
				xmlTextWriter.WriteEndElement();
			}
			if (mms.flagReadReplyAvailable)
			{
				xmlTextWriter.WriteStartElement("readreport");
				xmlTextWriter.WriteString((mms.readReply ? "ON" : "OFF"));
				xmlTextWriter.WriteEndElement();
			}
			if (mms.flagPriorityAvailable)
			{
				xmlTextWriter.WriteStartElement("priority");
				xmlTextWriter.WriteString(mms.messagePriority.ToString());
				xmlTextWriter.WriteEndElement();
			}
			if (mms.flagMessageClassAvailable)
			{
				xmlTextWriter.WriteStartElement("messageclass");
				xmlTextWriter.WriteString(mms.messageClass.ToString());
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.WriteStartElement("attachments");
			foreach (MMSMessageAttachment attachment in mms.attachments)
			{
				string fullPath = attachment.getFullPath();
				xmlTextWriter.WriteStartElement("attachment");
				xmlTextWriter.WriteStartElement("filename");
				xmlTextWriter.WriteString(fullPath);
				xmlTextWriter.WriteEndElement();
				string contentType = attachment.contentType;
				// The contenttype element is left out only for null. An empty string is still
				// written.
				if (contentType != null)
				{
					xmlTextWriter.WriteStartElement("contenttype");
					xmlTextWriter.WriteString(contentType);
					xmlTextWriter.WriteEndElement();
				}
				xmlTextWriter.WriteEndElement();
				// The subject element was written before this loop, so the file names appended
				// here, joined by ";", change only the mms object and not the returned XML.
				if (mms.subject == null)
				{
					mms.subject = "";
				}
				if (mms.subject.Length > 0)
				{
					mms.subject = string.Concat(mms.subject, ";");
				}
				mms.subject = string.Concat(mms.subject, attachment.getFileName());
			}
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteEndElement();
			// The XML accumulates in the StringWriter, and its contents are returned once both
			// open elements have been closed.
			return stringWriter.ToString();
		}
	}
}
