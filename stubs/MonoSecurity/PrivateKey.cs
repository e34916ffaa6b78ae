// Stand-in for Mono.Security's Authenticode.PrivateKey (the Mono.Security library is not served
// as a package here): holds an RSA key and saves it as an unencrypted PVK file, the form the
// Linux SSL binding manager writes next to the certificate of a port.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Mono.Security.Authenticode
{
    public class PrivateKey
    {
        private const uint Magic = 0xb0b5f11e;
        private const int KeySpecKeyExchange = 1;

        public RSA RSA { get; set; }

        public void Save(string filename)
        {
            if (RSA == null)
                throw new InvalidOperationException("No key to save.");
            byte[] blob = privateKeyBlob(RSA.ExportParameters(true));
            using (var writer = new BinaryWriter(File.Open(filename, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Magic);
                writer.Write(0u);                   // reserved
                writer.Write((uint)KeySpecKeyExchange);
                writer.Write(0u);                   // not encrypted
                writer.Write(0u);                   // salt length
                writer.Write((uint)blob.Length);
                writer.Write(blob);
            }
        }

        /// <summary>
        /// PRIVATEKEYBLOB: BLOBHEADER, RSAPUBKEY ("RSA2"), then the key parts little-endian.
        /// </summary>
        private static byte[] privateKeyBlob(RSAParameters p)
        {
            int len = p.Modulus.Length;
            int half = (len + 1) / 2;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)0x07);                // PRIVATEKEYBLOB
                w.Write((byte)0x02);                // version
                w.Write((ushort)0);
                w.Write(0x0000a400u);               // CALG_RSA_KEYX
                w.Write(0x32415352u);               // "RSA2"
                w.Write((uint)(len * 8));
                w.Write(toUInt(p.Exponent));
                writeLE(w, p.Modulus, len);
                writeLE(w, p.P, half);
                writeLE(w, p.Q, half);
                writeLE(w, p.DP, half);
                writeLE(w, p.DQ, half);
                writeLE(w, p.InverseQ, half);
                writeLE(w, p.D, len);
                w.Flush();
                return ms.ToArray();
            }
        }

        private static uint toUInt(byte[] bigEndian)
        {
            uint v = 0;
            foreach (byte b in bigEndian)
                v = (v << 8) | b;
            return v;
        }

        private static void writeLE(BinaryWriter w, byte[] bigEndian, int size)
        {
            byte[] le = new byte[size];
            for (int i = 0; i < bigEndian.Length && i < size; i++)
                le[i] = bigEndian[bigEndian.Length - 1 - i];
            w.Write(le);
        }
    }
}
