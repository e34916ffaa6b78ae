/*
 * Describes a certificate by its subject fields, validity, usage flags and PKCS#12 file, and turns
 * that description into a live X509Certificate2, or fills it from one. X509Cert runs GenerateX509
 * on its first read. GenerateX509 loads the .pfx through OzCertIO or calls the overridable
 * CreateX509, then writes the .pfx and .cer files and caches the result through setupX509. The
 * constructor that takes a certificate goes the other way, filling the settings with
 * SetPropertiesFromCert. The cached certificate is then used for netsh port binding, the current
 * user's My or Root store, and Firefox profiles through certutil.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;

namespace Ozeki
{
    /// <summary>
    /// A certificate kept by the certificate manager: its subject and usage settings, and the
    /// PKCS#12 file (AbsoluteFilePath, protected by PfxPassword) that holds it with its key.
    /// X509Cert loads the file, or creates and saves a self-signed certificate when there is none.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzCertificate", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Certificate", Plural = "Certificates")]
    [OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg", Mini16x16 = "OzCertificateConfig_SelfSigned_Mini.png")]
    public class OzCertificate : OzManagedItemWithName
    {
        /// <summary>
        /// The folder of the certificate files.
        /// </summary>
        public static string Dir
        {
            // Built from ZenbeNex.DataDir on every read. The FileName setter places files in this
            // folder, and so does SaveToFirefox.
            get { return Path.Combine(ZenbeNex.DataDir, "Certificates"); }
        }

        /// <summary>
        /// NonSerialized and not a DataMember, so the live certificate and its key are never
        /// written out. After deserialization this is null and X509Cert rebuilds it from the file.
        /// </summary>
        [NonSerialized]
        private X509Certificate2 _x509Cert;

        #region Subject

        /// <summary>
        /// Subject attributes. SetPropertiesFromCert fills each one from the matching name part of
        /// a certificate; an attribute the certificate lacks keeps its current value.
        /// </summary>
        [DataMember] public virtual string CN { get; set; } = string.Empty;
        [DataMember] public virtual string C { get; set; } = string.Empty;
        [DataMember] public virtual string O { get; set; } = string.Empty;
        [DataMember] public virtual string OU { get; set; } = string.Empty;
        [DataMember] public virtual string E { get; set; } = string.Empty;
        [DataMember] public virtual string L { get; set; } = string.Empty;
        [DataMember] public virtual string S { get; set; } = string.Empty;

        /// <summary>
        /// Subject alternative names (DNS names or IP addresses), one a line.
        /// </summary>
        [DataMember] public virtual string SAN { get; set; } = string.Empty;

        /// <summary>
        /// Set by the constructor to today and ten years on. SetPropertiesFromCert overwrites them
        /// with NotBefore and NotAfter.
        /// </summary>
        [DataMember] public virtual DateTime ValidFrom { get; set; }
        [DataMember] public virtual DateTime ValidTo { get; set; }

        [DataMember] public virtual OzCertificateUsage UsageFlags { get; set; }

        /// <summary>
        /// Overridden only to attach the list attribute with the lowest order; the value is still
        /// kept by the base class.
        /// </summary>
        [OzA_List("Name", Order = -1000)]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        [DataMember]
        [OzA_List("CA", Label = "CA")]
        public bool IsCertificateAuthority { get; set; }

        #endregion

        #region File

        /// <summary>
        /// Full path of the .pfx. When it is empty, GenerateX509 picks a name from CN or Name as it
        /// creates the certificate.
        /// </summary>
        [DataMember]
        public string AbsoluteFilePath { get; set; } = string.Empty;

        public virtual string FileName
        {
            get { return Path.GetFileName(AbsoluteFilePath ?? string.Empty); }
            // Keeps only the file name part of the value and puts it in Dir, so setting
            // "sub/web.pfx" gives Dir/web.pfx. A null value becomes an empty name, which leaves
            // AbsoluteFilePath equal to Dir.
            set { AbsoluteFilePath = Path.Combine(Dir, Path.GetFileName(value ?? string.Empty)); }
        }

        [DataMember]
        public virtual string PfxPassword { get; set; } = string.Empty;

        /// <summary>
        /// The certificate without its key (.cer beside the .pfx, written when the certificate is
        /// made), relative to the current directory, for clients that have to trust it.
        /// </summary>
        public string CerRelativePath
        {
            // Example: with current directory /app and AbsoluteFilePath
            // /app/data/Certificates/web.pfx, this gives data/Certificates/web.cer.
            get { return Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.ChangeExtension(AbsoluteFilePath ?? string.Empty, ".cer")); }
        }

        #endregion

        public OzCertificate()
        {
            // Date drops the time of day, so validity starts at local midnight. The default usage
            // flags allow both server and client authentication.
            ValidFrom = DateTime.Now.Date;
            ValidTo = ValidFrom.AddYears(10);
            UsageFlags = new OzCertificateUsage
            {
                DigitalSignature = true,
                KeyEncipherment = true,
                ServerAuth = true,
                ClientAuth = true
            };
        }

        /// <summary>
        /// Describes a certificate that exists already (e.g. one bound to a port).
        /// </summary>
        public OzCertificate(X509Certificate2 cert) : this()
        {
            // The given certificate is cached first, so X509Cert returns it instead of loading or
            // creating a file. The constructor defaults are then overwritten from it, and Name is
            // taken from CN, which may be empty.
            setupX509(cert, OzCertificateKeyStorageMode.NonPersistent);
            SetPropertiesFromCert(cert);
            Name = CN;
        }

        [IgnoreDataMember]
        public X509Certificate2 X509Cert
        {
            get
            {
                // The first read may touch the disk or create and save a new certificate. Later
                // reads return the cached one.
                if (_x509Cert == null)
                    GenerateX509();
                return _x509Cert;
            }
        }

        /// <summary>
        /// Whether the loaded certificate holds its private key (without creating one).
        /// </summary>
        [IgnoreDataMember]
        public bool PrivateKey
        {
            get { return _x509Cert != null && _x509Cert.HasPrivateKey; }
        }

        #region CREATE X509 FROM CONFIG

        /// <summary>
        /// Loads the certificate file; when it does not exist, a self-signed certificate is made
        /// from the settings and saved to the file.
        /// </summary>
        public virtual X509Certificate2 GenerateX509(OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            X509Certificate2 cert = null;
            // A file that exists but cannot be loaded, for example because of a wrong password, is
            // logged and treated as missing. The creation branch below then writes a new
            // certificate over it.
            if (!string.IsNullOrEmpty(AbsoluteFilePath) && File.Exists(AbsoluteFilePath))
            {
                try
                {
                    cert = OzCertIO.LoadPkcs12FromFile(AbsoluteFilePath, PfxPassword, keyStorageMode);
                }
                catch (Exception e)
                {
                    OzLoggerAdvanced.LogException(e, "Could not load certificate " + AbsoluteFilePath + ". ");
                }
            }

            if (cert == null)
            {
                cert = CreateX509(keyStorageMode);
                // Only when no path is set yet: the file name comes from CyneTraStrings.ToFileName
                // of CN (or of Name when CN is empty) plus ".pfx", placed in Dir by the FileName
                // setter.
                if (string.IsNullOrEmpty(AbsoluteFilePath))
                    FileName = CyneTraStrings.ToFileName(string.IsNullOrEmpty(CN) ? Name : CN) + ".pfx";
                // The .pfx holds the certificate with its key under PfxPassword. The .cer beside
                // it holds only the public certificate and is the file CerRelativePath points at.
                OzCertIO.SaveCertToFile(cert.Export(X509ContentType.Pfx, PfxPassword), AbsoluteFilePath);
                OzCertIO.SaveCertToFile(cert.Export(X509ContentType.Cert), Path.ChangeExtension(AbsoluteFilePath, ".cer"));
            }

            // Both branches end here, so _x509Cert holds the returned certificate and X509Cert
            // does not generate it again.
            setupX509(cert, keyStorageMode);
            return cert;
        }

        /// <summary>
        /// Makes a new certificate from the settings: a self-signed one here.
        /// </summary>
        protected virtual X509Certificate2 CreateX509(OzCertificateKeyStorageMode keyStorageMode)
        {
            // Subclasses override this to change how a missing certificate is made. GenerateX509
            // does the loading and saving around it.
            return OzCertGenerator.GenerateSelfSignedCert(this, PrivateKeyOption.Include, keyStorageMode);
        }

        protected void setupX509(X509Certificate2 cert, OzCertificateKeyStorageMode keyStorageMode)
        {
            // The single place that sets the cache read by X509Cert and PrivateKey.
            _x509Cert = cert;
        }

        /// <summary>
        /// Takes the subject, validity, alternative names and usage from the certificate.
        /// </summary>
        public void SetPropertiesFromCert(X509Certificate2 cert)
        {
            // A null certificate leaves every setting unchanged.
            if (cert == null)
                return;

            // Each recognised attribute type fills its matching property, and other types are
            // skipped. When an attribute appears more than once, the last one wins.
            foreach (var rdn in cert.SubjectName.EnumerateRelativeDistinguishedNames())
            {
                var value = rdn.GetSingleElementValue() ?? string.Empty;
                switch (rdn.GetSingleElementType().Value)
                {
                    case "2.5.4.3": CN = value; break;
                    case "2.5.4.6": C = value; break;
                    case "2.5.4.7": L = value; break;
                    case "2.5.4.8": S = value; break;
                    case "2.5.4.10": O = value; break;
                    case "2.5.4.11": OU = value; break;
                    case "1.2.840.113549.1.9.1": E = value; break;
                }
            }

            ValidFrom = cert.NotBefore;
            ValidTo = cert.NotAfter;

            // Only the first alternative name extension is read. DNS names come first, then IP
            // addresses, one per line, so two DNS names and one IP address give three lines.
            // Without the extension, SAN keeps its value.
            var san = cert.Extensions.OfType<X509SubjectAlternativeNameExtension>().FirstOrDefault();
            if (san != null)
                SAN = string.Join(Environment.NewLine, san.EnumerateDnsNames().Concat(san.EnumerateIPAddresses().Select(ip => ip.ToString())));

            // UsageFlags can be null, for example after deserialization, which does not run the
            // constructor, or after an explicit null assignment.
            UsageFlags ??= new OzCertificateUsage();
            var keyUsage = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            // The key usage bits are passed to ParseFromKeyUsage as a BouncyCastle KeyUsage, which
            // it reads to set the flags.
            if (keyUsage != null)
                UsageFlags.ParseFromKeyUsage(new KeyUsage((int)keyUsage.KeyUsages));

            var enhanced = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
            if (enhanced != null)
            {
                var oids = enhanced.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>().Select(o => o.Value).ToList();
                // Only these two flags come from the extended usages, and only when that extension
                // exists. An extension listing neither of them clears both flags.
                UsageFlags.ServerAuth = oids.Contains("1.3.6.1.5.5.7.3.1");
                UsageFlags.ClientAuth = oids.Contains("1.3.6.1.5.5.7.3.2");
            }

            var basic = cert.Extensions.OfType<X509BasicConstraintsExtension>().FirstOrDefault();
            // A certificate without basic constraints counts as not being an authority.
            IsCertificateAuthority = basic != null && basic.CertificateAuthority;
        }

        #endregion

        #region Port binding

        /// <summary>
        /// Binds the certificate to the endpoint for the system's HTTP server (HTTP.sys, on
        /// Windows) unless a certificate is bound there already; true when a binding exists after
        /// the call. Elsewhere there is no such binding and false is returned.
        /// </summary>
        public bool BindToEndPointIfNotBound(System.Net.IPEndPoint endPoint, Guid appId)
        {
            // netsh and HTTP.sys exist only on Windows, so elsewhere the call logs an error and
            // binds nothing.
            if (!OperatingSystem.IsWindows())
            {
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Certificates can be bound to ports on Windows only.");
                return false;
            }

            string ipport = "ipport=" + endPoint.Address + ":" + endPoint.Port;
            // The endpoint counts as already bound when netsh exits with 0 and its output contains
            // the port number as text. In that case nothing is changed.
            if (runNetsh("http show sslcert " + ipport, out string shown) == 0 && shown.Contains(endPoint.Port.ToString()))
                return true;

            // Reading X509Cert may load or create the certificate first. The binding uses its
            // thumbprint and the application GUID in braces, and it succeeds when netsh exits with
            // 0.
            return runNetsh("http add sslcert " + ipport + " certhash=" + X509Cert.Thumbprint + " appid={" + appId + "}", out _) == 0;
        }

        /// <summary>
        /// The application is named by the GUID of the type's assembly (its GuidAttribute), or by
        /// the type's GUID when the assembly has none.
        /// </summary>
        public bool BindToEndPointIfNotBound(System.Net.IPEndPoint endPoint, Type application)
        {
            var guid = application.Assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)
                .OfType<System.Runtime.InteropServices.GuidAttribute>().FirstOrDefault();
            return BindToEndPointIfNotBound(endPoint, guid != null ? new Guid(guid.Value) : application.GUID);
        }

        private static int runNetsh(string arguments, out string output)
        {
            // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // child process while this process waits.
            var psi = new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        #endregion

        #region Certificate stores

        public void SaveToMyStoreIfNotStored()
        {
            saveToStoreIfNotStored(StoreName.My);
        }

        public void SaveToRootStoreIfNotStored()
        {
            saveToStoreIfNotStored(StoreName.Root);
        }

        /// <summary>
        /// Uses the current user's store. The thumbprint lookup keeps repeated calls from adding
        /// duplicates, and because validOnly is false, expired or untrusted copies are found too.
        /// </summary>
        private void saveToStoreIfNotStored(StoreName storeName)
        {
            using (var store = new X509Store(storeName, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Reading X509Cert may create and save the certificate before it is stored.
                var cert = X509Cert;
                if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                    store.Add(cert);
            }
        }

        /// <summary>
        /// Adds the certificate, trusted, to every Firefox profile of the user with the NSS
        /// certutil tool.
        /// </summary>
        public void SaveToFirefox()
        {
            // The profile folder differs by platform: under roaming application data on Windows,
            // and under .mozilla/firefox in the home folder elsewhere.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string profilesDir = OperatingSystem.IsWindows()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles")
                : Path.Combine(home, ".mozilla", "firefox");
            if (!Directory.Exists(profilesDir))
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "No Firefox profile found in " + profilesDir);
                return;
            }

            // Written again into Dir under a name from CN, or from Name when CN is empty. This
            // path can differ from the .cer beside AbsoluteFilePath; certutil imports from this
            // file.
            string certFile = Path.Combine(Dir, CyneTraStrings.ToFileName(string.IsNullOrEmpty(CN) ? Name : CN) + ".cer");
            OzCertIO.SaveCertToFile(X509Cert.Export(X509ContentType.Cert), certFile);

            // Only folders that hold cert9.db, the NSS SQL database that the sql: prefix below
            // opens, are treated as profiles.
            foreach (var profile in Directory.GetDirectories(profilesDir).Where(d => File.Exists(Path.Combine(d, "cert9.db"))))
            {
                try
                {
                    var psi = new ProcessStartInfo("certutil")
                    {
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    };
                    // ArgumentList passes each value as its own argument, so a nickname with
                    // spaces needs no quoting. The trust string "C,," marks the certificate as a
                    // trusted authority for SSL.
                    foreach (var arg in new[] { "-A", "-n", string.IsNullOrEmpty(CN) ? Name : CN, "-t", "C,,", "-i", certFile, "-d", "sql:" + profile })
                        psi.ArgumentList.Add(arg);

                    using (var process = Process.Start(psi))
                    {
                        // Standard error is read before waiting for exit. A non-zero exit code is
                        // logged for that profile, and the loop goes on.
                        string error = process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                            OzLogger.Log(M.LogSource, LogLevel.Warning, "Could not add certificate to Firefox profile " + profile + ". " + error);
                    }
                }
                catch (Exception e)
                {
                    // When certutil cannot be run, the loop ends, so the remaining profiles are
                    // not tried.
                    OzLogger.Log(M.LogSource, LogLevel.Warning, "Could not run certutil to add certificate to Firefox. " + e.Message);
                    return;
                }
            }
        }

        #endregion

        public override string ToString()
        {
            // Falls back to CN when Name is null or empty.
            return string.IsNullOrEmpty(Name) ? CN : Name;
        }
    }
}
