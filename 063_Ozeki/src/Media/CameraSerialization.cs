using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for serializing list to XML.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CameraSerialization<T>
    {
        /// <summary>
        /// Contains the save or load file path
        /// </summary>
        private string filePath;

        /// <summary>
        /// DataContractSerializer for the List.
        /// </summary>
        private readonly DataContractSerializer _listSerializer;

        /// <summary>
        /// DatacontractSerializer for the Object.
        /// </summary>
        private readonly DataContractSerializer _objectSerializer;

        /// <summary>
        /// Creates an instance of serializer
        /// </summary>
        /// <param name="filepath">The file path to the saved devices .xml</param>
        public CameraSerialization(string filepath)
        {
            // Both serializers write to the one file path, so an instance is meant to hold either
            // a list or a single object. Loading one shape from a file written as the other fails
            // and takes that method's failure path.
            _listSerializer = new DataContractSerializer(typeof(List<T>));

            _objectSerializer = new DataContractSerializer(typeof(T));

            filePath = filepath;
        }

        /// <summary>
        /// Serializes a List to an xml file.
        /// </summary>
        /// <param name="list">The list that will be serialized.</param>
        public void SerializeListToXML(List<T> list)
        {
            try
            {
                // FileMode.Create truncates an existing file, so each save fully replaces the last
                // one. Any failure is swallowed, and the caller gets no signal that nothing was
                // saved.
                using (Stream stream = new FileStream(filePath, FileMode.Create))
                {
                    _listSerializer.WriteObject(stream, list);
                }
            }
            catch
            {
                // not used
            }
        }

        /// <summary>
        /// Deserializes a list of objects from an xml file.
        /// </summary>
        /// <returns>The list that has been deserialized from file.</returns>
        public List<T> DeserializeListFromXML()
        {
            try
            {
                List<T> lista = new List<T>();

                // A missing file is not treated as an error and yields an empty list.
                if (File.Exists(filePath))
                {
                    using (FileStream reader = new FileStream(filePath, FileMode.Open))
                    {
                        lista = (List<T>)_listSerializer.ReadObject(reader);
                    }
                }

                return lista;
            }
            catch (Exception)
            {
                // Any read or cast failure deletes the file, so an unreadable save is discarded
                // and later loads start from an empty list.
                File.Delete(filePath);
                
                return new List<T>();
            }
        }

        /// <summary>
        /// Serializes an object to an xml
        /// </summary>
        /// <param name="obj">Object that will be serialized</param>
        public void SerializeObjectToXML(T obj)
        {
            try
            {
                using (Stream stream = new FileStream(filePath, FileMode.Create))
                {
                    _objectSerializer.WriteObject(stream, obj);
                }
            }
            catch
            {
                // not used
            }
        }
        /// <summary>
        /// Deserializes an object from an xml file.
        /// </summary>
        /// <returns>The deserialized object.</returns>
        public T DeserializeObjectFromXML()
        {
            try
            {
                FileStream reader = new FileStream(filePath, FileMode.Open);
                T obj = (T)_objectSerializer.ReadObject(reader);
                reader.Close();
                reader.Dispose();

                return obj;
            }
            catch // exception handling not needed
            {
                // Any failure, including a missing file, returns default(T), which is null for
                // reference types.
                return default;
            }
        }
    }

}
