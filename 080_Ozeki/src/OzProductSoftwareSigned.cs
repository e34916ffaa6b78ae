/*
 * Stores a signed software product as an .ozp file and reads it back. The file holds an 8-byte
 * part length, then that many bytes of gzip-compressed serialized OzProductSoftware, then a
 * 256-byte RSA signature over the SHA-256 hash of those compressed bytes, then a certificate
 * collection with the signer first. CreateSignedPart writes this layout. The byte-array
 * constructor parses it all at once, while an instance built from a path reads each piece only
 * when its property is first used, and caches it. IsSignatureValid checks the stored signature
 * over the compressed part, and Verify checks the signer certificate against an authority.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Ozeki
{
    /// <summary>
    /// Signed product part
    /// </summary>
    [DataContract(Name = "OzProductSoftwareSigned", Namespace = "Ozeki")]
    public class OzProductSoftwareSigned
    {
        /// <summary>
        /// Every reader assumes the signature occupies exactly this many bytes when it locates the
        /// certificate block. CreateSignedPart writes whatever SignHash returns, so the layout
        /// holds when that output is 256 bytes, as it is for a 2048-bit RSA key.
        /// </summary>
        private const int dSigLenInt = 256;

        /// <summary>
        /// Destroys the part data completely
        /// </summary>
        public void Destroy()
        {
            // When the file is already missing, nothing is cleared, not even the cached values.
            // Otherwise the file is deleted and every cache is dropped, so later property reads
            // start from a null path.
            if (!File.Exists(OzpPath))
                return;

            File.Delete(OzpPath);
            OzpPath = null;

            _part = null;

            _certificate = null;
            _signature = null;
            _isSignatureValid = false;
        }

        
        /// <summary>
        /// This path is the only serialized member of this class, so after deserialization the
        /// part, signature and certificates are reloaded lazily from this file.
        /// </summary>
        [DataMember]
        public string OzpPath { get; private set; }

        /// <summary>
        /// Nothing is read here; the properties pull each piece from the file on first access.
        /// </summary>
        public OzProductSoftwareSigned(string ozpPath)
        {
            OzpPath = ozpPath;
        }

        /// <summary>
        /// Construct a signed part
        /// </summary>
        /// <param name="data">Data data</param>
        public OzProductSoftwareSigned(byte[] data)
        {
            // The catch-all swallows any failure and leaves the object holding whatever was parsed
            // before it. With no path set, IsSignatureValid can then only return false.
            try
            {
                using (var ms = new MemoryStream(data))
                {
                    // 1. get length of part
                    byte[] bufferForUInt64 = new byte[8];
                    // The first 8 bytes are the compressed part length, in the byte order
                    // BitConverter uses, which matches what CreateSignedPart wrote.
                    ms.Read(bufferForUInt64, 0, bufferForUInt64.Length);
                    ulong lengthOfPart = BitConverter.ToUInt64(bufferForUInt64, 0);

                    // The part may take at most what remains after the 8-byte header and the
                    // 256-byte signature. For example, a 1000-byte input allows at most 736 bytes.
                    // Input shorter than 264 bytes gives a negative bound and is rejected, and
                    // comparing as ulong stops a huge length from passing as a negative number.
                    long maxPartLength = (long)data.Length - bufferForUInt64.Length - dSigLenInt;
                    if (maxPartLength < 0 || lengthOfPart > (ulong)maxPartLength)
                        throw new InvalidDataException("Invalid part length.");

                    // 2. get part
                    byte[] partDataCompressed = new byte[lengthOfPart];
                    // The int cast cannot overflow, because the length was just bounded by the
                    // array size.
                    ms.Read(partDataCompressed, 0, (int)lengthOfPart);

                    // 2.1 create part from partDataCompressed
                    byte[] partDataUncompressed = OzGZIP.DecompressToBytes(partDataCompressed);
                    // The as-cast leaves _part null if the payload is some other type, and parsing
                    // continues regardless.
                    _part = OzSerialize.Deserialize_Env_FromBytes(partDataUncompressed, false, null, out _) as OzProductSoftware;
                    partDataUncompressed = null;

                    // 3. get signature
                    _signature = new byte[256];
                    // The signature starts directly after the part bytes.
                    ms.Read(_signature, 0, _signature.Length);

                    // 4. get certificate
                    int lengthOfCertData = data.Length - bufferForUInt64.Length - (int)lengthOfPart - _signature.Length;
                    byte[] certData = new byte[lengthOfCertData];
                    ms.Read(certData, 0, lengthOfCertData);
                    OzProductSoftwareSigned.GetCertificateInfo(certData, out _certificate, out _additionalCerts);
                    certData = null;

                    // 5. verify signature
                    _isSignatureValid = isSignatureValid(partDataCompressed);
                    partDataCompressed = null;

                    GC.Collect();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Primary x.509 signer certificate (matching the private key) 
        /// can be used to verify the signature from <see cref="Signature"/> and get certificate 
        /// details like issuer, subject, data validity, etc.
        /// 
        /// IMPORTANT: this only gets loaded upon request if path data is available is loaded.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                // Loading from the path fills both this field and _additionalCerts in one read. If
                // the read fails, both stay null and the file is read again on the next access.
                if (_certificate == null)
                    OzProductSoftwareSigned.GetCertificateInfo(OzpPath, out _certificate, out _additionalCerts);

                return _certificate;
            }
        }

        private X509Certificate2 _certificate;

        /// <summary>
        /// Additional certs can be used to verify the signature from <see cref="Signature"/> and get certificate 
        /// details like issuer, subject, data validity, etc.
        /// 
        /// IMPORTANT: this only gets loaded upon request if path data is available is loaded.
        /// </summary>
        public X509Certificate2Collection AdditionalCerts
        {
            get
            {
                if (_additionalCerts == null)
                    OzProductSoftwareSigned.GetCertificateInfo(OzpPath, out _certificate, out _additionalCerts);

                return _additionalCerts;
            }
        }

        private X509Certificate2Collection _additionalCerts;

        /// <summary>
        /// Get certificate data from a path
        /// </summary>
        /// <param name="ozpPath"></param>
        /// <param name="signerCert">signer certificate (public certificate!)</param>
        /// <param name="additionalCerts">additional certificates needed to validate cert</param>
        public static void GetCertificateInfo(string ozpPath, out X509Certificate2 signerCert, out X509Certificate2Collection additionalCerts)
        {
            // Any failure while reading or parsing gives null outputs rather than an exception.
            try
            {
                byte[] certData = readCertificateBytes(ozpPath);
                OzProductSoftwareSigned.GetCertificateInfo(certData, out signerCert, out additionalCerts);
            }
            catch
            {
                signerCert = null;
                additionalCerts = null;
            }
        }

        /// <summary>
        /// Get certificate data from raw bytes
        /// </summary>
        /// <param name="certData">cert data</param>
        /// <param name="signerCert">signer certificate (public certificate!)</param>
        /// <param name="additionalCerts">additional certificates needed to validate cert</param>
        public static void GetCertificateInfo(byte[] certData, out X509Certificate2 signerCert, out X509Certificate2Collection additionalCerts)
        {
            // The outputs start as an empty certificate and an empty collection. If the data holds
            // no certificates, the signer stays this empty instance rather than null.
            signerCert = new X509Certificate2();
            additionalCerts = new X509Certificate2Collection();
            try
            {
                // Each certificate that BouncyCastle parses is converted to a .NET certificate.
                // The first one is taken as the signer and the rest become additional certificates
                // in order, which relies on ExportToPKCS7 importing the signer first.
                Org.BouncyCastle.X509.X509Certificate[] certificates = new X509CertificateParser().ReadCertificates(certData).Cast<Org.BouncyCastle.X509.X509Certificate>().ToArray();

                for (int i = 0; i < certificates.Length; i++)
                {
                    X509Certificate2 cert = new X509Certificate2(DotNetUtilities.ToX509Certificate(certificates[i]));
                    if (i == 0)
                        signerCert = cert;
                    else
                        additionalCerts.Add(cert);
                }
            }
            catch
            {
                // Any parse error discards partial results, and both outputs become null.
                signerCert = null;
                additionalCerts = null;
            }         
        }

        private static byte[] readCertificateBytes(string ozpPath)
        {
            try
            {
                // The file size is read first so that the stored part length can be bounded before
                // anything is allocated.
                ulong fileSizeU64 = (ulong)new FileInfo(ozpPath).Length;
                using (var fs = new FileStream(ozpPath, FileMode.Open, FileAccess.Read))
                {
                    // get data part size
                    byte[] buffer = new byte[8];
                    ulong bufferLen = (ulong)buffer.Length;
                    fs.Read(buffer, 0, buffer.Length);
                    ulong dataPartSize = BitConverter.ToUInt64(buffer, 0);

                    // The first test rejects files shorter than the header plus the signature,
                    // which also keeps the unsigned subtraction in the second test from wrapping.
                    // For example, a 1000-byte file with a stored part length of 800 fails,
                    // because 800 is more than 736.
                    if (fileSizeU64 < bufferLen + dSigLenInt || dataPartSize > fileSizeU64 - bufferLen - dSigLenInt)
                        throw new InvalidDataException("Invalid part length.");

                    // set stream position to certificate start
                    fs.Seek((int)bufferLen + (int)dataPartSize + dSigLenInt, SeekOrigin.Begin);

                    // get rest of file (cert info)
                    ulong restLengthInt = fileSizeU64 - bufferLen - dataPartSize - dSigLenInt;
                    byte[] certData = new byte[restLengthInt];
                    fs.Read(certData, 0, (int)restLengthInt);
                    return certData;
                }
            }
            catch
            {
                // Callers receive null on any I/O or format failure.
                return null;
            }
        }

        /// <summary>
        /// Export cert and optional extra certificates to a byte array 
        /// containing a PKCS7 certificate collection.
        /// </summary>
        /// <param name="signerCert">signer certificate</param>
        /// <param name="additionalCerts">extra certificates</param>
        /// <returns>PKCS7 data containing signer cert and extra certs</returns>
        public static byte[] ExportToPKCS7(X509Certificate2 signerCert, X509Certificate2Collection additionalCerts = null)
        {
            if (signerCert == null)
                return null;

            // The signer is imported first, so it heads the collection; the additional
            // certificates are imported after it.
            byte[] rawData = ExportToPEM_RawData(signerCert);

            X509Certificate2Collection col = new X509Certificate2Collection();
            col.Import(rawData);   // will decode signer cert

            // With no additional certificates, the collection holds only the signer.
            if (additionalCerts == null)
                return col.Export(X509ContentType.Pkcs7);

            // add the extra certificates after the signer cert
            foreach(var adCert in  additionalCerts)
            {
                rawData = ExportToPEM_RawData(adCert);
                col.Import(rawData);
            }

            // signer cert is at the top.
            return col.Export(X509ContentType.Pkcs7);
        }

        /// <summary>
        ///  Export cert to UTF-8 byte array 
        /// containing certificate in format:
        /// -----BEGIN CERTIFICATE-----
        /// Certificate data . . .
        /// -----END CERTIFICATE-----
        /// </summary>
        /// <param name="cert">X509 certificate data</param>
        /// <returns>Decoded rawData</returns>
        public static byte[] ExportToPEM_RawData(X509Certificate cert)
        {
            string str = ExportToPEM_Str(cert);
            byte[] rawData = Encoding.UTF8.GetBytes(str);
            return rawData;
        }

        /// <summary>
        /// Export cert to string containing 
        /// certificate in format:
        /// -----BEGIN CERTIFICATE-----
        /// Certificate data . . .
        /// -----END CERTIFICATE-----
        /// </summary>
        /// <param name="cert">X509 certificate data</param>
        /// <returns>formatted PEM string</returns>
        public static string ExportToPEM_Str(X509Certificate cert)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // Export(Cert) gives the DER bytes. InsertLineBreaks wraps the base64 text every 76
            // characters, and AppendLine ends each line with Environment.NewLine.
            builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");
            return builder.ToString();
        }

        /// <summary>
        /// product 
        /// </summary>
        public OzProductSoftware Part
        {
            get
            {
                // A failed read leaves _part null, so every access retries the file. The setter
                // lets CreateSignedPart attach the in-memory part so the file is not read back.
                if (_part == null)
                    _part = GetPart(OzpPath);

                return _part;
            }
            set
            {
                _part = value;
            }
        }

        private OzProductSoftware _part;

        /// <summary>
        /// Get part data from a path
        /// 
        /// IMPORTANT: product signer cert must be trustworthy 
        /// product path should be trustworthy!
        /// </summary>
        /// <param name="ozpPath"></param>
        /// <returns>part data</returns>
        public static OzProductSoftware GetPart(string ozpPath)
        {
            // get raw data
            byte[] rawData = readPartData(ozpPath);
            // readPartData returns null for an empty path or any read error.
            if (rawData == null)
                return null;

            // decompress and deserialize the part data
            byte[] uncompressedData = OzGZIP.DecompressToBytes(rawData);
            rawData = null;
            // The as-cast yields null when the payload is not an OzProductSoftware.
            OzProductSoftware part = OzSerialize.Deserialize_Env_FromBytes(uncompressedData, false, null, out _) as OzProductSoftware;
            GC.Collect();
            return part;
        }

        private static byte[] readPartData(string ozpPath)
        {
            try
            {
                if (string.IsNullOrEmpty(ozpPath))
                    return null;

                using (var fs = new FileStream(ozpPath, FileMode.Open, FileAccess.Read))
                {
                    // get length and initialize buffer
                    byte[] bufferForUInt64 = new byte[8];
                    fs.Read(bufferForUInt64, 0, 8);
                    UInt64 lengthOfPart = BitConverter.ToUInt64(bufferForUInt64, 0);

                    // This bound subtracts only the 8-byte header. For example, a 1000-byte file
                    // accepts part lengths up to 992.
                    long maxPartLength = fs.Length - bufferForUInt64.Length;
                    if (maxPartLength < 0 || lengthOfPart > (ulong)maxPartLength)
                        throw new InvalidDataException("Invalid part length.");

                    var partDataCompressed = new byte[lengthOfPart];

                    // get part
                    fs.Read(partDataCompressed, 0, (int)lengthOfPart);

                    return partDataCompressed;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// part signature
        /// </summary>
        public byte[] Signature
        {
            get
            {
                // A failed read returns null, so the next access tries the file again.
                if(_signature == null)
                    _signature = GetSignature(OzpPath);

                return _signature;
            }
        }

        private byte[] _signature;

        /// <summary>
        /// Get signature data from a path
        /// </summary>
        /// <param name="ozpPath"></param>
        /// <returns>signature bytes</returns>
        public static byte[] GetSignature(string ozpPath)
        {
            return readSignatureBytes(ozpPath);
        }

        private static byte[] readSignatureBytes(string ozpPath)
        {
            try
            {
                using (var fs = new FileStream(ozpPath, FileMode.Open, FileAccess.Read))
                {
                    // get data part size
                    byte[] buffer = new byte[8];
                    ulong bufferLen = (ulong)buffer.Length;
                    fs.Read(buffer, 0, 8);
                    ulong dataPartSize = BitConverter.ToUInt64(buffer, 0);

                    // Only the 8-byte header is subtracted here as well.
                    long maxPartLength = fs.Length - buffer.Length;
                    if (maxPartLength < 0 || dataPartSize > (ulong)maxPartLength)
                        throw new InvalidDataException("Invalid part length.");

                    // set stream position to digital signature start
                    fs.Seek((int)bufferLen + (int)dataPartSize, SeekOrigin.Begin);

                    // exports signature bytes
                    byte[] signatureBytes = new byte[dSigLenInt];
                    fs.Read(signatureBytes, 0, signatureBytes.Length);
                    return signatureBytes;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Create a signed part item
        /// </summary>
        /// <param name="part">part</param>
        /// <param name="cert">signer cert (private key REQUIRED!)</param>
        /// <param name="additionalCerts">additional certificates needed to validate cert</param>
        /// <returns>signed part</returns>
        public static OzProductSoftwareSigned CreateSignedPart(
            OzProductSoftware part,
            X509Certificate2 cert,
            X509Certificate2Collection additionalCerts = null)
        {
            // compress part
            var compressedBytes = OzGZIP.CompressToBytes(OzSerialize.Serialize_Env_ToBytes(part, false, null));
            GC.Collect();

            // sign data
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash = sha256.ComputeHash(compressedBytes);
            // SignHash takes the precomputed SHA-256 hash plus the algorithm's OID and produces a
            // PKCS#1 v1.5 signature.
            byte[] signedHashValueByte = rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA256"));

            // The 8-byte length prefix lets readers find where the part ends and the signature
            // begins.
            byte[] partSize = BitConverter.GetBytes((UInt64)compressedBytes.Length);

            byte[] certPkcs7 = OzProductSoftwareSigned.ExportToPKCS7(cert, additionalCerts);

            string ozpPath = Path.Combine(ZenbeNex.DataDir, "AppData", "AppStore", "SignedParts", part.NamePlusVersion+"_"+CyneTraStrings.RandomString()+".ozp");
            // The directory is created before the stream opens, and FileMode.Create replaces any
            // file already at this path.
            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(ozpPath));
            using (FileStream fs = new FileStream(ozpPath, FileMode.Create, FileAccess.Write))
            {
                // This write order defines the format that every reader in this class depends on:
                // length, compressed part, signature, certificates.
                fs.Write(partSize, 0, partSize.Length);
                fs.Write(compressedBytes, 0, compressedBytes.Length);
                fs.Write(signedHashValueByte, 0, signedHashValueByte.Length);
                fs.Write(certPkcs7, 0, certPkcs7.Length);             
            }

            // The in-memory part is preset, so Part does not reread the file. Signature and
            // certificates still load lazily from the path, and _isSignatureValid starts false.
            return new OzProductSoftwareSigned(ozpPath) { Part = part };
        }

        /// <summary>
        /// Verify part signature
        ///      
        /// The path must be present to access the data.
        /// </summary>
        /// <returns>is OzP file signature valid</returns>
        public bool IsSignatureValid()
        {
            // Only a true result is cached; a false result is recomputed on every call, which
            // rereads the file.
            if (_isSignatureValid)
                return true;

            if (OzpPath == null)
                return false;

            _isSignatureValid = isSignatureValid(readPartData(OzpPath));
            return _isSignatureValid;
        }
        
        private bool _isSignatureValid = false;

        /// <summary>
        /// Verify the signer certificate against an authority.
        /// </summary>
        /// <returns>is signer certificate valid</returns>
        public bool Verify(X509Certificate2 authority, X509Certificate2Collection additionalCerts = null)
        {
            // This checks the signer certificate rather than the part signature. It passes the
            // signer certificate, the authority and the file's additional certificates to
            // OzFeatureEncryption.IsSignatureValid.
            if (additionalCerts == null)
                return OzFeatureEncryption.IsSignatureValid(Certificate, authority, AdditionalCerts);

            // The file's certificates are copied into a new collection before the caller's are
            // appended, so the cached _additionalCerts is left unchanged.
            X509Certificate2Collection certs = new X509Certificate2Collection(AdditionalCerts);
            certs.AddRange(additionalCerts);
            return OzFeatureEncryption.IsSignatureValid(Certificate, authority, certs);
        }

        /// <summary>
        /// Verify part signature
        ///      
        /// The path must be present to access the data.
        /// </summary>
        /// <param name="partDataCompressed">compressed part data</param> 
        /// <returns>is part signature valid</returns>
        private bool isSignatureValid(byte[] partDataCompressed)
        {            
            // Signature and Certificate load from the path when they have not already been set.
            return OzFeatureEncryption.IsSignatureValid(partDataCompressed, Signature, Certificate);
        }

        public override string ToString()
        {
            // Only the cached part is used here, so calling ToString never triggers a file read.
            if (_part == null)
                return "SignedPart";
            return _part.ToString();
        }
    }

}/* namespace Ozeki */
