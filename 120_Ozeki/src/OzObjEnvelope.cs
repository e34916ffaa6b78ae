/*
 * Wraps an object as two strings, its assembly-qualified type name and the text from
 * OzSerialize.Serialize, under the short data-contract names "O", "T" and "S", and rebuilds the
 * object from them with GetObject. Rebuilding first resolves the type name. It tries Type.GetType,
 * then a name registry filled by RegisterRunTypeType or on demand from
 * OzReflection.FindTypeByNameCached. When Type.GetType throws, it falls back to a loose search of
 * OzReflection.GetAssemblies by bare type name. The two lookup tables are static
 * ConcurrentDictionary instances shared by every envelope and thread, and their entries are never
 * removed.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Envelope is a wrapper around a serialized object. The envelope contains the name of the class and the serialized data of the object. 
	/// After deserialization, the class is initialized back from the envelope content.
	/// </summary>
	[Serializable]
	[DataContract(Name = "O", Namespace = "")]
	public class OzObjEnvelope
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

		/// <summary>
		/// Types found by loadTypeLoose, keyed by the type name exactly as it was passed in, so two
		/// spellings of one type get two entries.
		/// </summary>
		private static ConcurrentDictionary<string, Type> cachedTypes = new ConcurrentDictionary<string, Type>();

		/// <summary>
		/// Name-to-type map used when Type.GetType returns null; getTypeFromReflection stores its
		/// result here even when that result is null.
		/// </summary>
		private static ConcurrentDictionary<string, Type> registeredTypes = new ConcurrentDictionary<string, Type>();

		public static Type GetTypeFromTypeName(string typeName)
		{
			try
			{
				Type type = Type.GetType(typeName);
				// Type.GetType gives null for a name it cannot find, so that case goes to the
				// registry, which itself falls back to a reflection search.
				if (type == null) return getRegisteredType(typeName); /* Replacement for 2.0 assemblies that are not verisioned.. */
				return type;
			}
			catch (Exception ex)
			{
				// Type.GetType can throw instead, for example when the named assembly is found but
				// fails to load; the bare-name search then gets that exception to rethrow if it
				// finds nothing.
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
		public OzObjEnvelope(object obj)
			: this(obj.GetType())
		{
			// The chained constructor has already set TypeName from obj.GetType(), so a null obj
			// throws before anything is serialized.
			SerializedData = OzSerialize.Serialize(obj);
		}

		/// <summary>
		/// Creates an empty envelope (does not store the serialized object, only the type name)
		/// </summary>
		/// <param name="type"></param>
		public OzObjEnvelope(Type type)
		{
			TypeName = type.AssemblyQualifiedName;
		}

		/// <summary>
		/// Create an envelope from an object
		/// </summary>
		/// <param name="o">Object to serialize</param>
		/// <returns>Envelope</returns>
		public static OzObjEnvelope Create(object o)
		{
			return new OzObjEnvelope(o);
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

			return OzSerialize.Deserialize(GetTypeFromTypeName(), SerializedData, out errorMessage);
		}

		public static Type loadTypeLoose(string typeName, Exception ex = null)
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

				// only get the type name.. Ignore other details	
				string[] tn = typeName.Split(',');
				string nameStr = tn[0];


				var assms = OzReflection.GetAssemblies();
				foreach (var a in assms)
				{
					var type = a.GetType(nameStr);
					if (type == null)
					{
						// A name saved without a namespace, such as "Foo", is also tried as
						// "Ozeki.Foo".
						type = a.GetType("Ozeki." + nameStr); /* Since 3.5, we don't sotre "Ozeki." namespace, just type name */
					}
					if (type != null)
					{
						cachedTypes.TryAdd(typeName, type);
						return type;
					}
				}
				if (ex == null)
				{
					throw new Exception("Type not found: " + typeName);
				}
				throw ex;
			}
			catch
			{
				throw ex;
			}
		}

		public static Type getRegisteredType(string typeName)
		{
			Type t;
			if (!registeredTypes.TryGetValue(typeName, out t))
			{
				return getTypeFromReflection(typeName);
			}
			return t;
		}

		public static void RegisterRunTypeType(string typeName, Type t)
		{
			Type existing;
			if (registeredTypes.TryGetValue(typeName, out existing) && existing != null) return;

			// Reached when no entry exists or the stored type is null, so a null left by
			// getTypeFromReflection can be replaced, while an earlier non-null registration is
			// kept.
			registeredTypes.AddOrUpdate(typeName, t, (string key, Type value) => t);
		}

		public static Type getTypeFromReflection(string typename)
		{
			Type t = OzReflection.FindTypeByNameCached(typename); // read type from context
			registeredTypes.TryAdd(typename, t);
			return t;
		}

	}
}
