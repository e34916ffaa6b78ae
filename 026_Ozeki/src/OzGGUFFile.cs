using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The header of a GGUF model file: format version, tensor count and the metadata key/value
    /// pairs (general.architecture among them). Only the header is read, not the weights.
    /// Layout (little endian): "GGUF", uint32 version, tensor count and metadata count (uint64;
    /// uint32 in version 1), then per metadata a string key, a uint32 value type and the value.
    /// Strings are a length (uint64; uint32 in version 1) and UTF-8 bytes; arrays are an item
    /// type, a count and the items.
    /// </summary>
    public class OzGGUFFile
    {
        public const uint Magic = 0x46554747; // "GGUF"

        public string FilePath { get; private set; }
        public uint VersionNumber { get; private set; }
        public ulong TensorCount { get; private set; }
        public ulong MDCount { get; private set; }

        /// <summary>
        /// The metadata in file order; an array value is kept as its item type and count (or the
        /// items, for short arrays).
        /// </summary>
        public List<KeyValuePair<string, object>> MetaData { get; } = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The model architecture (general.architecture), e.g. "llama"; empty if not given.
        /// </summary>
        public string Architecture
        {
            get { return GetMetaString("general.architecture") ?? string.Empty; }
        }

        public string GetMetaString(string key)
        {
            foreach (var kv in MetaData)
            {
                if (kv.Key == key)
                    return kv.Value as string;
            }
            return null;
        }

        /// <summary>
        /// One "key: value" line per metadata entry.
        /// </summary>
        public string MetaDescriptions()
        {
            var sb = new StringBuilder();
            foreach (var kv in MetaData)
            {
                sb.AppendLine(kv.Key + ": " + valueToString(kv.Value));
            }
            return sb.ToString();
        }

        private static string valueToString(object value)
        {
            if (value is OzGGUFArray a)
                return a.ToString();
            if (value is float f)
                return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (value is double d)
                return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the header of the file. Returns false with the reason if the file is missing or
        /// is not a GGUF file.
        /// </summary>
        public static bool Create(string path, out OzGGUFFile file, out string error)
        {
            file = null;
            if (string.IsNullOrEmpty(path))
            {
                error = "No model file is given.";
                return false;
            }
            if (!File.Exists(path))
            {
                error = "Model file not found: " + path;
                return false;
            }

            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    var f = new OzGGUFFile() { FilePath = path };
                    if (!f.read(reader, out error))
                        return false;
                    file = f;
                    return true;
                }
            }
            catch (EndOfStreamException)
            {
                error = "The GGUF file is truncated: " + path;
                return false;
            }
            catch (Exception ex)
            {
                error = "The GGUF file cannot be read. " + ex.Message;
                return false;
            }
        }

        private bool read(BinaryReader reader, out string error)
        {
            if (reader.BaseStream.Length < 8 || reader.ReadUInt32() != Magic)
            {
                error = "Not a GGUF file: " + FilePath;
                return false;
            }

            VersionNumber = reader.ReadUInt32();
            if (VersionNumber < 1 || VersionNumber > 3)
            {
                error = "Unsupported GGUF version " + VersionNumber + ": " + FilePath;
                return false;
            }

            TensorCount = readCount(reader);
            MDCount = readCount(reader);

            for (ulong i = 0; i < MDCount; i++)
            {
                string key = readString(reader);
                var type = (OzGGUFType)reader.ReadUInt32();
                object value = readValue(reader, type);
                MetaData.Add(new KeyValuePair<string, object>(key, value));
            }

            error = null;
            return true;
        }

        private ulong readCount(BinaryReader reader)
        {
            return VersionNumber == 1 ? reader.ReadUInt32() : reader.ReadUInt64();
        }

        private string readString(BinaryReader reader)
        {
            ulong length = readCount(reader);
            if (length > (ulong)(reader.BaseStream.Length - reader.BaseStream.Position))
                throw new EndOfStreamException();
            return Encoding.UTF8.GetString(reader.ReadBytes((int)length));
        }

        private object readValue(BinaryReader reader, OzGGUFType type)
        {
            switch (type)
            {
                case OzGGUFType.UInt8: return reader.ReadByte();
                case OzGGUFType.Int8: return reader.ReadSByte();
                case OzGGUFType.UInt16: return reader.ReadUInt16();
                case OzGGUFType.Int16: return reader.ReadInt16();
                case OzGGUFType.UInt32: return reader.ReadUInt32();
                case OzGGUFType.Int32: return reader.ReadInt32();
                case OzGGUFType.Float32: return reader.ReadSingle();
                case OzGGUFType.Bool: return reader.ReadByte() != 0;
                case OzGGUFType.String: return readString(reader);
                case OzGGUFType.UInt64: return reader.ReadUInt64();
                case OzGGUFType.Int64: return reader.ReadInt64();
                case OzGGUFType.Float64: return reader.ReadDouble();
                case OzGGUFType.Array:
                    var itemType = (OzGGUFType)reader.ReadUInt32();
                    ulong count = readCount(reader);
                    var array = new OzGGUFArray() { ItemType = itemType, Count = count };
                    for (ulong i = 0; i < count; i++)
                    {
                        object item = readValue(reader, itemType);
                        if (i < OzGGUFArray.ShownItems)
                            array.Items.Add(item);
                    }
                    return array;
                default:
                    throw new InvalidDataException("Unknown GGUF value type " + (uint)type);
            }
        }
    }

    public enum OzGGUFType : uint
    {
        UInt8 = 0,
        Int8 = 1,
        UInt16 = 2,
        Int16 = 3,
        UInt32 = 4,
        Int32 = 5,
        Float32 = 6,
        Bool = 7,
        String = 8,
        Array = 9,
        UInt64 = 10,
        Int64 = 11,
        Float64 = 12,
    }

    /// <summary>
    /// An array value of the GGUF metadata: its item type, its length and its first items.
    /// </summary>
    public class OzGGUFArray
    {
        public const int ShownItems = 8;
        public OzGGUFType ItemType;
        public ulong Count;
        public List<object> Items = new List<object>();

        public override string ToString()
        {
            var shown = new List<string>();
            foreach (var item in Items)
                shown.Add(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
            string more = Count > (ulong)Items.Count ? ", ..." : "";
            return "[" + ItemType + " x " + Count + "] " + string.Join(", ", shown) + more;
        }
    }
}
