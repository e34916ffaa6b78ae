/*
 * Holds the fields of one MM7 message, used both to build outgoing envelopes and to carry parsed
 * incoming requests and the replies to them. The priority and message class are kept as text and
 * exposed through char properties that translate to and from the host's codes. A delivery status
 * text is mapped to the host's DeliveryStatus. Set lets a parser fill a public field by an
 * Mm7Field name, converting the text to the field's type.
 */
using System;

namespace evreVia
{
	public class Mm7Message
	{
		/// <summary>
		/// Stays Unkown until a caller or the parser sets the real type.
		/// </summary>
		public Mm7MessageType MessageType = Mm7MessageType.Unkown;
		
		public string Recipient = String.Empty;
		public string Sender = String.Empty;
		public string Subject = String.Empty;
		public string TransactionId = String.Empty;
		public string Priority = String.Empty;
		public string MessageClass = String.Empty;
		public string MessageId = String.Empty;
		
		public bool DeliveryReport;
		public bool ReadReply;
		public bool SimpleNumberFormat;

		/// <summary>
		/// Date is the time of creation and Expiry one day later, since TimeSpan(1, 0, 0, 0) is one
		/// day.
		/// </summary>
		public DateTime Date = DateTime.Now;
		public DateTime Expiry = DateTime.Now + new TimeSpan(1, 0, 0, 0);

		/// <summary>
		/// Starts as OK, so a reply carries success unless a failure sets another code, such as
		/// 3000.
		/// </summary>
		public int StatusCode = (int)OzMm7StatusCode.OK;
		public string StatusText = String.Empty;

		public string Version = String.Empty;
		public string VASPID = String.Empty;
		public string VASID = String.Empty;
        public string ServiceCode = String.Empty;
        public string LinkedId = String.Empty;

		public string ContentId = String.Empty;
		/// <summary>
		/// Matched ignoring case, and unknown text, including empty, gives normal priority; the
		/// setter writes "Normal", "Low" or "High", and any other code becomes "Normal".
		/// </summary>
		public char PriorityChar
		{
			get
			{
				switch (Priority.ToLowerInvariant()) // Message priority
				{
					default:
					case "normal":
						return OzPriority.OZPRIORITY_NORMAL;

					case "low":
						return OzPriority.OZPRIORITY_LOW;

					case "high":
						return OzPriority.OZPRIORITY_HIGH;
				}
			}
			set
			{
				switch (value) // Message priority
				{
					case OzPriority.OZPRIORITY_NORMAL:
						Priority = "Normal";
						break;
					case OzPriority.OZPRIORITY_LOW:
						Priority = "Low";
						break;
					case OzPriority.OZPRIORITY_HIGH:
						Priority = "High";
						break;
					default:
						Priority = "Normal";
						break;
				}
			}
		}
		/// <summary>
		/// Unknown text gives the auto class; the setter stores an empty string for auto or unknown
		/// codes.
		/// </summary>
		public char MessageClassChar
		{
			get
			{
				switch (MessageClass.ToLowerInvariant()) // Message class (Content Adaptation)
				{
					case "personal":
						return OzMessageClass.OZMESSAGECLASS_PERSONAL;
					case "advertisment":
						return OzMessageClass.OZMESSAGECLASS_ADVERTISMENT;
					case "informational":
						return OzMessageClass.OZMESSAGECLASS_INFORMATIONAL;
					default:
						return OzMessageClass.OZMESSAGECLASS_AUTO;
				}
			}
			set
			{
				switch (value) // Message class
				{
					case OzMessageClass.OZMESSAGECLASS_PERSONAL:
						MessageClass = "Personal";
						break;
					case OzMessageClass.OZMESSAGECLASS_ADVERTISMENT:
						MessageClass = "Advertisment";
						break;
					case OzMessageClass.OZMESSAGECLASS_INFORMATIONAL:
						MessageClass = "Informational";
						break;
					default:
						MessageClass = "";
						break;
				}
			}
		}

        public string StatusMessage = String.Empty;

        /// <summary>
        /// Both "retrieved" and "forwarded" map to Accepted; any unlisted status gives Unknown.
        /// </summary>
        public ozConnectionAPI.DeliveryStatus StatusMessageCode
		{
			get
			{
				switch (StatusMessage.ToLowerInvariant())
				{
                    case ("expired"):
                        return ozConnectionAPI.DeliveryStatus.MessageExpired;
                    case ("retrieved"):
                        return ozConnectionAPI.DeliveryStatus.Accepted;
                    case ("rejected"):
                        return ozConnectionAPI.DeliveryStatus.MessageRejected;
                    case ("indeterminate"):
                        return ozConnectionAPI.DeliveryStatus.Unknown;
                    case ("forwarded"):
                        return ozConnectionAPI.DeliveryStatus.Accepted;
                    default:
                        return ozConnectionAPI.DeliveryStatus.Unknown;
				}
			}
		}


		/// <summary>
		/// Finds the public field named like the enum member and converts the text to that field's
		/// type; a failed conversion leaves the field unchanged and raises nothing.
		/// </summary>
		public void Set(Mm7Field mM7Field, string value)
		{
			string t = Enum.GetName(typeof(Mm7Field), mM7Field);
			System.Reflection.FieldInfo[] ffields = GetType().GetFields();

			foreach (var f in ffields)
			{
				if (f.Name == t)
				{
					try
					{
						switch (f.FieldType.Name)
						{
							case ("Boolean"):
								f.SetValue(this, Convert.ToBoolean(value));
								break;
							case ("Int32"):
								f.SetValue(this, Convert.ToInt32(value));
								break;
							case ("Char"):
								// A space is appended so an empty value still has a first
								// character: "" becomes " " and sets a space.
								value += " ";
								f.SetValue(this, value[0]);
								break;
							case ("DateTime"):
								f.SetValue(this, Convert.ToDateTime(value));
								break;
							default:
								f.SetValue(this, value);
								break;
						}
					}
					catch (Exception)
					{
						/* blanket 'catch everything' */
					}
				}
			}
		}
	}
}
