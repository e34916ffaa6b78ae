using CyneTra;
using ozConnectionAPI;
using quareZo;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace briviLix
{
	internal class EaifDecoder
	{
		internal static MMSMessage DecodeMessage(byte[] newbuff, string attachmentPath)
		{
			MMSMessage message = new MMSMessage(attachmentPath);
			string str = "";
			byte num = 0;
			int i = 0;
			if ((newbuff[i++] - 128 != 12 ? 0 : 1) != 0)
			{
				int num1 = i;
				i = num1 + 1;
				num = newbuff[num1];
				message.hMessageType = num;
			}
			if (num != 128)
			{
				throw new Exception("Invalid message format");
			}
			while (i < newbuff.Length)
			{
				switch ((byte)(newbuff[i++] - 128))
				{
					case 1:
					{
						byte[] numArray = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.hBcc.Add(Encoding.ASCII.GetString(numArray));
						break;
					}
					case 2:
					{
						byte[] numArray1 = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.hCc.Add(Encoding.ASCII.GetString(numArray1));
						break;
					}
					case 4:
					{
						int num2 = i;
						i = num2 + 1;
						byte num3 = newbuff[num2];
						string str4 = EaifDecoder.ReadWellKnownMedia(num3);
						if (num3 - 128 != 51)
						{
							if (num3 < 32)
							{
								i--;
								str4 = EaifDecoder.ReadContentTypeValue(newbuff, ref i);
							}
							else if (num3 - 128 <= 0)
							{
								i--;
								byte[] numArray2 = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(numArray2);
							}
							else
							{
								num3 += 128;
								str4 = EaifDecoder.ReadWellKnownMedia(num3);
							}
						}
						else
						{
							if (newbuff[i] == 137)
							{
								i++;
								byte[] numArray3 = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(numArray3);
							}
							if (newbuff[i] == 138)
							{
								i++;
								byte[] numArray4 = EaifDecoder.ReadField(newbuff, ref i, 0);
								Encoding.ASCII.GetString(numArray4);
							}
						}
						if (str4.Equals("application/vnd.wap.multipart.related"))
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
						byte num4 = newbuff[i++];
						long num5 = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, num4);
						DateTime now = new DateTime(1970, 1, 1);
						now = now.AddMilliseconds(num5 * 1000);
						now = now.ToLocalTime();
						now.ToString();
						break;
					}
					case 6:
					{
						int num6 = i;
						i = num6 + 1;
						byte num7 = newbuff[num6];
						message.hDeliveryReport = num7 == 128;
						break;
					}
					case 7:
					{
						byte num8 = newbuff[i++];
						i++;
						num8 = newbuff[i++];
						long num10 = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, num8);
						DateTime dateTime = new DateTime(1970, 1, 1);
						dateTime = dateTime.AddMilliseconds(num10 * 1000);
						dateTime = dateTime.ToLocalTime();
						dateTime.ToString();
						message.hDeliveryTime = num10;
						break;
					}
					case 8:
					{
						byte num11 = newbuff[i++];
						i++;
						num11 = newbuff[i++];
						long num13 = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, num11);
						DateTime now1 = new DateTime(1970, 1, 1);
						now1 = now1.AddMilliseconds(num13 * 1000);
						now1 = now1.ToLocalTime();
						now1.ToString();
						message.hExpiry = num13;
						break;
					}
					case 9:
					{
						i++;
						if (newbuff[i++] == 128)
						{
							byte[] numArray5 = EaifDecoder.ReadField(newbuff, ref i, 0);
							str = Encoding.ASCII.GetString(numArray5);
						}
						message.hFrom = str;
						break;
					}
					case 10:
					{
						int num15 = i;
						i = num15 + 1;
						num = newbuff[num15];
						message.hMessageType = num;
						break;
					}
					case 13:
					{
						int num21 = i;
						i = num21 + 1;
						byte num22 = newbuff[num21];
						break;
					}
					case 15:
					{
						int num16 = i;
						i = num16 + 1;
						message.hPriority = Convert.ToChar(newbuff[num16]);
						break;
					}
					case 16:
					{
						int num17 = i;
						i = num17 + 1;
						byte num18 = newbuff[num17];
						message.hDeliveryReport = num18 == 128;
						break;
					}
					case 20:
					{
						int num19 = i;
						i = num19 + 1;
						byte num20 = newbuff[num19];
						message.hDeliveryReport = num20 == 128;
						break;
					}
					case 22:
					{
						byte[] numArray6 = EaifDecoder.ReadField(newbuff, ref i, 0);
						string str5 = Encoding.ASCII.GetString(numArray6);
						message.subject = str5;
						break;
					}
					case 23:
					{
						byte[] numArray7 = EaifDecoder.ReadField(newbuff, ref i, 0);
						message.addRecipientTel(Encoding.ASCII.GetString(numArray7));
						break;
					}
					case 24:
					{
						byte[] numArray8 = EaifDecoder.ReadField(newbuff, ref i, 0);
						string str6 = Encoding.ASCII.GetString(numArray8);
						message.hTransactionId = str6;
						break;
					}
				}
			}
			return message;
		}

		internal static ozConnectionAPI.OzConnectionDeliveryReport DecodeReport(byte[] newbuff)
		{
			int i = 0;
			byte num = 0;
			string str1 = "";
			string str2 = "";
			OzConnectionDeliveryReport ozConnectionDeliveryReport = new OzConnectionDeliveryReport();
			if ((newbuff[i++] - 128 != 12 ? 0 : 1) != 0)
			{
				int num1 = i;
				i = num1 + 1;
				num = newbuff[num1];
			}
			if (num == 134)
			{
				while (i < newbuff.Length)
				{
					switch ((byte)(newbuff[i++] - 128))
					{
						case 5:
						{
							int num2 = i;
							i = num2 + 1;
							byte num3 = newbuff[num2];
							long num4 = EaifDecoder.ReadMultipleByteInt(newbuff, ref i, num3);
							DateTime now = new DateTime(1970, 1, 1);
							now = now.AddMilliseconds(num4 * 1000);
							now = now.ToLocalTime();
							str2 = now.ToString();
							OzConnectionDeliveryReport ozConnectionDeliveryReport1 = ozConnectionDeliveryReport;
							now = new DateTime(1970, 1, 1);
							now = now.AddMilliseconds(num4 * 1000);
							ozConnectionDeliveryReport1.SentTime = now.ToLocalTime();
							break;
						}
						case 11:
						{
							byte[] numArray = EaifDecoder.ReadField(newbuff, ref i, 0);
							string str3 = Encoding.ASCII.GetString(numArray);
							ozConnectionDeliveryReport.ReferenceMessageId = str3;
							break;
						}
						case 13:
						{
							int num5 = i;
							i = num5 + 1;
							byte num6 = newbuff[num5];
							break;
						}
						case 21:
						{
							int num7 = i;
							i = num7 + 1;
							char chr = Convert.ToChar(newbuff[num7]);
							if (chr > '\u0080')
							{
								if (chr == '\u0082')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivery was impossible, because the network rejected this message. Timestamp: ", str2);
									break;
								}
								else if (chr == '\u0083')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Deferred message. Timestamp: ", str2);
									break;
								}
								else if (chr == '\u0085' || chr == '\u0087')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat((chr == '\u0085' ? "Indeterminate message status" : "Message recipient unreachable"), ". Timestamp: ", str2);
									break;
								}
								else if (chr != '\u0084')
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivered to destination. Timestamp: ", str2);
									break;
								}
								else
								{
									ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
									ozConnectionDeliveryReport.StatusMessage = string.Concat("Unrecognized message. Timestamp: ", str2);
									break;
								}
							}
							else if (chr != '\u0080')
							{
								ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERED;
								ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivered to destination. Timestamp: ", str2);
								break;
							}
							else
							{
								ozConnectionDeliveryReport.StatusCode = DeliveryStatus.DELIVERY_FAILED;
								ozConnectionDeliveryReport.StatusMessage = string.Concat("Message delivery was impossible, because the deliverty time expired. Timestamp: ", str2);
								break;
							}
						}
						case 23:
						{
							byte[] numArray1 = EaifDecoder.ReadField(newbuff, ref i, 0);
							str1 = string.Concat(str1, Encoding.ASCII.GetString(numArray1), ", ");
							ozConnectionDeliveryReport.Receiver = str1.ToLowerInvariant().Replace("/type=plmn", "");
							break;
						}
					}
				}
			}
			return ozConnectionDeliveryReport;
		}

		private static byte[] ReadField(byte[] data, int index, int count)
		{
			if (count < 0 || index < 0 || index > data.Length - count)
			{
				throw new Exception("Invalid message format");
			}
			byte[] numArray = new byte[count];
			for (int i = 0; i < count; i++)
			{
				numArray[i] = data[index + i];
			}
			return numArray;
		}

		private static byte[] ReadField(byte[] data, ref int index, byte delimiter)
		{
			MemoryStream memoryStream = new MemoryStream();
			int num = index;
			while (data[index] != delimiter)
			{
				index = index + 1;
			}
			memoryStream.Write(data, num, index - num);
			index = index + 1;
			return memoryStream.ToArray();
		}

		private static int UnsignedByte(byte byte0)
		{
			if (byte0 < 0)
			{
				return byte0 + 256;
			}
			return byte0;
		}

		private static byte DecodeByte(byte byte0)
		{
			return (byte)(byte0 & 127);
		}

		private static int ReadUintvar(byte[] data, ref int idx)
		{
			int num1 = 0;
			int num2 = EaifDecoder.UnsignedByte(data[idx]);
			if (num2 < 128)
			{
				num1 = num2;
				idx = idx + 1;
			}
			else
			{
				bool flag = true;
				short num4 = 0;
				while (flag)
				{
					flag = (data[idx + num4] & 128) == 128;
					num4 = (short)(num4 + 1);
				}
				int num6 = num4;
				int num7 = 1;
				num4 = (short)(num6 - 1);
				while (num4 >= 0)
				{
					int num8 = EaifDecoder.DecodeByte(data[idx + num4]) * num7;
					num7 = num7 * 128;
					num1 = num1 + num8;
					num4 = (short)(num4 - 1);
				}
				idx = idx + num6;
			}
			return num1;
		}

		private static string ReadWellKnownMedia(byte ctype)
		{
			string str;
			byte num = EaifDecoder.DecodeByte(ctype);
			switch (num)
			{
				case 0:
				{
					str = "*/*";
					break;
				}
				case 1:
				{
					str = "text/*";
					break;
				}
				case 2:
				{
					str = "text/html";
					break;
				}
				case 3:
				{
					str = "text/plain";
					break;
				}
				case 4:
				{
					str = "text/x-hdml";
					break;
				}
				case 5:
				{
					str = "text/x-ttml";
					break;
				}
				case 6:
				{
					str = "text/x-vCalendar";
					break;
				}
				case 7:
				{
					str = "text/x-vCard";
					break;
				}
				case 8:
				{
					str = "text/vnd.wap.wml";
					break;
				}
				case 9:
				{
					str = "text/vnd.wap.wmlscript";
					break;
				}
				case 10:
				{
					str = "text/vnd.wap.channel";
					break;
				}
				case 11:
				{
					str = "multipart/*";
					break;
				}
				case 12:
				{
					str = "multipart/mixed";
					break;
				}
				case 13:
				{
					str = "multipart/form-data";
					break;
				}
				case 14:
				{
					str = "multipart/byteranges";
					break;
				}
				case 15:
				{
					str = "multipart/alternative";
					break;
				}
				case 16:
				{
					str = "application/*";
					break;
				}
				case 17:
				{
					str = "application/java-vm";
					break;
				}
				case 18:
				{
					str = "application/x-www-form-urlencoded";
					break;
				}
				case 19:
				{
					str = "application/x-hdmlc";
					break;
				}
				case 20:
				{
					str = "application/vnd.wap.wmlc";
					break;
				}
				case 21:
				{
					str = "application/vnd.wap.wmlscriptc";
					break;
				}
				case 22:
				{
					str = "application/vnd.wap.channelc";
					break;
				}
				case 23:
				{
					str = "application/vnd.wap.uaprof";
					break;
				}
				case 24:
				{
					str = "application/vnd.wap.wtls-ca-certificate";
					break;
				}
				case 25:
				{
					str = "application/vnd.wap.wtls-user-certificate";
					break;
				}
				case 26:
				{
					str = "application/x-x509-ca-cert";
					break;
				}
				case 27:
				{
					str = "application/x-x509-user-cert";
					break;
				}
				case 28:
				{
					str = "image/*";
					break;
				}
				case 29:
				{
					str = "image/gif";
					break;
				}
				case 30:
				{
					str = "image/jpeg";
					break;
				}
				case 31:
				{
					str = "image/tiff";
					break;
				}
				case 32:
				{
					str = "image/png";
					break;
				}
				case 33:
				{
					str = "image/vnd.wap.wbmp";
					break;
				}
				case 34:
				{
					str = "application/vnd.wap.multipart.*";
					break;
				}
				case 35:
				{
					str = "application/vnd.wap.multipart.mixed";
					break;
				}
				case 36:
				{
					str = "application/vnd.wap.multipart.form-data";
					break;
				}
				case 37:
				{
					str = "application/vnd.wap.multipart.byteranges";
					break;
				}
				case 38:
				{
					str = "application/vnd.wap.multipart.alternative";
					break;
				}
				case 39:
				{
					str = "application/xml";
					break;
				}
				case 40:
				{
					str = "text/xml";
					break;
				}
				case 41:
				{
					str = "application/vnd.wap.wbxml";
					break;
				}
				case 42:
				{
					str = "application/x-x968-cross-cert";
					break;
				}
				case 43:
				{
					str = "application/x-x968-ca-cert";
					break;
				}
				case 44:
				{
					str = "application/x-x968-user-cert";
					break;
				}
				case 45:
				{
					str = "text/vnd.wap.si";
					break;
				}
				case 46:
				{
					str = "application/vnd.wap.sic";
					break;
				}
				case 47:
				{
					str = "text/vnd.wap.sl";
					break;
				}
				case 48:
				{
					str = "application/vnd.wap.slc";
					break;
				}
				case 49:
				{
					str = "text/vnd.wap.co";
					break;
				}
				case 50:
				{
					str = "application/vnd.wap.coc";
					break;
				}
				case 51:
				{
					str = "application/vnd.wap.multipart.related";
					break;
				}
				case 52:
				{
					str = "application/vnd.wap.sia";
					break;
				}
				case 53:
				{
					str = "text/vnd.wap.connectivity-xml";
					break;
				}
				case 54:
				{
					str = "application/vnd.wap.connectivity-wbxml";
					break;
				}
				case 55:
				{
					str = "application/pkcs7-mime";
					break;
				}
				case 56:
				{
					str = "application/vnd.wap.hashed-certificate";
					break;
				}
				case 57:
				{
					str = "application/vnd.wap.signed-certificate";
					break;
				}
				case 58:
				{
					str = "application/vnd.wap.cert-response";
					break;
				}
				case 59:
				{
					str = "application/xhtml+xml";
					break;
				}
				case 60:
				{
					str = "application/wml+xml";
					break;
				}
				case 61:
				{
					str = "text/css";
					break;
				}
				case 62:
				{
					str = "application/vnd.wap.mms-message";
					break;
				}
				case 63:
				{
					str = "application/vnd.wap.rollover-certificate";
					break;
				}
				case 64:
				{
					str = "application/vnd.wap.locc+wbxml";
					break;
				}
				case 65:
				{
					str = "application/vnd.wap.loc+xml";
					break;
				}
				case 66:
				{
					str = "application/vnd.syncml.dm+wbxml";
					break;
				}
				case 67:
				{
					str = "application/vnd.syncml.dm+xml";
					break;
				}
				case 68:
				{
					str = "application/vnd.syncml.notification";
					break;
				}
				case 69:
				{
					str = "application/vnd.wap.xhtml+xml";
					break;
				}
				default:
				{
					if (num == 70)
					{
						str = "application/vnd.wv.csp.cir";
						break;
					}
					else if (num == 71)
					{
						str = "application/vnd.oma.dd+xml";
						break;
					}
					else if (num == 72)
					{
						str = "application/vnd.oma.drm.message";
						break;
					}
					else if (num == 73)
					{
						str = "application/vnd.oma.drm.content";
						break;
					}
					else if (num != 74)
					{
						if (num != 75)
						{
							str = "";
							break;
						}
						else
						{
							str = "application/vnd.oma.drm.rights+wbxml";
							break;
						}
					}
					else
					{
						str = "application/vnd.oma.drm.rights+xml";
						break;
					}
				}
			}
			return str;
		}

		private static string ReadTextString(byte[] data, ref int idx)
		{
			string str = "";
			if (data[idx] == 34)
			{
				idx = idx + 1;
			}
			while (data[idx] > 0)
			{
				int num = idx;
				idx = num + 1;
				str = string.Concat(str, ((char)data[num]).ToString());
			}
			idx = idx + 1;
			return str;
		}

		private static int ReadValueLength(byte[] data, ref int idx)
		{
			int num = 0;
			int num1 = idx;
			idx = num1 + 1;
			byte num2 = data[num1];
			if (num2 < 31)
			{
				num = num2;
			}
			else if (num2 == 31)
			{
				num = EaifDecoder.ReadUintvar(data, ref idx);
			}
			return num;
		}

		private static string ReadContentTypeValue(byte[] data, ref int idx)
		{
			int num = EaifDecoder.UnsignedByte(data[idx]);
			string str = "";
			if (num >= 128)
			{
				int num1 = idx;
				idx = num1 + 1;
				str = EaifDecoder.ReadWellKnownMedia(data[num1]);
			}
			else
			{
				if (num >= 32 && num < 128)
				{
					str = EaifDecoder.ReadTextString(data, ref idx);
				}
				else if (num < 32)
				{
					int num2 = EaifDecoder.ReadValueLength(data, ref idx);
					if (EaifDecoder.UnsignedByte(data[idx]) < 128)
					{
						int num3 = idx;
						str = EaifDecoder.ReadTextString(data, ref idx);
						idx = num3 + num2;
					}
					else
					{
						int num4 = idx;
						idx = num4 + 1;
						int num5 = num4;
						int num6 = idx;
						idx = num6 + 1;
						str = EaifDecoder.ReadWellKnownMedia(data[num6]);
						if (str.Equals("application/vnd.wap.multipart.related"))
						{
							EaifDecoder.DecodeByte(data[idx]);
						}
						idx = num5 + num2;
					}
				}
			}
			return str;
		}

		private static void ReadMmBodyMultiPartMixed(byte[] data, ref int idx, ref MMSMessage mms, string path)
		{
			int num1 = idx;
			idx = num1 + 1;
			byte num2 = data[num1];
			int num3 = 0;
			while (num3 < num2)
			{
				int num4 = EaifDecoder.ReadUintvar(data, ref idx);
				int num5 = EaifDecoder.ReadUintvar(data, ref idx);
				int num6 = idx;
				string str = EaifDecoder.ReadContentTypeValue(data, ref idx);
				if (EaifDecoder.UnsignedByte(data[idx]) == 142)
				{
					idx = idx + 1;
					EaifDecoder.ReadTextString(data, ref idx);
				}
				idx = num6 + num4;
				EaifDecoder.SaveAttachment(EaifDecoder.ReadField(data, idx, num5), str, num3, ref mms, path);
				idx = idx + num5;
				num3++;
			}
		}

		private static void ReadMmBodyMultiPartRelated(byte[] data, ref int idx, ref MMSMessage mms, string path)
		{
			int num = 0;
			int num1 = idx;
			idx = num1 + 1;
			byte num2 = data[num1];
			while (num < num2)
			{
				int num3 = EaifDecoder.ReadUintvar(data, ref idx);
				int num4 = EaifDecoder.ReadUintvar(data, ref idx);
				int num5 = idx;
				string str = EaifDecoder.ReadContentTypeValue(data, ref idx);
				int num6 = idx - num5;
				if (num3 - num6 > 0 && (EaifDecoder.DecodeByte(data[idx]) == 14 || EaifDecoder.DecodeByte(data[idx]) == 64))
				{
					idx = idx + 1;
					EaifDecoder.ReadTextString(data, ref idx);
				}
				idx = num5 + num3;
				EaifDecoder.SaveAttachment(EaifDecoder.ReadField(data, idx, num4), str, num, ref mms, path);
				idx = idx + num4;
				num++;
			}
		}

		private static string MakeExtension(string contentType)
		{
			string str;
			string lowerInvariant = contentType.ToLowerInvariant();
			if (lowerInvariant != null)
			{
				switch (lowerInvariant)
				{
					case "application/smil":
					{
						str = ".smil";
						break;
					}
					case "video/mp4":
					{
						str = ".mp4";
						break;
					}
					case "video/mov":
					{
						str = ".mov";
						break;
					}
					case "video/avi":
					{
						str = ".avi";
						break;
					}
					case "video/mpg":
					{
						str = ".mpg";
						break;
					}
					case "video/mpeg":
					{
						str = ".mpeg";
						break;
					}
					case "video/x-flv":
					{
						str = ".flv";
						break;
					}
					case "video/divx":
					{
						str = ".divx";
						break;
					}
					case "video/movie":
					{
						str = ".movie";
						break;
					}
					case "video/qti":
					{
						str = ".qti";
						break;
					}
					case "video/qtif":
					{
						str = ".qtif";
						break;
					}
					case "video/rlm":
					{
						str = ".rlm";
						break;
					}
					case "video/r3t":
					{
						str = ".r3t";
						break;
					}
					case "video/rec":
					{
						str = ".rec";
						break;
					}
					case "video/rpm":
					{
						str = ".rpm";
						break;
					}
					case "video/x-ogm":
					{
						str = ".ogm";
						break;
					}
					case "audio/3gp":
					{
						str = ".3gp";
						break;
					}
					case "audio/wav":
					{
						str = ".wav";
						break;
					}
					case "audio/aac":
					{
						str = ".aac";
						break;
					}
					case "image/gif":
					{
						str = ".gif";
						break;
					}
					case "image/jpg":
					{
						str = ".jpg";
						break;
					}
					case "image/png":
					{
						str = ".png";
						break;
					}
					case "image/tif":
					{
						str = ".tif";
						break;
					}
					case "image/bmp":
					{
						str = ".bmp";
						break;
					}
					case "image/tiff":
					{
						str = ".tiff";
						break;
					}
					case "image/vnd.wap.wbmp":
					{
						str = ".wbmp";
						break;
					}
					case "image/jpeg":
					{
						str = ".jpeg";
						break;
					}
					case "image/wav":
					{
						str = ".wav";
						break;
					}
					case "audio/mp3":
					{
						str = ".mp3";
						break;
					}
					case "audio/amr":
					{
						str = ".amr";
						break;
					}
					case "audio/mid":
					{
						str = ".mid";
						break;
					}
					case "text/plain":
					case "text/*":
					{
						str = ".txt";
						break;
					}
					case "text/html":
					{
						str = ".html";
						break;
					}
					case "text/vnd.wap.wml":
					{
						str = ".wml";
						break;
					}
					default:
					{
						str = "";
						break;
					}
				}
			}
			else
			{
				str = "";
			}
			return str;
		}

		private static long ReadMultipleByteInt(byte[] data, ref int idx, int i)
		{
			long num = 0;
			int num1 = idx;
			int num2 = idx + i - 1;
			int num4 = 1;
			for (int j = num2; j >= num1; j--)
			{
				int num3 = EaifDecoder.UnsignedByte(data[j]);
				num = num + num3 * num4;
				num4 = num4 * 256;
			}
			idx = num2 + 1;
			return num;
		}

		private static void SaveAttachment(byte[] data, string contentType, int i, ref MMSMessage mms, string path)
		{
			string str = string.Concat(path, CyneTraStrings.FileSep, "attachment_", i.ToString(), EaifDecoder.MakeExtension(contentType));
			using (BinaryWriter binaryWriter = new BinaryWriter(new FileStream(str, FileMode.Create)))
			{
				binaryWriter.Write(data, 0, data.Length);
			}
			mms.addAttachment(str);
		}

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
				if (contentType != null)
				{
					xmlTextWriter.WriteStartElement("contenttype");
					xmlTextWriter.WriteString(contentType);
					xmlTextWriter.WriteEndElement();
				}
				xmlTextWriter.WriteEndElement();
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
			return stringWriter.ToString();
		}
	}
}
