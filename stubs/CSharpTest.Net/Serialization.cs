// Stand-in for the serialization part of the CSharpTest.Net.BPlusTree library (Apache-2.0),
// which no package registry here serves: only what the program's B+tree persistence uses.
using System.IO;
using System.Text;

namespace CSharpTest.Net.Serialization
{
    /// <summary>
    /// Writes a value to a stream and reads it back.
    /// </summary>
    public interface ISerializer<T>
    {
        void WriteTo(T value, Stream stream);

        T ReadFrom(Stream stream);
    }

    public static class PrimitiveSerializer
    {
        public static readonly ISerializer<string> String = new StringSerializer();

        /// <summary>
        /// A string as its 4-byte UTF-8 length and bytes; -1 stands for null.
        /// </summary>
        private sealed class StringSerializer : ISerializer<string>
        {
            public void WriteTo(string value, Stream stream)
            {
                var writer = new BinaryWriter(stream, Encoding.UTF8, true);
                if (value == null)
                {
                    writer.Write(-1);
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(value);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                writer.Flush();
            }

            public string ReadFrom(Stream stream)
            {
                var reader = new BinaryReader(stream, Encoding.UTF8, true);
                int length = reader.ReadInt32();
                return length < 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(length));
            }
        }
    }
}
