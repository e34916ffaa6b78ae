/*
 * Generates RSA key pairs through a native shared library that is found under the assembly folder,
 * loaded with dlopen and bound symbol by symbol with dlsym. The constructor loads the library and
 * keeps its handle in static state shared by all instances. Each static wrapper binds its function
 * on first call, caches the delegate and turns any exception into a logged failure value. The
 * GenerateRSAKeys override runs the native steps in order: create a generator, generate to learn
 * both PEM lengths, read both PEMs into buffers of those sizes, release the generator, then
 * re-encode the keys with BouncyCastle as DER.
 */
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Ozeki
{
    public class OzRSAKeyProvider_Arm : OzRSAKeyProvider
    {
        // name of the native lib containing the RSA generator functions
        private const string RSA_NATIVE_LIB_NAME = "libOzOpenSSLWrapper.so";

        // compiled linux shared lib callback handle
        private static IntPtr _handle;
        /// <summary>
        /// Cached delegates for the native exports; each stays null until its wrapper first runs
        /// and resolves it from _handle, so the library must already be loaded by the constructor
        /// when a wrapper is first called.
        /// </summary>
        private static ReadPublicKeyPemDelegate readPublicKeyPem;
        private static ReadPrivateKeyPemDelegate readPrivateKeyPem;
        private static GenerateRSAKeysDelegate generateRSAKeys;
        private static CreateRSAGeneratorDelegate createRSAGenerator;
        private static ReleaseRSAGeneratorDelegate releaseRSAGenerator;

        /// <summary>
        /// Each construction runs the library search and dlopen again and stores the result in the
        /// shared static handle.
        /// </summary>
        public OzRSAKeyProvider_Arm()
        {
            loadNativeRSALibrary();
        }

        /// <summary>
        /// Reads the Asymetric PEM file from the memory
        /// </summary>        
        /// <param name="instance">Instance pointer of the RSA generator</param>
        /// <param name="out_buffer">Allocated output buffer for the key</param>
        /// <returns>Number of bytes read from the memory</returns>
        public static int ReadPublicKeyPem(IntPtr instance, byte[] out_buffer)
        {
            try
            {
                if (readPublicKeyPem == null)
                {
                    readPublicKeyPem = GetDelegate<ReadPublicKeyPemDelegate>("ReadPublicKeyPem");
                }

                // The native call writes into the caller's buffer, which must already be as long
                // as the length reported by GenerateRSAKeys; the override treats a result above
                // zero as success.
                return readPublicKeyPem(instance, out_buffer);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
                // -1 marks any failure here, including a lookup that produced no delegate.
                return -1;
            }
        }        

        /// <summary>
        /// Reads the Asymetric PEM file from the memory
        /// </summary>        
        /// <param name="instance">Instance pointer of the RSA generator</param>
        /// <param name="out_buffer">Allocated output buffer for the key</param>
        /// <returns>Number of bytes read from the memory</returns>
        public static int ReadPrivateKeyPem(IntPtr instance, byte[] out_buffer)
        {
            try
            {
                if (readPrivateKeyPem == null)
                {
                    readPrivateKeyPem = GetDelegate<ReadPrivateKeyPemDelegate>("ReadPrivateKeyPem");
                }

                // Same contract as ReadPublicKeyPem, applied to the private key PEM.
                return readPrivateKeyPem(instance, out_buffer);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
                return -1;
            }
        }

        /// <summary>
        /// Generates an RSA 2048 or RSA 4096 public, private key pair
        /// </summary>        
        /// <param name="instance">Instance pointer of the RSA generator</param>
        /// <param name="priv_key_len">Reference to store the private key length afert generation</param>
        /// <param name="pub_key_len">Reference to store the public key length afert generation</param>
        /// <returns>0 if the keypair generation was possible</returns>
        public static int GenerateRSAKeys(IntPtr instance, ref int priv_key_len, ref int pub_key_len)
        {
            try
            {
                if (generateRSAKeys == null)
                {
                    generateRSAKeys = GetDelegate<GenerateRSAKeysDelegate>("GenerateRSAKeys");
                }

                // 0 means success; the native side writes both PEM lengths through the refs, and
                // the override uses them to size its read buffers.
                return generateRSAKeys(instance, ref priv_key_len, ref pub_key_len);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
                return -1;
            }
        }        

        public static IntPtr CreateRSAGenerator(int key_size)
        {
            try
            {
                if (createRSAGenerator == null)
                {
                    createRSAGenerator = GetDelegate<CreateRSAGeneratorDelegate>("CreateRSAGenerator");
                }

                // key_size is passed through unchanged; IntPtr.Zero, whether returned natively or
                // after an exception, is the failure signal the override checks.
                return createRSAGenerator(key_size);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
                return IntPtr.Zero;
            }
        }

        public static void ReleaseRSAGenerator(IntPtr instance)
        {
            try
            {
                if (releaseRSAGenerator == null)
                {
                    releaseRSAGenerator = GetDelegate<ReleaseRSAGeneratorDelegate>("ReleaseRSAGenerator");
                }

                // Must run after both PEM reads, since they read from this instance's memory;
                // failures are only logged, and no value comes back.
                releaseRSAGenerator(instance);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
            }
        }

        /// <summary>
        /// Resolves an exported function of the loaded library into a delegate of type T; it
        /// returns null without calling dlsym when no handle is held, and logs an error when the
        /// symbol stays unresolved after a second lookup.
        /// </summary>
        private static T GetDelegate<T>(string funcName) where T : class
        {
            if (!CheckHandle()) return null;
            IntPtr function = dlsym(_handle, funcName);
            if (function == IntPtr.Zero)
            {
                function = dlsym(_handle, funcName);
                if (function == IntPtr.Zero)
                {
                    OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error,
                        "Cannot load symbol for " + funcName + " from " + RSA_NATIVE_LIB_NAME);
                }
            }
            // With a zero pointer this conversion throws, and the calling wrapper's catch turns
            // that into its failure value.
            return Marshal.GetDelegateForFunctionPointer(function,
                typeof(T)) as T;
        }

        #region OzRSAKeyProvider Overrides

        /// <summary>
        /// Generates the keypair itself
        /// </summary>
        public override void GenerateRSAKeys(int keysize, out byte[] privKey, out byte[] pubKey)
        {
            OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Info,
                "Generating RSA " + keysize + " bits keypair...");
            // Both outputs start null, so every early return leaves the caller with null keys.
            privKey = null;
            pubKey = null;
            IntPtr instance = CreateRSAGenerator(keysize);
            if (instance == IntPtr.Zero)
            {
                OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error,
                    "Error while creating native RSA key generator instance!");
                return;
            }

            int priv_key_len = 0;
            int pub_key_len = 0;

            // Lengths start at 0 and are filled by the native call; any result other than 0 ends
            // generation here with null keys.
            bool executionSuccess = GenerateRSAKeys(instance, ref priv_key_len, ref pub_key_len) == 0;
            if (!executionSuccess)
            {
                OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error, "Error while generating RSA keys!");
                return;
            }
            // Buffers get exactly the reported lengths; for example, a reported private length of
            // 1700 gives a 1700-byte buffer for the native read to fill.
            byte[] privPem = new byte[priv_key_len];
            byte[] pubPem = new byte[pub_key_len];

            // The && chain skips the public read once the private read has failed, and a read
            // returning 0 counts as a failure.
            executionSuccess = executionSuccess && ReadPrivateKeyPem(instance, privPem) > 0;
            executionSuccess = executionSuccess && ReadPublicKeyPem(instance, pubPem) > 0;

            if (!executionSuccess)
            {
                OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error,
                    "Error while reading RSA keys!");
            }

            // Both PEMs are now copied into managed buffers, so the native generator is no longer
            // needed.
            ReleaseRSAGenerator(instance);

            // parsing key pair from PEM, to convert from SEC to PKCS#8 format
            // DotNet 4.8 supports only PKCS#8 format
            string privKeyString = Encoding.UTF8.GetString(privPem);
            string pubKeyString = Encoding.UTF8.GetString(pubPem);
            // The private PEM comes first, followed by a newline so the two PEM blocks stay
            // separated even if the first lacks a trailing line break.
            using (var reader = new StringReader(privKeyString + "\n" + pubKeyString))
            {
                var pemReader = new Org.BouncyCastle.OpenSsl.PemReader(reader);
                // Only one object is read, so the cast needs the first (private) block to decode
                // to a full key pair, and both halves come from it.
                var asymmkey = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)pemReader.ReadObject();

                var privPkcs8 = PrivateKeyInfoFactory.CreatePrivateKeyInfo(asymmkey.Private);
                // privKey becomes the DER encoding of a PKCS#8 PrivateKeyInfo.
                privKey = privPkcs8.ToAsn1Object().GetDerEncoded();

                var pubPkcs8 = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(asymmkey.Public);
                // pubKey becomes the DER encoding of an X.509 SubjectPublicKeyInfo.
                pubKey = pubPkcs8.ToAsn1Object().GetDerEncoded();
            }

            OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Info, "RSA keypair generation finished!");
        }

        #endregion

        #region Private methods

        private void loadNativeRSALibrary()
        {
            // Find the native lib recursively in the assembly folder
            // If not found then return, there will be an exception, if you call an RSA operation, that's which are 
            // implemented in the native lib
            string rootFolder = Path.GetDirectoryName(
                Assembly.GetAssembly(GetType()).Location);
            // Matching is a case-insensitive suffix test on the full path, and if several files
            // match, the first one the recursive listing returns wins.
            string nativeLib = ZenbeNex
                .ListFilesRecursive(rootFolder)
                .FirstOrDefault(x => x.ToLowerInvariant().EndsWith(RSA_NATIVE_LIB_NAME.ToLowerInvariant()));

            if (nativeLib == null)
            {
                OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error,
                    "Cannot find native lib '" + RSA_NATIVE_LIB_NAME +
                    "' for RSA keypair generation!");
                return;
            }

            // Load the native lib with the Linux Open Dynamic Lib WRAPPER :)
            _handle = dlopen(nativeLib, OzRSAKeyProviderLinuxAndMacDllImport.RTLD_LAZY);
            // Logs the dlerror text on failure; the result is ignored, so construction still
            // succeeds and later wrapper calls fail instead.
            CheckHandle();
        }

        /// <summary>
        /// Shared guard for the constructor and GetDelegate: returns false, after logging an error
        /// with dlerror's message, when no library handle is held.
        /// </summary>
        private static bool CheckHandle()
        {
            if (_handle == IntPtr.Zero)
            {
                OzLogger.Log(OzFeatureEncryption.Instance.LogSource, LogLevel.Error,
                    "Cannot load " + RSA_NATIVE_LIB_NAME + " into memory! " + dlerror());
                return false;
            }

            return true;
        }
        #endregion

        #region External Bridges

        /// <summary>
        /// Bindings to the dynamic loader API in libdl.so; they let the wrapper library be loaded
        /// from the path found at runtime.
        /// </summary>
        [DllImport("libdl.so", EntryPoint = "dlopen", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlopen(string filename, int flags);

        [DllImport("libdl.so", EntryPoint = "dlsym", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlsym(IntPtr handle, string funcName);

        [DllImport("libdl.so", EntryPoint = "dlerror", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern string dlerror();

        /// <summary>
        /// These delegate signatures must match the native exports exactly with the Cdecl
        /// convention; byte[] parameters are marshalled as pointers to the array data, so native
        /// writes land in the managed buffers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate IntPtr CreateRSAGeneratorDelegate(int key_size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate int GenerateRSAKeysDelegate(IntPtr instance, ref int priv_key_len, ref int pub_key_len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate int ReadPrivateKeyPemDelegate(IntPtr instance, byte[] out_buffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate int ReadPublicKeyPemDelegate(IntPtr instance, byte[] out_buffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        public delegate void ReleaseRSAGeneratorDelegate(IntPtr instance);

        #endregion
    }
}
