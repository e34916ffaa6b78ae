/*
 * Defines the settings that the driver classes inherit, and builds the matching subclass from a
 * driver name. Create(string) upper-cases the name in GetType to pick a DriverTypes value.
 * Create(DriverTypes) then switches on that value and constructs a new object of the right
 * subclass. An unknown name or value ends in an ArgumentException. The KnownType list lets
 * data-contract serialization read and write each listed subclass wherever a ConfigDriver is
 * declared. A new driver therefore has to be added to that list, to both switches and to
 * DriverTypes together.
 */
using System;
using System.Runtime.Serialization;
using DriverCimd2 = CyvaRix.Config.Driver.ConfigDriverCimd2;
using DriverEaif = CyvaRix.Config.Driver.ConfigDriverEaif;
using DriverEgg = CyvaRix.Config.Driver.ConfigDriverEgg;
using DriverGsmModem = CyvaRix.Config.Driver.ConfigDriverGsmModem;
using DriverHttpClient = CyvaRix.Config.Driver.ConfigDriverHttpClient;
using DriverHttpServer = CyvaRix.Config.Driver.ConfigDriverHttpServer;
using DriverLoopback = CyvaRix.Config.Driver.ConfigDriverLoopback;
using DriverMadarWs = CyvaRix.Config.Driver.ConfigDriverMadarWs;
using DriverMm7 = CyvaRix.Config.Driver.ConfigDriverMm7;
using DriverO2M2M = CyvaRix.Config.Driver.ConfigDriverO2M2M;
using DriverPannon = CyvaRix.Config.Driver.ConfigDriverPannon;
using DriverSmpp = CyvaRix.Config.Driver.ConfigDriverSmpp;
using DriverSmtp = CyvaRix.Config.Driver.ConfigDriverSmtp;
using DriverSonofonDenmark = CyvaRix.Config.Driver.ConfigDriverSonofonDenmark;
using DriverTdcCps = CyvaRix.Config.Driver.ConfigDriverTdcCps;
using DriverTMobileCroatia = CyvaRix.Config.Driver.ConfigDriverTMobileCroatia;
using DriverUcp = CyvaRix.Config.Driver.ConfigDriverUcp;
using DriverVip = CyvaRix.Config.Driver.ConfigDriverVip;
using DriverVoip = CyvaRix.Config.Driver.ConfigDriverVoip;
using SmsCharset = CyvaRix.Config.Types.Charset;
using SmsCharsetMode = CyvaRix.Config.Types.CharsetMode;
using SmsDeliverReportAction = CyvaRix.Config.Types.DeliveryReportAction;
using SmsMessageIdFormatType = CyvaRix.Config.Types.MessageIdFormatType;
using SmsTimeoutAction = CyvaRix.Config.Types.TimeoutAction;
using SmsNewLineReplaceMethod = CyvaRix.Config.Types.NewLineReplaceMethod;
using SmsWebAuthMethod = CyvaRix.Config.Types.WebAuthMethod;
using SmsWebRequestMethod = CyvaRix.Config.Types.WebRequestMethod;

namespace CyvaRix.Config.Driver
{
	/// <summary>
	/// All contracts shown here share one contract namespace, and a stored document has to use it
	/// for its members to bind. Data-contract serialization writes base members before derived
	/// ones, ordered by contract name within each class. Each KnownType entry makes a subclass
	/// acceptable where the declared type is ConfigDriver; a subclass without an entry fails with a
	/// SerializationException when handled through the base type.
	/// </summary>
	[DataContractAttribute( Namespace = "http://www.ozekisms.com" )]
	[KnownType( typeof( DriverEaif ) )]
	[KnownType( typeof( DriverEgg ) )]
	[KnownType( typeof( DriverHttpClient ) )]
	[KnownType( typeof( DriverMadarWs ) )]
	[KnownType( typeof( DriverMm7 ) )]
	[KnownType( typeof( DriverO2M2M ) )]
	[KnownType( typeof( DriverPannon ) )]
	[KnownType( typeof( DriverSmtp ) )]
	[KnownType( typeof( DriverSonofonDenmark ) )]
	[KnownType( typeof( DriverTdcCps ) )]
	[KnownType( typeof( DriverTMobileCroatia ) )]
	[KnownType( typeof( DriverVip ) )]
	[KnownType( typeof( DriverVoip ) )]
	[KnownType( typeof( DriverCimd2 ) )]
	[KnownType( typeof( DriverGsmModem ) )]
	[KnownType( typeof( DriverHttpServer ) )]
	[KnownType( typeof( DriverLoopback ) )]
	[KnownType( typeof( DriverSmpp ) )]
	[KnownType( typeof( DriverUcp ) )]
	public class ConfigDriver
	{
		/// <summary>
		/// Every member in this file uses IsRequired = false. A document that omits a member still
		/// deserializes, and the field keeps its type default: null for strings, false for bools, 0
		/// for ints and the zero value for enums.
		/// </summary>
		[DataMemberAttribute( Name = "Protocol", IsRequired = false )]
		[ConfigName( "Protocol" )]
		public string Protocol;

