/*
 * Stores values of T as length-prefixed records for the B+ tree. WriteTo serializes a value with
 * DataContractSerializer into a memory buffer, then writes the byte count as a four-byte integer
 * followed by the bytes. ReadFrom reads those four bytes, then exactly that many bytes, and
 * deserializes them. The prefix is the only record boundary, so the two methods must stay
 * symmetric.
 */
using CSharpTest.Net.Serialization;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzBtreeSerializer<T> : ISerializer<T>
    {
        public T ReadFrom(Stream stream)
        {
            byte[] lenBuff = new byte[4];
            stream.ReadExactly(lenBuff, 0, 4);

            int len = BytesToInt(lenBuff);

            byte[] buffer = new byte[len];
            stream.ReadExactly(buffer, 0, len);

            MemoryStream ms = new MemoryStream(buffer);
            ms.Position = 0;

            var serializer = new DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(ms);
        }

        public void WriteTo(T value, Stream stream)
        {
            var buffer = new MemoryStream();
            var serializer = new DataContractSerializer(typeof(T));
            serializer.WriteObject(buffer, value);
            byte[] result = buffer.ToArray();

            // BitConverter uses the machine's byte order. On a little-endian machine a 300-byte
            // payload gets the prefix 2C 01 00 00, and BytesToInt reads it back in the same order.
            var lenBuff = intToBytes(result.Length);

            stream.Write(lenBuff, 0, 4);
            stream.Write(result, 0, result.Length);
        }

        private int BytesToInt(byte[] inputBuffer)
        {
            byte[] tmp = new byte[4];
            Buffer.BlockCopy(inputBuffer, 0, tmp, 0, 4);
            return BitConverter.ToInt32(tmp, 0);
        }
        private byte[] intToBytes(int i)
        {
            return BitConverter.GetBytes(i);
        }
    }
}
