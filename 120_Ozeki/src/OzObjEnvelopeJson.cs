/*
 * Builds the same envelope shape as OzObjEnvelope, with contract names "O", "T" and "S", but the
 * payload is the JSON text from OzSerialize.SerializeJsonToString and is read back with
 * OzSerialize.DeserializeJSON. Type resolution runs Type.GetType, then this class's own registry,
 * then OzObjEnvelope.loadTypeLoose. Any exception along that chain is handed to this class's
 * stricter loadTypeLoose, which also matches the assembly name. The registry and cache here are
 * static dictionaries separate from those of OzObjEnvelope; only the bare-name search step uses
 * OzObjEnvelope's cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Envelope is a wrapper around a serialized object. The envelope contains the name of the class and the serialized data of the object. 
	/// After deserialization, the class is initialized back from the envelope content.
	/// </summary>
	[Serializable]
	[DataContract(Name = "O", Namespace = "")]
	public class OzObjEnvelopeJSON
	{
		/// <summary>
		/// Class of the original object (NOT THE  ENVELOPE). Can be also initialized from <see cref="TypeName"/>. 
		/// </summary>
		[DataMember(Name = "T")]
		public string TypeName;

		/// <summary>
		/// Gets the System.Type based on the <see cref="TypeName"/> property which holds the class Full name, namespace, assembly name and other properties of the classes.
		/// </summary>
		/// <returns></returns>
		public Type GetTypeFromTypeName()
		{
			return GetTypeFromTypeName(TypeName);
		}

		public static Type GetTypeFromTypeName(string typeName)
		{
			try
			{
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					type = getRegisteredType(typeName); // type may be registered in the registry
				}
				if (type == null)
				{
					// Called with no exception, so if no assembly holds the bare name it throws,
					// and the catch below retries with the assembly-aware search.
					type = OzObjEnvelope.loadTypeLoose(typeName);
				}

				return type;
			}
			catch (Exception ex)
			{
				return loadTypeLoose(typeName, ex);
			}
		}


		/// <summary>
		/// Stores the serialized data of the object
		/// </summary>
		[DataMember(Name = "S")]
		public string SerializedData;

		/// <summary>
		/// Creates an envelope from an object
		/// </summary>
		/// <param name="obj">Object to serialize</param>
		public OzObjEnvelopeJSON(object obj)
			: this(obj.GetType())
		{
			SerializedData = OzSerialize.SerializeJsonToString(obj);
		}

		public OzObjEnvelopeJSON()
		{
		}

		/// <summary>
		/// Creates an empty envelope (does not store the serialized object, only the type name)
		/// </summary>
		/// <param name="type"></param>
		public OzObjEnvelopeJSON(Type type)
		{
			TypeName = type.AssemblyQualifiedName;
		}

		/// <summary>
		/// Create an envelope from an object
		/// </summary>
		/// <param name="o">Object to serialize</param>
		/// <returns>Envelope</returns>
		public static OzObjEnvelopeJSON Create(object o)
		{
			return new OzObjEnvelopeJSON(o);
		}

		/// <summary>
		/// Gets the object that was wrapped into the envelope (deserialize the object from the serialized property string and the type of the object)
		/// </summary>
		/// <returns></returns>
		public object GetObject(out string errorMessage)
		{
			if (string.IsNullOrEmpty(SerializedData))
			{
				errorMessage = "The serialized data in the envelope is null";
			}
			object o;
			OzSerialize.DeserializeJSON(GetTypeFromTypeName(), SerializedData, out o, out errorMessage);
			return o;
		}

		/// <summary>
		/// Uses the caller's type instead of TypeName and passes knownTypes on to DeserializeJSON.
		/// </summary>
		public object GetObject(Type t, out string errorMessage, List<Type> knownTypes = null)
		{
			if (string.IsNullOrEmpty(SerializedData))
			{
				errorMessage = "The serialized data in the envelope is null";
			}
			object o;
			OzSerialize.DeserializeJSON(t, SerializedData, out o, out errorMessage, knownTypes);
			return o;
		}

		static ConcurrentDictionary<string, Type> cachedTypes = new ConcurrentDictionary<string, Type>();

		public static Type loadTypeLoose(string typeName, Exception ex)
		{
			try
			{
				if (cachedTypes.ContainsKey(typeName))
				{
					Type t;
					if (cachedTypes.TryGetValue(typeName, out t))
					{
						return t;
					}
				}

				string[] sts = typeName.Split(',');
				string nameSpace = sts[0];
				string assName = sts[1].Trim();

				var assms = OzReflection.GetAssemblies();
				foreach (var item in assms)
				{
					// Only the first assembly whose simple name equals assName is searched; if it
					// lacks the type, ex is rethrown without trying other assemblies.
					if (item.GetName().Name != assName) continue;
					var type = item.GetType(nameSpace);
					if (type == null)
						throw ex;
					cachedTypes.TryAdd(typeName, type);
					return type;

				}
				throw ex;
			}
			catch
			{
				throw ex;
			}
		}

		static ConcurrentDictionary<string, Type> registeredTypes = new ConcurrentDictionary<string, Type>();

		public static Type getRegisteredType(string typeName)
		{
			Type t;
			if (!registeredTypes.TryGetValue(typeName, out t))
			{
				// Unlike OzObjEnvelope, a miss returns null with no reflection search, leaving the
				// next step to GetTypeFromTypeName.
				return null;
			}
			return t;
		}

		public static void RegisterRunTypeType(string typeName, Type t)
		{
			// Always overwrites an existing registration for the same name with t.
			registeredTypes.AddOrUpdate(typeName, t, (string key, Type value) => t);
		}
	}
}
