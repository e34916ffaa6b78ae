/*
 * Carries the stream, byte buffer and PDU through one asynchronous read or write; each instance
 * allocates a 64000-byte buffer.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzP_LegoUSB_StateObject
    {
        public const int BufferSize = 64000;
        public FileStream Stream { get; set; }
        public byte[] Buffer { get; set; }
        public OzPDU Data { get; set; }

        public OzP_LegoUSB_StateObject() { Buffer = new byte[BufferSize]; }
        
    }
}
