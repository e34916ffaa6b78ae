/*
 * Converts objects to and from four formats: DataContract XML, DataContract JSON, Newtonsoft JSON
 * (the NJSON methods) and XmlSerializer XML. On the envelope path the object is wrapped in
 * OzObjEnvelope and serialized, then optionally gzipped, then optionally encrypted.
 * DeserializeFromStream undoes these steps in reverse before GetObject rebuilds the object, so the
 * zip and encryptor arguments must match on both sides. DataContract serializers are cached per
 * type in static concurrent dictionaries shared by all threads. Most methods log failures and
 * return null or false with a message instead of throwing, and Load deletes a file it cannot read
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using System.Reflection;
using Newtonsoft.Json;

namespace Ozeki
{
    /// <summary>
    /// Serializer for DataContract types, serialize object to xml string or bytes and vica versa
    /// </summary>
    public static class OzSerialize
    {
        /// <summary>
        /// Serializers used for XML serialization
        /// </summary>
        private static ConcurrentDictionary<System.Type, DataContractSerializer> _dataSerializers = null;

        /// <summary>
        /// Serializers used for JSON serialization
        /// </summary>
        private static ConcurrentDictionary<System.Type, DataContractJsonSerializer> _dataSerializersJson = null;

        /// <summary>
        /// Log object for the Serialize static class
        /// </summary>
        private static OzLogSource _logSource = OzLogSource.Create("Serialize");

        /// <summary>
        /// XmlSerializer namespaces
        /// </summary>
        private static XmlSerializerNamespaces _namespaces = new XmlSerializerNamespaces();

        /// <summary>
        /// Runs once before any static member is used, so both caches and the namespace table exist
        /// before the first serialization on any thread.
        /// </summary>
        static OzSerialize()
        {
            // Set XmlSerializer namespaces
            _namespaces.Add("", "");

            _dataSerializers = new ConcurrentDictionary<System.Type, DataContractSerializer>();
            _dataSerializersJson = new ConcurrentDictionary<System.Type, DataContractJsonSerializer>();
        }

        /// <summary>
        /// Creates DataContractSerializer for a type
        /// </summary>
        /// <param name="type">System.Type</param>
        /// <returns>DataContractSerializer</returns>
        private static DataContractSerializer GetSerializer(System.Type type)
        {
            DataContractSerializer dataSerializer = null;

            // Two threads may miss at the same time and each build a serializer. The one whose
            // TryAdd loses still returns its own instance, so every caller gets a working
            // serializer.
            if (_dataSerializers.TryGetValue(type, out dataSerializer) != true)
            {
                // Create DataContractSerializer
                dataSerializer = new DataContractSerializer(type);

                // Add to collection
                _dataSerializers.TryAdd(type, dataSerializer);
            }

            return dataSerializer;
        }

       
        /// <summary>
        /// Creates DataContractJsonSerializer for a type
        /// </summary>
        /// <param name="type">System.Type</param>
        /// <returns>DataContractJsonSerializer</returns>
        private static DataContractJsonSerializer GetSerializerJson(System.Type type)
        {
            DataContractJsonSerializer dataSerializer = null;

            // Uses the same check-then-add pattern as GetSerializer, over the JSON cache.
            if (_dataSerializersJson.TryGetValue(type, out dataSerializer) != true)
            {
                // Create DataContractJsonSerializer
                dataSerializer = new DataContractJsonSerializer(type);

                // Add to collection
                _dataSerializersJson.TryAdd(type, dataSerializer);
            }

            return dataSerializer;
        }

        /// <summary>
        /// Serializes a data contract and saves it to the specified path.
        /// </summary>
        /// <param name="o">Data contract</param>
        /// <param name="path">Path to save file</param>
        /// <param name="zip">Zip serialized data</param>
        /// <param name="encryptor">Encrypt serialized data</param>
        /// <returns>True if save was successful, otherwise False</returns>
        public static bool Save(object o, string path, bool zip = false, IOzSymmetricEncryptor encryptor = null)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "File path is NULL");
                    return false;
                }

                // FileMode.Create truncates an existing file before the new data is written, and
                // the using block closes the stream whether or not serialization succeeds.
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
                    SerializeToStream(fs, o, zip, encryptor);

                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "While serializing object '" + o.GetType().ToString() + "/" + o.ToString() + "'. Could not save item '" + path + "'." + ex.Message);
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }

            return false;
        }

        /// <summary>
        /// Serializes an object that was serialzed using a serialization envelope. The envelope contains the data of the object and 
        /// the .NET type of the object
        /// </summary>
        /// <param name="o">Serializable object</param>
        /// <param name="zip">Apply compression</param>
        /// <param name="encryptor">Supply an encryptor to encrypt the serialized data</param>
        /// <returns>byte[] representing the object</returns>
        public static byte[] Serialize_Env_ToBytes(this object o, bool zip = false, IOzSymmetricEncryptor encryptor = null)
        {
            // Stays null if serialization throws, so callers must check for null rather than for
            // an empty array.
            byte[] serializable = null;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    SerializeToStream(stream, o, zip, encryptor);
                    serializable = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Could not serialize item." + ex.Message);
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }

            return serializable;
        }

        /// <summary>
        /// Serializes an object that is enveloped in an ObjEnvelope. The ObjEnvelope stores the actual type and the serialized data
        /// </summary>
        /// <param name="o">Serializable object</param>
        /// <returns>object serialized into a string</returns>
        public static string Serialize_Env(object o)
        {
            return Serialize_Env_AndZip_AndEncrypt(o);
        }

        public static string Serialize_Env_AndZip_AndEncrypt(object o, bool zip = false, IOzSymmetricEncryptor encryptor = null)
        {
            string serializable = null;

            try
            {
                var ser = Serialize_Env_ToBytes(o, zip, encryptor);
                // The bytes are decoded as UTF-8 text. If Serialize_Env_ToBytes returned null,
                // GetString throws and the catch returns null.
                serializable = Encoding.UTF8.GetString(ser);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Could not serialize item." + ex.Message);
            }

            return serializable;
        }

        /// <summary>
        /// Serializes an object into the given stream
        /// </summary>
        /// <param name="s">Stream</param>
        /// <param name="o">Serializable object</param>
        /// <param name="zip">Apply compression</param>
        /// <param name="encryptor">Supply an encryptor to encrypt the serialized data</param>
        public static void SerializeToStream(Stream s, object o, bool zip, IOzSymmetricEncryptor encryptor)
        {
            // An OzManagedItem is serialized under its ItemAccessLock, so other code holding that
            // lock cannot change the item mid-write. Other objects are written without a lock.
            OzManagedItem omi = o as OzManagedItem;

            //only OzManaged items can have locking mechanism
            if (omi == null)
            {
                writeObject(s, o, zip, encryptor);
            }
            else
            {
                lock (omi.ItemAccessLock)
                {
                    writeObject(s, o, zip, encryptor);
                }
            }
        }
        
        private static void writeObject(Stream s, object o, bool zip, IOzSymmetricEncryptor encryptor)
        {
            // The envelope is serialized in place of the object, and the resulting bytes are
            // compressed and encrypted only when asked.
            var data = SerializeToBytes(OzObjEnvelope.Create(o));

            if (zip)
                data = OzGZIP.CompressToBytes(data);

            if (encryptor != null)
                data = encryptor.EncryptBytesToBytes(data);

            WriteBytesIntoStream(s, data);
        }

        /// <summary>
        /// Loads serialized data from a file and tries to deserialize it into an object
        /// Deserializes a data contract from the specified path.
        /// If an error occurs while deserializing the file, the file is DELETED.
        /// </summary>
        /// <param name="path">Path to load DataContract from</param>
        /// <param name="zip">Data is zipped - applicable for objects enveloped with SerializeToStream</param>
        /// <param name="encryptor">Data is encrypted - applicable for objects enveloped with SerializeToStream</param>
        /// <returns>Deserialized object</returns>
        public static object Load(string path, bool zip = false, IOzSymmetricEncryptor encryptor = null)
        {
            // Discards the error text but keeps the delete-on-failure behaviour of the full
            // overload.
            return Load(path, zip, encryptor, out _);
        }

        /// <summary>
        /// Loads serialized data from a file and tries to deserialize it into an object
        /// Deserializes a data contract from the specified path.
        /// If an error occurs while deserializing the file, the file is DELETED.
        /// </summary>
        /// <param name="path">Path to load DataContract from</param>
        /// <param name="zip">Data is zipped - applicable for objects enveloped with SerializeToStream</param>
        /// <param name="encryptor">Data is encrypted - applicable for objects enveloped with SerializeToStream</param>
        /// <param name="errorMsg">Error message returned by the method upon failure</param>
        /// <returns>Deserialized object</returns>
        public static object Load(string path, bool zip, IOzSymmetricEncryptor encryptor, out string errorMsg)
        {
            try
            {
                // A missing file is logged and null is returned without any delete attempt.
                if (!File.Exists(path))
                {
                    errorMsg = "Could not load object from '" + path + "'. File does not exist.";
                    OzLogger.Log(OzFramework.LogSource, LogLevel.Error, errorMsg);
                    return null;
                }

                object obj = null;

                FileStream fs = null;

                try
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                    string deserializationError = null;
                    // DeserializeFromStream disposes fs itself, so the Close and Dispose in the
                    // finally block repeat calls on a stream that is already disposed, which
                    // FileStream allows.
                    obj = DeserializeFromStream(fs, zip, encryptor, out deserializationError);

                    // A null result covers unreadable bytes, an empty payload and an envelope
                    // whose object cannot be rebuilt. In each case the file is deleted, and a
                    // failed delete has its reason appended to the message.
                    if (obj == null)
                    {
                        errorMsg = "Could not load object from '" + path + "'. Deserialization error. " + deserializationError;
                        OzLogger.Log(OzFramework.LogSource, LogLevel.Error, errorMsg);

                        string fileDeleteError = null;
                        if (ZenbeNex.DeleteFile(path, out fileDeleteError) != true)
                        {
                            var deleteErrMsg = "Could not delete file. " + fileDeleteError;
                            errorMsg += deleteErrMsg;
                            OzLogger.Log(OzFramework.LogSource, LogLevel.Error, deleteErrMsg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from opening or reading also deletes the file, here without
                    // looking at whether the delete worked.
                    errorMsg = "Could not load object from '" + path + "'. " + ex.Message;
                    OzLogger.Log(OzFramework.LogSource, LogLevel.Error, errorMsg);
                    ZenbeNex.DeleteFile(path);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }

                errorMsg = "";
                return obj;
            }
            catch (Exception ex)
            {
                errorMsg = "Could not load object from '" + path + "'. " + ex.Message;
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, errorMsg);
                ZenbeNex.DeleteFile(path);
            }

            return null;
        }


        /// <summary>
        /// Deserializes an ObjEnvelope
        /// </summary>
        /// <param name="serializeddata">DataContract serialized data</param>
        /// <param name="obj">The deserialized object instance</param>
        /// <param name="errorMessage">Contains error message upon failure</param>
        /// <returns>True if an object was deserialized</returns>
        public static bool Deserialize_Env(string serializeddata, out object obj, out string errorMessage)
        {
            // Handles plain envelope text only, with no decompression or decryption. Success means
            // a non-null object came back.
            obj = Deserialize_Env_And_Zip_And_Encrypt(serializeddata, false, null, out errorMessage);
            return obj != null;
        }

        /// <summary>
        /// Deserializes an ObjEnvelope
        /// </summary>
        /// <param name="serializeddata">DataContract serialized data</param>
        /// <param name="errorMessage">Contains error message upon failure</param>
        /// <returns>An object instance</returns>
        public static object Deserialize_Env(string serializeddata, out string errorMessage)
        {
            return Deserialize_Env_And_Zip_And_Encrypt(serializeddata, false, null, out errorMessage);
        }

        public static object Deserialize_Env_And_Zip_And_Encrypt(string serializeddata, bool zip, IOzSymmetricEncryptor encryptor, out string errorMessage)
        {
            // Null and empty strings stop here. Anything else is re-encoded as UTF-8 bytes,
            // matching the decoding in Serialize_Env_AndZip_AndEncrypt.
            if (string.IsNullOrEmpty(serializeddata))
            {
                errorMessage = "The serialized input string is empty";
                return null;
            }

            var byt = Encoding.UTF8.GetBytes(serializeddata);

            return Deserialize_Env_FromBytes(byt, zip, encryptor, out errorMessage);
        }

        public static object Deserialize_Env_FromBytes(this byte[] bytes, bool zip, IOzSymmetricEncryptor encryptor, out string errorMessage)
        {
            try
            {
                // Only null is rejected here. With no zip or encryptor, an empty array reaches
                // DeserializeFromStream and fails there with the empty-data message.
                if (bytes == null)
                {
                    errorMessage = "The input byte array is empty";
                    return null;
                }

                object obj = null;
                // MemoryStream wraps the given array without copying it, and DeserializeFromStream
                // disposes the stream.
                using (MemoryStream stream = new MemoryStream(bytes))
                    obj = DeserializeFromStream(stream, zip, encryptor, out errorMessage);
                return obj;
            }
            catch (Exception ex)
            {
                errorMessage = "Deserialization exception. " + ex.Message;
                return null;
            }
        }

        public static object DeserializeFromStream(Stream s, bool zip, IOzSymmetricEncryptor encryptor, out string errorMessage)
        {
            object obj = null;

            // The using block disposes the caller's stream on every exit, so callers must not use
            // s after this call.
            using(s)
            {
                var bytes = readStreamIntoBytes(s);

                // Decryption comes first and decompression second, mirroring writeObject. An empty
                // result after both steps is rejected before any XML parsing.
                if (encryptor != null)
                    bytes = encryptor.DecryptBytesToBytes(bytes);

                if (zip)
                    bytes = OzGZIP.DecompressToBytes(bytes);

                if (bytes.Length == 0)
                {
                    errorMessage = "Deserialized data is empty";
                    return null;
                }

                // If the envelope itself cannot be read, control falls through to return null,
                // with the message already set by DeserializeFromBytes.
                if (DeserializeFromBytes(typeof(OzObjEnvelope), bytes, out var synchedObj, out errorMessage))
                {
                    obj = GetObjectFromDeserializedEnvelope(synchedObj, out errorMessage);
                    return obj;
                }
            }

            return null;
        }

        private static object GetObjectFromDeserializedEnvelope(object obj, out string errorMessage)
        {
            // The cast holds because DeserializeFromBytes was asked for typeof(OzObjEnvelope) and
            // reported success.
            var env = (OzObjEnvelope)obj;
            return env.GetObject(out errorMessage);
        }

        private static byte[] readStreamIntoBytes(Stream s)
        {
            // Copies in 16 KB chunks until Read returns 0, so it works for streams of unknown
            // length. Reading starts at the stream's current position, and a 40 KB stream takes at
            // least three passes.
            var buff = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = s.Read(buff, 0, buff.Length)) > 0)
                    ms.Write(buff, 0, read);

                return ms.ToArray();
            }
        }

        private static void WriteBytesIntoStream(Stream s, byte[] serializable)
        {
            // Writes the whole array in one call at the stream's current position and leaves the
            // stream open for the caller to close.
            s.Write(serializable, 0, serializable.Length);
        }

        /// <summary>
        /// Serializes an object to byte array
        /// </summary>
        /// <param name="obj">DataContract object</param>
        /// <returns>Serialized string</returns>
        public static byte[] SerializeToBytes(object obj)
        {
            MemoryStream memoryStream = null;

            byte[] serializedBytes = null;

            try
            {
                // Locks the object being serialized, so other code locking on the same instance
                // cannot change it mid-write. On the envelope path this is the envelope, while the
                // item itself is locked in SerializeToStream.
                lock (obj)
                {
                    using (memoryStream = new MemoryStream())
                    {
                        DataContractSerializer contractSerializer = GetSerializer(obj.GetType());
                        contractSerializer.WriteObject(memoryStream, obj);

                        serializedBytes = memoryStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as a null result instead of being thrown.
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                return null;
            }
            finally
            {
                // The using block has already disposed the stream, and MemoryStream accepts a
                // repeated Dispose.
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
            }

            return serializedBytes;
        }

        /// <summary>
        /// Serializes an object (DataContract)
        /// </summary>
        /// <param name="obj">DataContract object</param>
        /// <returns>UTF8 encoded serialized string</returns>
        public static string Serialize(object obj)
        {
            try
            {
                byte[] serializedBytes = SerializeToBytes(obj);
                if (serializedBytes == null)
                    return null;

                // DataContractSerializer writes UTF-8 when given a plain stream, so decoding as
                // UTF-8 yields the XML text.
                return Encoding.UTF8.GetString(serializedBytes);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                return null;
            }
        }

        /// <summary>
        /// Deserializes a DataContract serialized string.
        /// </summary>
        /// <typeparam name="T">DataContract type</typeparam>
        /// <param name="serialized">Serialized string</param>
        /// <returns>DataContract object (null if error)</returns>
        public static T Deserialize<T>(string serialized)
        {
            // Casting a null result gives null for reference types but throws for value types, so
            // use this only where that difference is acceptable.
            return (T)Deserialize(typeof(T), serialized);
        }

        /// <summary>
        /// Deserializes a DataContract serialized string.
        /// </summary>
        /// <param name="type">DataContract type</param>
        /// <param name="serialized">Serialized string</param>
        /// <returns>DataContract object (null if error)</returns>
        public static object Deserialize(System.Type type, string serialized)
        {
            // The error message is discarded, so any failure shows only as null.
            if(!Deserialize(type, serialized, out var returnObj, out _))
                return null;

            return returnObj;
        }

        /// <summary>
        /// Deserializes a DataContract serialized string.
        /// </summary>
        /// <param name="type">DataContract type</param>
        /// <param name="serialized">Serialized string</param>
        /// <returns>True if deserialization was successful</returns>
        public static bool Deserialize(System.Type type, string serialized, out object obj, out string errorMessage)
        {
            // Null or empty input is answered with false and a message, without touching the
            // serializer.
            if(string.IsNullOrEmpty(serialized))
            {
                errorMessage = "Empty serialized string received.";
                obj = null;
                return false;
            }

            var contractBytes = Encoding.UTF8.GetBytes(serialized);

            return DeserializeFromBytes(type, contractBytes, out obj, out errorMessage);
        }

        /// <summary>
        /// Deserializes a DataContract serialized string.
        /// Serialized string should be UTF8 encoded
        /// </summary>
        /// <param name="type">DataContract type</param>
        /// <param name="serialized">Serialized string</param>
        /// <returns>DataContract object (null if error)</returns>
        public static object Deserialize(System.Type type, string serialized, out string errorMessage)
        {
            // Same checks as the four-argument overload, but the object is returned directly: null
            // on any failure, with the reason in errorMessage.
            if (string.IsNullOrEmpty(serialized))
            {
                errorMessage = "Serialized string is empty";
                return null;
            }

            var contractBytes = Encoding.UTF8.GetBytes(serialized);

            if (!DeserializeFromBytes(type, contractBytes, out var returnObj, out errorMessage))
                return null;

            return returnObj;
        }

        /// <summary>
        /// Deserializes a DataContract serialized bytearray into an object
        /// </summary>
        /// <param name="type">DataContract type</param>
        /// <param name="bytes">byte array</param>
        /// <returns>True if deserialization was successful</returns>
        public static bool DeserializeFromBytes(Type type, byte[] bytes, out object returnObj, out string errorMessage)
        {
            MemoryStream memoryStream = null;

            returnObj = null;
            errorMessage = null;

            try
            {
                // A null type or null bytes are reported as messages rather than exceptions. An
                // empty array goes to ReadObject and fails there.
                if(type == null)
                {
                    errorMessage = "Deserialization error: the given type is null";
                    returnObj = null;
                    return false;
                }

                if(bytes == null)
                {
                    errorMessage = "Deserialization error: the received byte array is null";
                    returnObj = null;
                    return false;
                }

                using (memoryStream = new MemoryStream(bytes))
                {
                    var contractSerializer = GetSerializer(type);
                    returnObj = contractSerializer.ReadObject(memoryStream);

                    // A deserialized OzItem gets OnDeserializedByOzF2 called once ReadObject has
                    // returned; objects of other types are returned as read.
                    var item = returnObj as OzItem;
                    item?.OnDeserializedByOzF2();
                }
            }
            catch (Exception ex)
            {
                var errMsg = ex.Message;
                // Appends the inner exception's message because ReadObject may wrap the cause. For
                // example, outer message 'A' and inner 'B' while reading type Foo give
                // 'Deserialization error Foo. A B'.
                if (ex.InnerException != null)
                    errMsg += " " + ex.InnerException.Message;

                errorMessage = "Deserialization error " + type.Name + ". " + errMsg;
                return false;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
            }
            errorMessage = "";
            return true;
        }




        /// <summary>
        /// Deserializes an ObjEnvelope to JSON
        /// </summary>
        /// <param name="jsonString">DataContractJson serialized data</param>
        /// <returns>An object instance</returns>
        public static object DeserializeJsonEnv(string jsonString)
        {
            // Reads the JSON envelope with the cached serializer and lets the envelope rebuild the
            // object. The error text from GetObject is dropped, so failure is visible only as
            // null.
            var envelope = OzSerialize.DeserializeJSON<OzObjEnvelopeJSON>(jsonString);
            if (envelope == null)
                return null;

            string errorMsg;
            return envelope.GetObject(out errorMsg);
        }

        /// <summary>
        /// Deserializes an ObjEnvelope to JSON
        /// </summary>
        /// <param name="jsonString">DataContractJson serialized data</param>
        /// <returns>An object instance</returns>
        public static object DeserializeJsonEnv(string jsonString, System.Type intoType, List<System.Type> knownTypes = null)
        {
            var envelope = OzSerialize.DeserializeJSON<OzObjEnvelopeJSON>(jsonString);
            if (envelope == null)
                return null;

            string errorMsg;
            // Passes intoType and knownTypes on to the envelope's GetObject. Its error text is
            // dropped here as well.
            return envelope.GetObject(intoType, out errorMsg, knownTypes);
        }

        /// <summary>
        /// Serializes an object to string. The serialized object is enveloped in an ObjEnvelopeJSON
        /// </summary>
        /// <param name="obj">Object to serialzie</param>
        /// <returns>Envelope serialized into string</returns>
        public static string SerializeJsonEnvToString(object obj, List<System.Type> knownTypes = null)
        {
            if (obj == null)
                return null;

            // The inner object is serialized first and stored as a string, then the whole envelope
            // is serialized again. The object's JSON therefore appears as an escaped string inside
            // the outer document, beside the assembly-qualified type name.
            return OzSerialize.SerializeJsonToString(new OzObjEnvelopeJSON() { TypeName = obj.GetType().AssemblyQualifiedName, SerializedData = SerializeJsonToString(obj, knownTypes) });
        }

        /// <summary>
        /// Serializes an object into JSON
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>JSON string</returns>
        public static string SerializeJsonToString(object obj, List<System.Type> knownTypes = null)
        {
            string returnStr = string.Empty;
            try
            {
                // Changes the caller's object in place before serializing, so DateTime.MinValue
                // property values stay replaced afterwards.
                fixDateTimes(obj);

                byte[] serializedBytes = SerializeJsonToByteArray(obj, knownTypes);
                if (serializedBytes == null)
                    return null;
                returnStr = Encoding.UTF8.GetString(serializedBytes);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzFramework.LogSource, ex, "An error occured ");
            }

            // Returns null when the byte serialization yields null, and an empty string when an
            // exception was caught and logged.
            return returnStr;
        }

        /// <summary>
        /// DataContractJsonSerializer throws an exception when it needs to serialize a DateTime property with a value
        /// of DateTime.MinValue. This function sets all incoming DateTime.MinValue properties to the miminmal valid
        /// DateTime value of the DataContractJsonSerializer.
        /// </summary>
        /// <param name="obj">Object to fix</param>
        private static void fixDateTimes(object obj)
        {
            // Only the public properties of the object itself are checked; nested objects and
            // fields are left alone. A writable DateTime or DateTime? property holding
            // DateTime.MinValue is set to tick 0 in UTC, which is the same tick count with Kind
            // changed to Utc.
            foreach(var prop in obj.GetType().GetProperties())
            {
                var propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                if (propType == typeof(DateTime) && (prop.GetValue(obj, null) is DateTime dtValue && dtValue == DateTime.MinValue) && prop.CanWrite)
                    prop.SetValue(obj, new DateTime(0, DateTimeKind.Utc));
            }
        }

        /// <summary>
        /// Serailizes an object into an UTP byte array
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>UTF byte array</returns>
        private static byte[] SerializeJsonToByteArray(object obj, List<System.Type> knownTypes = null)
        {
            // fixDateTime acts only when obj is itself a boxed DateTime, and ref lets it swap in
            // the adjusted value.
            fixDateTime(ref obj);

            byte[] serializedBytes = null;


            DataContractJsonSerializer serializer;
            // With known types a fresh serializer is built on every call, because the cache is
            // keyed by type alone and a cached serializer would lack those types.
            if(knownTypes == null || knownTypes.Count == 0)
            {
                serializer = GetSerializerJson(obj.GetType());
            }
            else
            {
                serializer = new DataContractJsonSerializer(obj.GetType(), knownTypes);
            }


            MemoryStream memoryStream = null;
            try
            {
                using (memoryStream = new MemoryStream())
                {
                    serializer.WriteObject(memoryStream, obj);
                    serializedBytes = memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzFramework.LogSource, ex, "An error occured ");
                // The exception is logged and thrown again, and SerializeJsonToString catches it
                // and returns an empty string.
                throw ex;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
            }

            return serializedBytes;
        }


        private static void fixDateTime(ref object obj)
        {
            DateTime dt;
            if (obj is DateTime)
            {
                dt = (DateTime)obj;
            }
            else
            {
                return;
            }
            
            // MinValue and MaxValue are replaced by their ToUniversalTime results, whose Kind is
            // Utc. Any other DateTime passes through unchanged.
            if (dt == DateTime.MinValue)
            {
                obj = DateTime.MinValue.ToUniversalTime();
            }
            if (dt == DateTime.MaxValue)
            {
                obj = DateTime.MaxValue.ToUniversalTime();
            }
        }

        /// <summary>
        /// Deserializes a DataContract JSON serialized string
        /// The input jsonString should be UTF8 encoded
        /// </summary>
        /// <typeparam name="T">DataContrack type</typeparam>
        /// <param name="jsonString">Serialized string</param>
        /// <returns>DataContract object</returns>
        public static T DeserializeJSON<T>(string jsonString, List<System.Type> knownTypes = null)
        {
            // Returns default(T) on any failure. For value types this cannot be told apart from a
            // genuine zero value.
            if(!DeserializeJSON(typeof(T), jsonString, out var obj, out var errorMessage, knownTypes))
                return default(T);

            return (T)obj;
        }

        public static bool DeserializeJSON<T>(string jsonString, out T result, out string errorMessage, List<System.Type> knownTypes = null)
        {
            if(!DeserializeJSON(typeof(T), jsonString, out var obj, out errorMessage, knownTypes))
            {
                result = default(T);
                return false;
            }

            result = (T)obj;
            return true;
        }

        public static bool DeserializeJSON(System.Type t, string jsonString, out object result, out string errorMessage, List<System.Type> knownTypes = null)
        {
            try
            {
                // A null jsonString makes UTF8.GetBytes throw, and the catch reports that as false
                // with the exception message.
                result = DeserializeJSON(t, Encoding.UTF8.GetBytes(jsonString), knownTypes, out errorMessage);

                if (result == null)
                    return false;
            }
            catch(Exception ex)
            {
                errorMessage = ex.Message;
                result = null;
                return false;
            }

            return true;
        }

        public static bool DeserializeJSON<T>(string jsonString, List<System.Type> knownTypes, out T obj, out string errorMessage )
        {
            // Success is judged by whether an object came back rather than by the returned flag.
            // The two agree, because the four-argument overload returns false only with a null
            // result.
            DeserializeJSON(typeof(T), jsonString, out var returnObj, out errorMessage, knownTypes);
            if (returnObj == null)
            {
                obj = default(T);
                return false;
            }
            else
            {
                obj = (T)returnObj;
                return true;
            }
        }

        /// <summary>
        /// Deserializes a DataContract JSON serialized byteArray
        /// </summary>
        /// <param name="T">DataContract type</param>
        /// <param name="jsonBytes">Serialized byte array</param>
        /// <returns>DataContract object</returns>
        private static object DeserializeJSON(Type T, byte[] jsonBytes, List<System.Type> knownTypes, out string errorMessage)
        {
            try
            {
                DataContractJsonSerializer serializer;
                // Follows the same caching rule as SerializeJsonToByteArray: known types force a
                // new serializer.
                if (knownTypes == null || knownTypes.Count == 0)
                {
                    serializer = GetSerializerJson(T);
                }
                else
                {
                    serializer = new DataContractJsonSerializer(T, knownTypes);
                }

                object returnObj;
                using (MemoryStream ms = new MemoryStream(jsonBytes))
                {
                    returnObj = serializer.ReadObject(ms);
                }

                // As on the XML path, an OzItem result gets OnDeserializedByOzF2 before it is
                // returned.
                var item = returnObj as OzItem;
                if (item != null)
                    item.OnDeserializedByOzF2();

                errorMessage = null;
                return returnObj;
            }
            catch(Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Convert a dictionary object to JSON string
        /// </summary>
        /// <param name="dataFields">Dictionary to convert</param>
        /// <returns>Converted json string</returns>
        public static string ConvertToJson(Dictionary<string, string> dataFields)
        {
            // Builds the JSON text by hand instead of serializing the dictionary. Each pair
            // becomes a tab-indented line, lines are joined by a comma and newline, and
            // JsonConvert.ToString quotes and escapes keys and values. So a=b, c=d gives a brace,
            // a line with "a": "b" and a comma, a line with "c": "d", then a closing brace. An
            // empty dictionary gives two braces around a blank line.
            List<string> serializedList = new List<string>(dataFields.Count);
            foreach (KeyValuePair<string, string> dataField in dataFields)
            {
                string key = convertToJsonFieldKey(dataField.Key);
                string value = convertToJsonFieldValue(dataField.Value);
                serializedList.Add("\t" + key + ": " + value);
            }

            string innerDataJson = string.Join(",\n", serializedList);
            return "{\n" + innerDataJson + "\n}";
        }

        /// <summary>
        /// Serialize json key
        /// </summary>
        /// <param name="key">Key value</param>
        /// <returns>Serialized json key value</returns>
        private static string convertToJsonFieldKey(string key)
        {
            return JsonConvert.ToString(key);
        }

        /// <summary>
        /// Serialize json key value
        /// </summary>
        /// <param name="value">JSON key value</param>
        /// <returns>Serialized json key value</returns>
        private static string convertToJsonFieldValue(string value)
        {
            return JsonConvert.ToString(value);
        }

        /// <summary>
        /// Deserializes an ObjNEnvelopeJSON
        /// </summary>
        /// <param name="jsonString">DataContractJson serialized data</param>
        /// <returns>An object instance</returns>
        public static object DeserializeNJsonEnv(string jsonString)
        {
            // Newtonsoft counterpart of DeserializeJsonEnv: reads OzObjEnvelopeNJSON and asks it
            // for the object, dropping the error text.
            var envelope = OzSerialize.DeserializeNJSON<OzObjEnvelopeNJSON>(jsonString);
            if (envelope == null)
                return null;

            string errorMsg;
            return envelope.GetObject(out errorMsg);
        }

        public static string SerializeNJsonEnvToString(object obj)
        {
            // Wraps the object in an OzObjEnvelopeNJSON and serializes the envelope with default
            // Newtonsoft settings.
            return SerializeNJSON(new OzObjEnvelopeNJSON(obj));
        }

      

        public static string SerializeNJSON(object obj)
        {
            // Newtonsoft's defaults apply here: no indentation and no embedded type names.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Serailizes an object into an byte array
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>byte array</returns>
        public static byte[] SerializeNJsonToByteArray(object obj)
        {
            string serialized = OzSerialize.SerializeNJSON(obj);
            return Encoding.UTF8.GetBytes(serialized);
        }

        /// <summary>
        /// Deserializes NJSON
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T DeserializeNJSON<T>(string json)
        {
            // json must not be null, because Trim runs first. Whitespace-only input yields
            // default(T), and parse errors from Newtonsoft are not caught here.
            json = json.Trim();
            if(!string.IsNullOrEmpty(json))
                return JsonConvert.DeserializeObject<T>(json);
            else
                return default(T);
        }
               
        /// <summary>
        /// Deserializes NJSON
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static bool DeserializeNJSON<T>(string json, out T obj, out string errorMessage)
        {
            // Trim also runs outside the try block here, so a null json throws instead of
            // producing an error message.
            json = json.Trim();

            errorMessage = "";

            if (string.IsNullOrEmpty(json))
            {
                obj = default(T);
                errorMessage = "Cannot deserialize empty object";
                return false;
            }

            try
            {
                obj = JsonConvert.DeserializeObject<T>(json);

                // Input such as the JSON literal null parses without error to a null object. That
                // case is reported as a failure, with the data included in the message.
                if (obj == null)
                {
                    errorMessage = "Object desirialization failed. Data: " + json;
                    return false;
                }
            }
            catch (Exception ex)
            {
                obj = default(T);
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deserializes NJSON
        /// </summary>
        /// <param name="t"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static object DeserializeNJSON(System.Type t, string json, out string errorMessage)
        {
            json = json.Trim();

            errorMessage = "";

            try
            {
                if (string.IsNullOrEmpty(json))
                {
                    errorMessage = "Cannot deserialize an empty object";
                    return null;
                }

                object obj = JsonConvert.DeserializeObject(json, t);

                // Unlike the generic overload, a null result is returned as is, and only
                // errorMessage signals the failure.
                if (obj == null)
                {
                    errorMessage = "Deserialization failed. Data: " + json;
                }

                return obj;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Deserializes NJSON
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static object DeserializeNJSON(System.Type t, byte[] bytes, out string errorMessage)
        {
            // The bytes are decoded as UTF-8 before the string overload trims and parses them.
            var txt = Encoding.UTF8.GetString(bytes);
            return DeserializeNJSON(t, txt, out errorMessage);
        }

        /// <summary>
        /// Saves json formatted data to a file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="data"></param>
        public static bool SaveNJson(string file, object data, out string error, System.Text.Encoding encoding = null)
        {
            error = null;
            try
            {
                string json = OzSerialize.SerializeNJSON(data);
                // The encoding, null included, goes unchanged to ZenbeNex.SaveFile, and its error
                // text is kept with a prefix.
                if (!ZenbeNex.SaveFile(file, json, out error, encoding))
                {
                    error = "Cannot save json data file. " + error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = "Cannot save json data. " + ex.Message;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Loads json formatted data from a file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool LoadNJson<T>(string file, out T data, out string error, System.Text.Encoding encoding = null)
        {
            error = null;
            data = default(T);

            try
            {
                string json;
                // On a read failure the error from ZenbeNex.ReadFile is kept with a prefix, and
                // data stays at default(T).
                if (ZenbeNex.ReadFile(file, out json, out error, encoding) == false)
                {
                    error = "Cannot read json data file. " + error;
                    return false;
                }
                // Whitespace-only file content makes DeserializeNJSON return default(T), so the
                // method can return true with data still at its default.
                data = OzSerialize.DeserializeNJSON<T>(json);
            }
            catch (Exception ex)
            {
                error = "Cannot read json data. " + ex.Message;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Serializes an object (DataContract) into an XML serialized string
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="includeNamespaces">If false, XmlSerializer writes empty namespaces</param>
        /// <returns>XML serialized string (null if error)</returns>
        public static string SerializeXml(object obj, bool includeNamespaces = true)
        {
            try
            {
                string serializedXml = null;

                lock (obj)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // A new XmlSerializer is created on every call; unlike the DataContract
                        // serializers, these are not cached.
                        XmlSerializer serializer = new XmlSerializer(obj.GetType());

                        // Serialize with/without namespaces
                        if (includeNamespaces != true)
                        {
                            // The table maps the empty prefix to the empty namespace, which makes
                            // XmlSerializer omit its default xsi and xsd namespace declarations.
                            serializer.Serialize(ms, obj, _namespaces);
                        }
                        else
                        {
                            serializer.Serialize(ms, obj);
                        }

                        // Get serialized object
                        byte[] serializedXmlBytes = ms.ToArray();

                        serializedXml = Encoding.UTF8.GetString(serializedXmlBytes);
                    }
                }

                return serializedXml;
            }
            catch (Exception ex)
            {
                // Any serializer error, such as a type that XmlSerializer cannot handle, is logged
                // and returned as null.
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                return null;
            }
        }

        /// <summary>
        /// Deserializes a XML serialized string.
        /// </summary>
        /// <typeparam name="T">XMLSerializable type</typeparam>
        /// <param name="serialized">XML serialized string</param>
        /// <returns>Object (null if error)</returns>
        public static T DeserializeXml<T>(string serialized)
        {
            // The same null-to-value-type cast rule as Deserialize<T> applies here.
            return (T)DeserializeXml(typeof(T), serialized);
        }

        /// <summary>
        /// Deserializes a XML serialized string.
        /// </summary>
        /// <param name="type">XMLSerializable type</param>
        /// <param name="serialized">XML serialized string</param>
        /// <returns>Object (null if error)</returns>
        public static object DeserializeXml(Type type, string serialized)
        {
            // Null or empty text and a null type return null. Unlike most methods here, parse
            // errors are not caught and reach the caller.
            if (string.IsNullOrEmpty(serialized) || type == null)
            {
                return null;
            }

            object returnObj;
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(serialized)))
            {
                XmlSerializer serializer = new XmlSerializer(type);
                returnObj = serializer.Deserialize(ms);
            }

            return returnObj;
        }
    }
}