		[DataMemberAttribute( Name = "LogCommunication", IsRequired = false )]
		[ConfigName( "LogCommunication" )]
		public bool LogCommunication;

		[DataMemberAttribute( Name = "LogMessages", IsRequired = false )]
		[ConfigName( "LogMessages" )]
		public bool LogMessages;

		[DataMemberAttribute( Name = "Operator", IsRequired = false )]
		[ConfigName( "Operator" )]
		public string Operator;

		[DataMemberAttribute( Name = "Send", IsRequired = false )]
		[ConfigName( "Send" )]
		public bool Send;

		[DataMemberAttribute( Name = "Receive", IsRequired = false )]
		[ConfigName( "Receive" )]
		public bool Receive;

		[DataMemberAttribute( Name = "DeliveryReport", IsRequired = false )]
		[ConfigName( "DeliveryReport" )]
		public bool DeliveryReport;

		[DataMemberAttribute( Name = "PhoneNumber", IsRequired = false )]
		[ConfigName( "PhoneNumber" )]
		public string PhoneNumber;

		[DataMemberAttribute( Name = "Autoconnect", IsRequired = false )]
		[ConfigName( "Autoconnect" )]
		public bool Autoconnect;

		[DataMemberAttribute( Name = "Connected", IsRequired = false )]
		[ConfigName( "Connected" )]
		public bool Connected;

		[DataMemberAttribute( Name = "SubmitTimeout", IsRequired = false )]
		[ConfigName( "SubmitTimeout" )]
		public int SubmitTimeout;

		[DataMemberAttribute( Name = "SubmitTimeoutAction", IsRequired = false )]
		[ConfigName( "SubmitTimeoutAction" )]
		public SmsTimeoutAction SubmitTimeoutAction;

		[DataMemberAttribute( Name = "KeepalivePeriod", IsRequired = false )]
		[ConfigName( "KeepalivePeriod" )]
		public int KeepalivePeriod;

		[DataMemberAttribute( Name = "KeepaliveRequest", IsRequired = false )]
		[ConfigName( "KeepaliveRequest" )]
		public bool KeepaliveRequest;

		[DataMemberAttribute( Name = "WindowSize", IsRequired = false )]
		[ConfigName( "WindowSize" )]
		public int WindowSize;

		/// <summary>
		/// No Name is given here, so the contract element is the field name SlowCommunication while
		/// the ConfigName key is cbSlowCommunication. Renaming the field changes the serialized
		/// element.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "cbSlowCommunication" )]
		public bool SlowCommunication;

		/// <summary>
		/// The same split applies here: the contract element is LimitToMpm and the ConfigName key
		/// is limitToMPM.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "limitToMPM" )]
		public int LimitToMpm;

		[DataMemberAttribute( Name = "CharsetHandling", IsRequired = false )]
		[ConfigName( "CharsetHandling" )]
		public SmsCharsetMode CharsetHandling;

		/// <summary>
		/// PreferedCharset, spelled as it is, is both the contract name and the key, so a document
		/// written with that spelling binds only while it stays unchanged.
		/// </summary>
		[DataMemberAttribute( Name = "PreferedCharset", IsRequired = false )]
		[ConfigName( "PreferedCharset" )]
		public SmsCharset PreferedCharset;

