/*
 * Models the XML send request and the result for the Bezeq template. The request groups its fields
 * into four child objects, which XmlSerializer writes under an Inforu root, and SetProperty fills
 * any leaf field by its name. The reply is read from a Result element, and ParseResponseCode turns
 * its numeric Status into text.
 */
namespace garviNia.TemplateDir
{
    using System.Xml.Serialization;

    [XmlRoot("Inforu")]
	public class BezeqSendRequest 
	{
		public User User { get; set; }
		public Content Content { get; set; }
		public Recipients Recipients { get; set; }
		public Settings Settings { get; set; }

		/// <summary>
		/// Creates all four children up front, so SetProperty always has an object to set on and
		/// the serializer writes every section.
		/// </summary>
		public BezeqSendRequest()
		{
			User = new User();
			Content = new Content();
			Recipients = new Recipients();
			Settings = new Settings();
		}

		/// <summary>
		/// Searches the types of User, Content, Recipients and Settings for a property named
		/// propertyName, matching case exactly, and sets it on that child. The leaf names differ
		/// across the four types, so at most one can match. Example: "SenderName" exists only on
		/// Settings, so Settings.SenderName receives the value. An unknown name changes nothing,
		/// and any exception is swallowed.
		/// </summary>
		public void SetProperty(string propertyName, string propertyValue)
		{
			try
			{
				foreach (var objectProperty in typeof(BezeqSendRequest).GetProperties())
				{
					var myProperty = objectProperty.PropertyType.GetProperty(propertyName);
					if (myProperty != null)
					{
						myProperty.SetValue(objectProperty.GetValue(this), propertyValue);
						break;
					}
				}
			}
			catch
			{
			}
		}
	}

	public class User
	{
		public string Username { get; set; }
		public string Password { get; set; }
	}

	public class Content
	{
		/// <summary>
		/// Written as a Type attribute on the Content element rather than as a child element.
		/// </summary>
		[XmlAttribute]
		public string Type { get; set; }
		public string Message { get; set; }
	}

	public class Recipients
	{
		public string PhoneNumber { get; set; }
		public string GroupNumber { get; set; }
	}

	public class Settings
	{
		public string SenderName { get; set; }
		public string SenderNumber { get; set; }
		public string CustomerMessageID { get; set; }
		public string CustomerParameter { get; set; }
		public string MessageInterval { get; set; }
		public string TimeToSend { get; set; }
		public string DelayInSeconds { get; set; }
		public string DeliveryNotificationUrl { get; set; }
		public string MaxSegments { get; set; }
	}

    [XmlRoot("Result")]
    public class BezeqSendResponse
    {
        public int Status { get; set; }
        public string Description { get; set; }
        public string NumberOfRecipients { get; set; }

        /// <summary>
        /// Maps the service status to text; 1 is the only success value, and any status not listed,
        /// including 0, gives "Unknown response".
        /// </summary>
        public string ParseResponseCode()
        {
            switch (Status)
            {
                case 1:
                    return "OK";
                case -1:
                    return "Failed";
                case -2:
                    return "Bad username or password";
                case -3:
                    return "Username does not exist";
                case -4:
                    return "Password does not exist";
                case -6:
                    return "Recipients data does not exist";
                case -9:
                    return "Message text does not exists";
                case -11:
                    return "Illegal XML";
                case -13:
                    return "User quota exceeded";
                case -14:
                    return "Project quota exceeded";
                case -15:
                    return "Customer quota exceeded";
                case -16:
                    return "Wrong date time";
                case -18:
                    return "Wrong recipients";
                case -20:
                    return "Invalid sender number";
                case -21:
                    return "Invalid sender name";
                case -28:
                    return "Network type not supported";
                case -29:
                    return "Not all network types supported";
                default:
                    return "Unknown response";
            }
        }
    }
}
