/*
 * Holds one registry value as a name, its data and its kind, and maps its own kind enum to the
 * registry's RegistryValueKind.
 */
using System.Runtime.Serialization;

using Microsoft.Win32; // For the registry dll reference

namespace Ozeki {

	[DataContract(Name = "OzRegValue", Namespace = "Ozeki")]
	public struct OzRegValue {

		public enum OzRegValType {
			Binary,
			DWord,
			ExpandString,
			MultiString,
			None,
			QWord,
			String,
			Unknown,
			/// <summary>
			/// Handled like string. Intended for use for file or dir paths.
			/// </summary>
			OzPath
		}

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public object Value { get; private set; }

		[DataMember]
		public OzRegValType ValueType { get; private set; }

		public OzRegValue(string name, string value, OzRegValType type) {
			Name = name;
			// Only string data is taken here, although Value is typed as object.
			Value = value;
			ValueType = type;
		}

		public RegistryValueKind RegistryValueType {
			get {
				switch (ValueType) {
					case OzRegValType.Binary: return RegistryValueKind.Binary;
					case OzRegValType.DWord: return RegistryValueKind.DWord;
					case OzRegValType.ExpandString: return RegistryValueKind.ExpandString;
					case OzRegValType.MultiString: return RegistryValueKind.MultiString;
					case OzRegValType.None: return RegistryValueKind.None;
					case OzRegValType.QWord: return RegistryValueKind.QWord;
					// OzPath is written as a plain string value, sharing this branch with String.
					case OzRegValType.String:
					case OzRegValType.OzPath:
						return RegistryValueKind.String;
					case OzRegValType.Unknown: return RegistryValueKind.Unknown;
					// Any value outside the enum, such as a cast integer, also maps to Unknown.
					default: return RegistryValueKind.Unknown;
				}
			}
		}

	}

}
