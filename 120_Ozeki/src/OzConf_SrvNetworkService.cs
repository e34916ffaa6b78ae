/*
 * Configures a network service: the TCP port it listens on, checked by a port validator, and a
 * switch that limits each user to one link. Both are serialized as data members. The static
 * constructor scans all assemblies once for subclasses. GetKnownTypes hands that cached array to
 * the serializer through the KnownType attribute, so derived configurations can be read back as
 * their own types.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzConf_SrvNetworkService", Namespace = "Ozeki")]
	[KnownType("GetKnownTypes")]
	public class OzConf_SrvNetworkService : OzConf_AuthProvider
	{
		/// <summary>
		/// This is filled by the static constructor, which the runtime runs before any static
		/// member is used, so the scan happens once per process.
		/// </summary>
		private static Type[] _knownTypes;

		[DataMember]
		[OzA_NiceTypeName("Server port")]
		[OzA_ComboOption]
		[OzA_List("Server port", Type = typeof(OzGPC_Label))]
		[OzA_Details_ControlTable("Port", Section = "Identification", Type = typeof(OzGPC_Label))]
		[OzA_Validator(typeof(OzValidator_Port))]
		[OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port", TabPage = "General", GroupBox = "Connection details", Description = "Provide the TCP/IP port for this service", Popup = "When the network clients connect to your system, they will connect to your server's IP address and the port provided here. This is the port the server listens on.")]
		public int Port { get; set; }

		/// <summary>
		/// When set, a user's new client connection drops the user's earlier ones, so each user
		/// has one link to the service at a time.
		/// </summary>
		[DataMember]
		public bool LimitConnectionToOneLinkPerUser { get; set; }

		static OzConf_SrvNetworkService()
		{
			loadKnownTypes();
		}

		private static void loadKnownTypes()
		{
			_knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzConf_SrvNetworkService), false);
		}

		[OzA_DoNotObfuscate]
		private new static Type[] GetKnownTypes()
		{
			return _knownTypes;
		}
	}
}
