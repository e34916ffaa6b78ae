/*
 * Describes one slot of the database, both in memory and as a 21-byte entry in the index file. The
 * entry holds the deleted flag, ID hash, data offset, data size and capacity. The full ID is kept
 * only in memory and is not part of the byte form.
 */
namespace Ozeki
{
    public class OzIndexRecord
    {
        /// <summary>
        /// 1 flag byte + 4 hash + 8 data position + 4 data size + 4 capacity.
        /// </summary>
        public const int SizeInBytes = 21;

        public bool IsDeleted;
        public int IDHash;
        public long DataPositionInFile;
        public int DataSizeInBytes;
        public int CapacityInBytes;
        public long IndexPositionInFile;
        public string ID;

        /// <summary>
        /// -1 positions mark a record not yet written. The store and index append such records and
        /// fill in their offsets.
        /// </summary>
        public OzIndexRecord()
        {
            DataPositionInFile = -1;
            IndexPositionInFile = -1;
        }


        /// <summary>
        /// The hash kept in IDHash. It is stored in the index file, so it must come out the same in
        /// every run; string.GetHashCode changes from one process to the next.
        /// </summary>
        public static int HashOfID(string id)
        {
            int hash = 0;
            foreach (char c in id)
            {
                // Polynomial hash with multiplier 31; for example, "ab" gives 97 × 31 + 98 = 3105.
                hash = hash * 31 + c;
            }
            return hash;
        }

        /// <summary>
        /// Byte 0 is 1 when deleted and otherwise stays 0 from array initialization. ID and
        /// IndexPositionInFile are not written.
        /// </summary>
        public byte[] ToBytes()
        {
            var idHash = CyneTraStrings.IntToBytes(IDHash);
            var dataPos = CyneTraStrings.LongToBytes(DataPositionInFile);
            var dataSize = CyneTraStrings.IntToBytes(DataSizeInBytes);
            var capacity = CyneTraStrings.IntToBytes(CapacityInBytes);
            byte[] res = new byte[1 + idHash.Length + dataPos.Length + dataSize.Length + capacity.Length];

            if (IsDeleted)
            {
                res[0] = 1;
            }

            System.Buffer.BlockCopy(idHash, 0, res, 1, 4);
            System.Buffer.BlockCopy(dataPos, 0, res, 5, 8);
            System.Buffer.BlockCopy(dataSize, 0, res, 13, 4);
            System.Buffer.BlockCopy(capacity, 0, res, 17, 4);
            return res;
        }

        /// <summary>
        /// Only byte value 1 reads as deleted. The result has a null ID and IndexPositionInFile of
        /// -1, so the reader sets the position itself.
        /// </summary>
        public static OzIndexRecord FromBytes(byte[] bytes)
        {
            return new OzIndexRecord()
            {
                IsDeleted = bytes[0] == 1,
                IDHash = CyneTraStrings.BytesToInt(bytes, 1),
                DataPositionInFile = CyneTraStrings.BytesToLong(bytes, 5),
                DataSizeInBytes = CyneTraStrings.BytesToInt(bytes, 13),
                CapacityInBytes = CyneTraStrings.BytesToInt(bytes, 17)
            };
        }
    }
}
