using System;

namespace Ozeki
{
    /// <summary>
    /// IOzBackup
    /// 
    /// You can convert this object to a list of Bytes (array) and you can recover the object from the bytes
    /// </summary>
    public interface IOzBackup
    {
        /// <summary>
        /// Converts this object to a byte array so it can be saved into a file or file-like memory stream
        /// </summary>
        /// <returns>Object converted into array of bytes</returns>
        byte[] ToBytes();

        /// <summary>
        /// Recovers the object from an array of bytes. An object has to call this method
        /// </summary>
        /// <param name="bytes">Array of bytes used to recover the object</param>
        /// <returns>The object used to call this method</returns> 
        object FromBytes(byte[] bytes);
    }
}
