/*
 * Defines the station-to-station PDU family and its flat JSON wire format. Every PDU carries an
 * ID, link and station addresses, a creation time and an expiry time. Each subclass declares its
 * own CommandID constant and reports it through Command. Encode reflects over public properties
 * and fields marked DataMember and writes them as a string-to-string JSON object. Decode reads the
 * Command entry, finds the known subtype whose CommandID matches, creates it and fills the
 * matching members back in. IsAckRequest, IsAck and GetAck let the transport decide which PDUs
 * need a reply and build that reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Libs.Win32;
using Ozeki.Libs.Rsos;
using Ozeki.Libs.Oml;
using System.Reflection;
using Newtonsoft.Json;

namespace Ozeki
{
	[DataContract(Name = "OzPDU_S2S", Namespace = "Ozeki")]
	[KnownType("GetKnownTypes")]
	[OzA_NiceTypeName("PDU_S2S")]
	public class OzPDU_S2S
	{
		#region behaviorial
		/// <summary>
		/// Sent as the Command value of a PDU whose type is the base class itself. getPDUType also
		/// falls back to this type when a command is unknown.
		/// </summary>
		public const string ProtocolVersionNumber = "1.0.0";
		public const string CommandID = "884fdaf7-8db5-4dd1-8bdc-5f7150bf7d66";
		private string _id;
		/// <summary>
		/// The ID is created lazily as a new GUID on first read, so an unsent PDU gets its ID the
		/// first time anything asks for it. Decode overwrites it with the sender's ID when the JSON
		/// has one.
		/// </summary>
		[DataMember(Name = "ID")]
		public string ID
		{
			get
			{
				if (_id == null)
				{
					_id = Guid.NewGuid().ToString();
				}
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		[DataMember]
		public string LinkID;
		[DataMember]
		public string FromStation;
		[DataMember]
		public string ToStation;
		[DataMember]
		public string CreateDate;
		[DataMember]
		public string ValidUntil;
		/// <summary>
		/// The setter discards the value, so Command always reports the type's own constant. A
		/// received Command entry only selects the type.
		/// </summary>
		[DataMember]
		public virtual string Command
		{
			get
			{
				return CommandID;
			}
			set { }
		}
		#endregion

		#region api
		/// <summary>
		/// Returns true if either date is missing or fails to parse. Otherwise the PDU is valid
		/// only while ValidUntil is later than the current UTC time.
		/// </summary>
		public bool IsValid()
		{
			DateTime createDate;
			if (!DateTime.TryParse(CreateDate, out createDate))
			{
				/// Date is not needed in all PDUs. 
				/// If date exists and or is valid, check it. Otherwise, skip.
				return true;
			}

			DateTime validUntil;
			if (!DateTime.TryParse(ValidUntil, out validUntil))
			{
				return true;
			}

			if (validUntil > OzDateTime.UtcNow)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike IsValid, a missing date means not eligible. The PDU also needs more than 16
		/// minutes of life left. An ack with the 300 s period expires about 5 minutes after
		/// creation, which is before now plus 16 minutes, so a fresh ack never qualifies.
		/// </summary>
		public bool IsValidForStoreAndForward()
		{
			DateTime createDate;
			if (!DateTime.TryParse(CreateDate, out createDate))
			{
				/// If there's no valid date, then this pdu is not relevant for S&F
				return false;
			}

			DateTime validUntil;
			if (!DateTime.TryParse(ValidUntil, out validUntil))
			{
				/// If there's no valid date, then this pdu is not relevant for S&F
				return false;
			}

			if (validUntil > OzDateTime.UtcNow.AddMinutes(16))
			{
				/// Valid for s&f if not expired (+ offset)
				return true;
			}
			return false;
		}

		public virtual bool IsAckRequest()
		{
			return false;
		}
		public virtual bool IsAck()
		{
			return false;
		}
		/// <summary>
		/// Builds a plain response that carries this PDU's ID. Subclasses that request acks
		/// override it to add addressing.
		/// </summary>
		public virtual OzPDU_S2S_Response GetAck()
		{
			return new OzPDU_S2S_Response(this.ID);
		}

		/// <summary>
		/// getValidityPeriodInSeconds is virtual and called here, so a subclass override sets the
		/// expiry during construction. For example, the base class gets 604800 s (7 days) and the
		/// ack types get 300 s.
		/// </summary>
		public OzPDU_S2S()
		{
			CreateDate = OzDateTime.UtcNowMySQLString;
			ValidUntil = DateTime.UtcNow.AddSeconds(getValidityPeriodInSeconds()).ToString("yyyy-MM-dd HH:mm:ss");
		}

		protected virtual int getValidityPeriodInSeconds()
		{
			return 604800; /// 1 week
		}

		public override string ToString()
		{
			return GetType().Name;
		}
		#endregion

		#region known types
		private static readonly Type[] _knownTypes;

		/// <summary>
		/// The KnownType attribute on the class names this method as a string, so renaming it
		/// breaks serializer type discovery.
		/// </summary>
		[OzA_DoNotObfuscate()]
		private static Type[] GetKnownTypes()
		{
			return _knownTypes;
		}

		/// <summary>
		/// Collects every type derived from OzPDU_S2S once, when the class is first used.
		/// getPDUType searches this array.
		/// </summary>
		static OzPDU_S2S()
		{
			_knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzPDU_S2S), false);
		}
		#endregion

		#region serialization
		/// <summary>
		/// Properties are gathered before fields into one dictionary that is then serialized. A
		/// repeated key would make Add throw.
		/// </summary>
		public string Encode()
		{
			List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>();

			encodeProperties(l);
			encodeFields(l);

			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> kvp in l)
			{
				d.Add(kvp.Key, kvp.Value);
			}

			return JsonConvert.SerializeObject(d);
		}

		private void encodeProperties(List<KeyValuePair<string, string>> kvps)
		{
			PropertyInfo[] props = this.GetType().GetProperties();
			foreach (PropertyInfo prop in props)
			{
				List<KeyValuePair<string, string>> l;

				if (encodeProperty(prop, out l))
				{
					kvps.AddRange(l);
				}
			}
		}

		/// <summary>
		/// Only DataMember properties of type string, int or string[] are written. An int becomes
		/// its decimal text, for example PartNumber 3 becomes "3". A string[] becomes one key per
		/// element, for example Tags {"a","b"} becomes "Tags.0" = "a" and "Tags.1" = "b". Any other
		/// type is skipped.
		/// </summary>
		private bool encodeProperty(PropertyInfo prop, out List<KeyValuePair<string, string>> kvpl)
		{
			kvpl = new List<KeyValuePair<string, string>>();

			if (prop.GetCustomAttributes(typeof(DataMemberAttribute), false).Length == 0)
			{
				return false;
			}

			string name = prop.Name;
			object value = prop.GetValue(this);

			if (prop.PropertyType == typeof(string))
			{
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name, (string)value);
				kvpl.Add(kvp);
				return true;
			}

			if (prop.PropertyType == typeof(Int32))
			{
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name, value.ToString());
				kvpl.Add(kvp);
				return true;
			}

			if (prop.PropertyType == typeof(string[]))
			{
				string[] values = (string[])value;
				for (int i = 0; i < values.Length; i++)
				{
					KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name + "." + i, values[i]);
					kvpl.Add(kvp);
				}
				return true;
			}
			return false;
		}

		private void encodeFields(List<KeyValuePair<string, string>> kvps)
		{
			FieldInfo[] fields = this.GetType().GetFields();
			foreach (FieldInfo field in fields)
			{
				List<KeyValuePair<string, string>> l;

				if (encodeField(field, out l))
				{
					kvps.AddRange(l);
				}
			}
		}

		/// <summary>
		/// Uses the same type rules and key naming as encodeProperty, applied to public fields.
		/// </summary>
		private bool encodeField(FieldInfo field, out List<KeyValuePair<string, string>> kvpl)
		{
			kvpl = new List<KeyValuePair<string, string>>();

			if (field.GetCustomAttributes(typeof(DataMemberAttribute), false).Length == 0)
			{
				return false;
			}

			string name = field.Name;
			object value = field.GetValue(this);

			if (field.FieldType == typeof(string))
			{
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name, (string)value);
				kvpl.Add(kvp);
				return true;
			}

			if (field.FieldType == typeof(Int32))
			{
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name, value.ToString());
				kvpl.Add(kvp);
				return true;
			}

			if (field.FieldType == typeof(string[]))
			{
				string[] values = (string[])value;
				for (int i = 0; i < values.Length; i++)
				{
					KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(name + "." + i, values[i]);
					kvpl.Add(kvp);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Any failure, such as malformed JSON, a missing Command key or an unparseable int, is
		/// caught and logged. It then returns null with the exception message in errorMessage.
		/// Activator needs the parameterless constructor that each subtype declares. That
		/// constructor stamps fresh dates, which the received values replace when present.
		/// </summary>
		public static OzPDU_S2S Decode(string v, out string errorMessage)
		{
			/// First decode Command
			try
			{
				Dictionary<string, string> attributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(v);
				OzPDU_S2S pdu = Activator.CreateInstance(getPDUType(attributes["Command"])) as OzPDU_S2S;

				fillAttributes(pdu, attributes);

				errorMessage = "";
				return pdu;

			}
			catch (Exception ex)
			{
				OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Error, "Cannot decode received S2S PDU: " + v + ". " + ex.Message);
				errorMessage = ex.Message;

				return null;
			}
		}

		/// <summary>
		/// Compares the command against each known type's public static CommandID field (constants
		/// are static fields, so GetValue takes null). The first match wins. An unmatched command
		/// yields the base type, so decoding still produces a PDU.
		/// </summary>
		private static Type getPDUType(string commandID)
		{
			foreach (Type t in GetKnownTypes())
			{
				FieldInfo commandIDField = t.GetField("CommandID");
				string typeCommandID = (string)commandIDField.GetValue(null);
				if (typeCommandID == commandID)
				{
					return t;
				}
			}
			return typeof(OzPDU_S2S);
		}

		private static void fillAttributes(OzPDU_S2S i, Dictionary<string, string> attributes)
		{
			fillProperties(i, attributes);
			fillFields(i, attributes);
		}

		private static void fillProperties(OzPDU_S2S i, Dictionary<string, string> data)
		{
			PropertyInfo[] props = i.GetType().GetProperties();
			foreach (PropertyInfo prop in props)
			{
				fillProperty(i, prop, data);
			}
		}

		/// <summary>
		/// Keys missing from the data leave the member untouched. A value is written only when the
		/// property has a setter.
		/// </summary>
		private static void fillProperty(OzPDU_S2S i, PropertyInfo prop, Dictionary<string, string> data)
		{
			if (prop.GetCustomAttributes(typeof(DataMemberAttribute), false).Length == 0)
			{
				return;
			}

			string name = prop.Name;
			if (prop.PropertyType == typeof(string))
			{
				if (!data.ContainsKey(name))
				{
					return;
				}
				if (prop.SetMethod != null)
				{
					prop.SetValue(i, data[name]);
				}
				return;
			}

			if (prop.PropertyType == typeof(Int32))
			{
				if (!data.ContainsKey(name))
				{
					return;
				}
				if (prop.SetMethod != null)
				{
					prop.SetValue(i, Int32.Parse(data[name]));
				}
				return;
			}

			if (prop.PropertyType == typeof(string[]))
			{
				List<string> values = new List<string>();
				// Reads consecutive indexes from 0 and stops at the first gap. Keys "X.0", "X.1"
				// and "X.3" give a two-element array. With no keys at all, the property gets an
				// empty array.
				for (int n = 0; data.ContainsKey(name + "." + n); n++)
				{
					values.Add(data[name + "." + n]);
				}
				string[] finalValues = values.ToArray();

				if (prop.SetMethod != null)
				{
					prop.SetValue(i, finalValues);
				}
			}
		}

		private static void fillFields(OzPDU_S2S i, Dictionary<string, string> data)
		{
			FieldInfo[] fields = i.GetType().GetFields();
			foreach (FieldInfo fi in fields)
			{
				fillField(i, fi, data);
			}
		}

		/// <summary>
		/// Mirrors fillProperty for fields, with no setter check because fields are always writable
		/// through reflection.
		/// </summary>
		private static void fillField(OzPDU_S2S i, FieldInfo field, Dictionary<string, string> data)
		{
			if (field.GetCustomAttributes(typeof(DataMemberAttribute), false).Length == 0)
			{
				return;
			}

			string name = field.Name;
			if (field.FieldType == typeof(string))
			{
				if (!data.ContainsKey(name))
				{
					return;
				}
				field.SetValue(i, data[name]);
				return;
			}

			if (field.FieldType == typeof(Int32))
			{
				if (!data.ContainsKey(name))
				{
					return;
				}
				field.SetValue(i, Int32.Parse(data[name]));
				return;
			}

			if (field.FieldType == typeof(string[]))
			{
				List<string> values = new List<string>();
				for (int n = 0; data.ContainsKey(name + "." + n); n++)
				{
					values.Add(data[name + "." + n]);
				}
				string[] finalValues = values.ToArray();
				field.SetValue(i, finalValues);
			}
		}
		#endregion
	}


	/// <summary>
	/// One chunk of a larger payload. DataID groups the chunks, and PartNumber and TotalParts give
	/// the chunk's position. Every chunk asks for an acknowledgement.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_DataPart", Namespace = "Ozeki")]
	[KnownType(typeof(OzPDUString))]
	[KnownType(typeof(OzMessage))]
	[OzA_NiceTypeName("PDU_S2S_DataPart")]
	public class OzPDU_S2S_DataPart : OzPDU_S2S
	{
		#region api
		public const string CommandID = "079cd612-a3fa-4ba1-84b2-8460243bb6c9";

		[DataMember]
		public string DataID;

		[DataMember]
		public string DataPart;

		[DataMember]
		public string Signature;
		[DataMember]
		public int PartNumber;

		[DataMember]
		public int TotalParts;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public override bool IsAckRequest()
		{
			return true;
		}
		public override bool IsAck()
		{
			return false;
		}

		/// <summary>
		/// The ack goes from the local station back to the sender, keeps this PDU's ID through the
		/// base constructor and copies DataID so the sender can match the chunk.
		/// </summary>
		public override OzPDU_S2S_Response GetAck()
		{
			return new OzPDU_S2S_DataPartAck(ID)
			{
				FromStation = OzFeatureMyComputer.StationID,
				ToStation = FromStation,
				DataID = this.DataID
			};
		}
		#endregion

		#region construction
		public OzPDU_S2S_DataPart()
		{
		}

		public OzPDU_S2S_DataPart(string from, string to, string dataID, string dataPart, int partNumber, int totalParts)
		{
			this.FromStation = from;
			this.ToStation = to;
			this.DataID = dataID;
			this.DataPart = dataPart;
			this.PartNumber = partNumber;
			this.TotalParts = totalParts;
		}
		#endregion

		#region core
		/// <summary>
		/// Adds the front of DataPart (GetFrontWithDots with 20) so log lines stay short. An empty
		/// part prints only the type name and a separator.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(DataPart))
			{
				return base.ToString() + "; " + CyneTraStrings.GetFrontWithDots(DataPart, 20);
			}
			return base.ToString() + "; ";
		}
		#endregion
	}

	/// <summary>
	/// Marks one received chunk. Its 5-minute validity keeps it out of store-and-forward.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_DataPartAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_DataPartAck")]
	public class OzPDU_S2S_DataPartAck : OzPDU_S2S_Response
	{
		public const string CommandID = "a382c1f5-a391-43ab-b4ea-0cda8c00754d";

		[DataMember]
		public string DataID;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_DataPartAck()
		{
		}

		public OzPDU_S2S_DataPartAck(string pduid)
			: base(pduid)
		{
		}

		public override bool IsAckRequest()
		{
			return false;
		}
		public override bool IsAck()
		{
			return true;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min. ack is not relevant for s&f
		}
	}

	/// <summary>
	/// Flagged as an ack, does not request one, and lives for 5 minutes. It keeps the base GetAck.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_DataAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("PDU_S2S_DataAck")]
	public class OzPDU_S2S_DataAck : OzPDU_S2S_Response
	{
		public const string CommandID = "fc2dbff5-7670-4833-ae37-331486089522";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}
		#region construction
		public OzPDU_S2S_DataAck()
		{
		}

		public OzPDU_S2S_DataAck(string pduid) : base(pduid) { }
		#endregion

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min
		}

		public override bool IsAckRequest()
		{
			return false;
		}
		public override bool IsAck()
		{
			return true;
		}
	}


	/// <summary>
	/// Requests an ack. It keeps the base 7-day validity, so it can pass IsValidForStoreAndForward.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_DataForwarded", Namespace = "Ozeki")]
	[OzA_NiceTypeName("OzPDU_S2S_DataForwarded")]
	public class OzPDU_S2S_DataForwarded : OzPDU_S2S_Response
	{
		public const string CommandID = "01207c08-56a4-432f-8f62-c9c4b5441420";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public override bool IsAckRequest()
		{
			return true;
		}

		public override bool IsAck()
		{
			return false;
		}

		/// <summary>
		/// The reply is addressed back to the sender from the local station and carries this PDU's
		/// ID.
		/// </summary>
		public override OzPDU_S2S_Response GetAck()
		{
			return new OzPDU_S2S_DataForwardedAck(ID)
			{
				FromStation = OzFeatureMyComputer.StationID,
				ToStation = FromStation
			};

		}

		public OzPDU_S2S_DataForwarded()
		{
		}

		public OzPDU_S2S_DataForwarded(string pduid) : base(pduid) { }
		
		public override string ToString()
		{
			return base.ToString() + "; " + ReferencedPduID;
		}
	}

	[DataContract(Name = "OzPDU_S2S_DataForwardedAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("OzPDU_S2S_DataForwardedAck")]
	public class OzPDU_S2S_DataForwardedAck : OzPDU_S2S_Response
	{
		public const string CommandID = "cc653d02-763c-40e0-a058-81229230c576";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_S2S_DataForwardedAck()
		{
		}

		public OzPDU_S2S_DataForwardedAck(string pduid) : base(pduid) { }

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min
		}

		public override bool IsAckRequest()
		{
			return false;
		}
		public override bool IsAck()
		{
			return true;
		}
		public override string ToString()
		{
			return base.ToString() + "; " + ReferencedPduID;
		}
	}

	/// <summary>
	/// A rejection reply. It counts as an ack, requests none and expires after 5 minutes.
	/// </summary>
	[DataContract(Name = "OzPDU_S2S_DataRejectedAck", Namespace = "Ozeki")]
	[OzA_NiceTypeName("OzPDU_S2S_DataRejectedAck")]
	public class OzPDU_S2S_DataRejectedAck : OzPDU_S2S_Response
	{
		public const string CommandID = "3910f522-345f-40db-b461-85f312daddcb";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}
		public override bool IsAckRequest()
		{
			return false;
		}
		public override bool IsAck()
		{
			return true;
		}

		public OzPDU_S2S_DataRejectedAck()
		{
		}

		public OzPDU_S2S_DataRejectedAck(string pduid) : base(pduid) { }

		protected override int getValidityPeriodInSeconds()
		{
			return 300; /// 5 min
		}

		public override string ToString()
		{
			return base.ToString() + "; " + ReferencedPduID;
		}
	}
}