		[DataMemberAttribute( Name = "IdOverride", IsRequired = false )]
		[ConfigName( "IdOverride" )]
		public bool IdOverride;

		/// <summary>
		/// Returns a new subclass instance whose inherited members hold their defaults, since none
		/// of them has an initializer. The switch covers the same 19 drivers as the KnownType list.
		/// Any DriverTypes value without a case, including an integer cast to the enum, falls
		/// through to the exception.
		/// </summary>
		public static ConfigDriver Create( DriverTypes type )
		{
			switch ( type )
			{
				case DriverTypes.Eaif: return new DriverEaif();
				case DriverTypes.Egg: return new DriverEgg();
				case DriverTypes.HttpClient: return new DriverHttpClient();
				case DriverTypes.MadarWs: return new DriverMadarWs();
				case DriverTypes.Mm7: return new DriverMm7();
				case DriverTypes.O2M2M: return new DriverO2M2M();
				case DriverTypes.Pannon: return new DriverPannon();
				case DriverTypes.Smtp: return new DriverSmtp();
				case DriverTypes.SonofonDenmark: return new DriverSonofonDenmark();
				case DriverTypes.TdcCps: return new DriverTdcCps();
				case DriverTypes.TmobileCroatia: return new DriverTMobileCroatia();
				case DriverTypes.Vip: return new DriverVip();
				case DriverTypes.Voip: return new DriverVoip();
				case DriverTypes.Cimd2: return new DriverCimd2();
				case DriverTypes.GsmModem: return new DriverGsmModem();
				case DriverTypes.HttpServer: return new DriverHttpServer();
				case DriverTypes.Loopback: return new DriverLoopback();
				case DriverTypes.Smpp: return new DriverSmpp();
				case DriverTypes.Ucp: return new DriverUcp();
			}

			// The exception is thrown without a message, so callers get only its type.
			throw new ArgumentException();
		}

		/// <summary>
		/// This is a two-step path. For example, "gsmmodem" becomes GSMMODEM, which maps to
		/// DriverTypes.GsmModem and yields a new ConfigDriverGsmModem. Exceptions from GetType pass
		/// straight through.
		/// </summary>
		public static ConfigDriver Create( string type )
		{
			return Create( ConfigDriver.GetType( type ) );
		}

		/// <summary>
		/// Matching is case-insensitive through ToUpperInvariant, which also keeps it independent
		/// of the current culture. A null argument throws a NullReferenceException at that call.
		/// Some keys differ from the enum names, for instance EAIFMMS gives Eaif and MM7MMS gives
		/// Mm7, so the strings cannot be derived from the enum names.
		/// </summary>
		internal static DriverTypes GetType( string type )
		{
			switch ( type.ToUpperInvariant() )
			{
				case "EAIFMMS": return DriverTypes.Eaif;
				case "EGG": return DriverTypes.Egg;
				case "HTTPCLIENT": return DriverTypes.HttpClient;
				case "MADARWS": return DriverTypes.MadarWs;
				case "MM7MMS": return DriverTypes.Mm7;
				case "O2M2M": return DriverTypes.O2M2M;
				case "PANNON": return DriverTypes.Pannon;
				case "SMTP": return DriverTypes.Smtp;
				case "SONOFON": return DriverTypes.SonofonDenmark;
				case "TDC": return DriverTypes.TdcCps;
				case "TMOBILE": return DriverTypes.TmobileCroatia;
				case "VIP": return DriverTypes.Vip;
				case "OZVOIP": return DriverTypes.Voip;
				case "CIMD2": return DriverTypes.Cimd2;
				case "GSMMODEM": return DriverTypes.GsmModem;
				case "HTTPSERVER": return DriverTypes.HttpServer;
				case "LOOPBACK": return DriverTypes.Loopback;
				case "SMPP": return DriverTypes.Smpp;
				case "UCP": return DriverTypes.Ucp;
			}

			// Any name not listed above ends here, including an empty string.
			throw new ArgumentException();
		}
	}

