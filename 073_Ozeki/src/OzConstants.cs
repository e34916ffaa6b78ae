/*
 * Base video device and capability descriptions for data-contract serialization. Each class caches
 * the types derived from it, found through OzReflection, and hands them to the serializer through
 * GetKnownTypes, so derived instances can travel as the base type. Device identity rests only on
 * the moniker string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = nameof(OzBaseVideoCapability), Namespace = "Ozeki")]
	[KnownType(nameof(GetKnownTypes))]
	public class OzBaseVideoCapability
	{
		private static Type[] _knownTypes;
		/// <summary>
		/// Runs once before the type is first used, so the type scan happens a single time and
		/// later serializer lookups only read the cached array.
		/// </summary>
		static OzBaseVideoCapability()
		{
			_knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzBaseVideoCapability), false);
		}

		[OzA_DoNotObfuscate]
		private static Type[] GetKnownTypes()
		{
			return _knownTypes;
		}
		public OzBaseVideoCapability() { }

		[DataMember]
		public virtual Ozeki.OzResolution Resolution { get; protected set; }

		[DataMember]
		public virtual int MaxFrameRate { get; protected set; }

		/// <summary>
		/// A 640 by 480 resolution gives "640*480"; with no resolution the result is empty.
		/// </summary>
		public override string ToString()
		{
			if (Resolution != null)
				return $"{Resolution.Width}*{Resolution.Height}";

			return string.Empty;

		}

		public override bool Equals(object obj)
		{
			if (!(obj is OzBaseVideoCapability)) return false;
			
			OzBaseVideoCapability cap = obj as OzBaseVideoCapability;

			return MaxFrameRate == cap.MaxFrameRate && object.Equals(Resolution, cap.Resolution);
				
		}
	}
	[DataContract(Name = nameof(OzBaseVideoDeviceInfo), Namespace = "Ozeki")]
	[KnownType(nameof(GetKnownTypes))]
	public class OzBaseVideoDeviceInfo
	{
		private static Type[] _knownTypes;
		static OzBaseVideoDeviceInfo()
		{
			_knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzBaseVideoDeviceInfo), false);
		}

		[OzA_DoNotObfuscate]
		private static Type[] GetKnownTypes()
		{
			return _knownTypes;
		}
		public OzBaseVideoDeviceInfo() { }
		[DataMember]
		public virtual int DeviceID { get; protected set; }

		[DataMember]
		public virtual string Name { get; protected set; }

		[DataMember]
		public virtual bool IsLegacy { get; protected set; }

		[DataMember]
		public virtual List<OzBaseVideoCapability> Capabilities { get; protected set; }

		[DataMember]
		public virtual string MonikerString { get; protected set; }

		public override string ToString()
		{
			return Name + "_" + DeviceID.ToString();
		}

		public override bool Equals(object obj)
		{
			OzBaseVideoDeviceInfo _obj = obj as OzBaseVideoDeviceInfo;
			if (_obj == null) return false;
			// Equality depends only on the moniker, so infos with different names or IDs but the
			// same moniker are equal, as are two null monikers.
			return string.Equals(MonikerString, _obj.MonikerString);
		}

		public override int GetHashCode()
		{
			// Hashing only the moniker keeps this consistent with Equals, with null mapped to 0.
			return MonikerString == null ? 0 : MonikerString.GetHashCode();
		}

	}
}