	/// <summary>
	/// Adds its own members after the inherited ones; when serialized, the base members still come
	/// first.
	/// </summary>
	[DataContractAttribute( Namespace = "http://www.ozekisms.com" )]
	public class ConfigDriverCimd2 : ConfigDriver
	{
		[DataMemberAttribute( Name = "Host", IsRequired = false )]
		[ConfigName( "Host" )]
		public string Host;

		[DataMemberAttribute( Name = "Port", IsRequired = false )]
		[ConfigName( "Port" )]
		public int Port;

		[DataMemberAttribute( Name = "User", IsRequired = false )]
		[ConfigName( "User" )]
		public string User;

		[DataMemberAttribute( Name = "Password", IsRequired = false )]
		[ConfigName( "Password" )]
		public string Password;

		/// <summary>
		/// BindToHostIP and BindToPort are separate from Host and Port. A port missing from the
		/// document reads as 0.
		/// </summary>
		[DataMemberAttribute( Name = "BindToHostIP", IsRequired = false )]
		[ConfigName( "BindToHostIP" )]
		public string BindToHostIP;

		[DataMemberAttribute( Name = "BindToPort", IsRequired = false )]
		[ConfigName( "BindToPort" )]
		public int BindToPort;

		[DataMemberAttribute( Name = "ProtocolWindowSize", IsRequired = false )]
		[ConfigName( "ProtocolWindowSize" )]
		public int ProtocolWindowSize;

		[DataMemberAttribute( Name = "SendChecksums", IsRequired = false )]
		[ConfigName( "SendChecksums" )]
		public bool SendChecksums;

		/// <summary>
		/// The hex text is stored as given, and nothing in this class parses or checks it. The
		/// contract element is StxHexString while the ConfigName key is STXHexString; EtxHexString
		/// below follows the same pattern.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "STXHexString" )]
		public string StxHexString;

		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "ETXHexString" )]
		public string EtxHexString;

		[DataMemberAttribute( Name = "SkipProtocolChecks", IsRequired = false )]
		[ConfigName( "SkipProtocolChecks" )]
		public bool SkipProtocolChecks;

		/// <summary>
		/// The contract element is ConvertToIsoLatin against the key ConvertToISOLatin.
		/// ReplaceStxNullEtxCrLf below likewise differs in case from its key.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "ConvertToISOLatin" )]
		public bool ConvertToIsoLatin;

		[DataMemberAttribute( Name = "UseHexLog", IsRequired = false )]
		[ConfigName( "UseHexLog" )]
		public bool UseHexLog;

		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "ReplaceSTXNullETXCRLF" )]
		public bool ReplaceStxNullEtxCrLf;

		/// <summary>
		/// An absent element leaves this at the enum's zero value.
		/// </summary>
		[DataMemberAttribute( Name = "NewLineReplacement", IsRequired = false )]
		[ConfigName( "NewLineReplacement" )]
		public SmsNewLineReplaceMethod NewLineReplacement;

		[DataMemberAttribute( Name = "ExcludeOriginator", IsRequired = false )]
		[ConfigName( "ExcludeOriginator" )]
		public bool ExcludeOriginator;
	}

	[DataContractAttribute( Namespace = "http://www.ozekisms.com" )]
	public class ConfigDriverEaif : ConfigDriver
	{
		/// <summary>
		/// tbListeningAddress and TbTerminatingAA are ConfigName keys kept as written. The contract
		/// elements are the field names ListeningAddress and TerminatingAddress.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "tbListeningAddress" )]
		public string ListeningAddress;

		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "TbTerminatingAA" )]
		public string TerminatingAddress;

		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "HTTPUserName" )]
		public string HttpUserName;

		/// <summary>
		/// The field and contract name HttpPassword differs from the ConfigName key PasswordHTTP,
		/// just as HttpUserName differs from HTTPUserName.
		/// </summary>
		[DataMemberAttribute( IsRequired = false )]
		[ConfigName( "PasswordHTTP" )]
		public string HttpPassword;
	}

	/// <summary>
	/// Declares no members of its own, so an instance carries only the base settings. It is still
	/// listed as a known type, and Create returns it for LOOPBACK.
	/// </summary>
	[DataContractAttribute( Namespace = "http://www.ozekisms.com" )]
	public class ConfigDriverLoopback : ConfigDriver
	{
	}
}
