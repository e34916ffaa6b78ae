/*
 * Represents a certificate supplied as an uploaded PKCS#12 file kept under Dir. The FileName
 * setter keeps only the file-name part of the upload and turns it into AbsoluteFilePath.
 * GenerateX509 loads that file with PfxPassword and falls back to a newly generated self-signed
 * certificate when no certificate is obtained. It then sets up the certificate and copies its
 * fields back into this config.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Pkcs;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzCertificateUploaded", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Upload")]
	[OzA_FormHeader(DescriptionLabel = "If you have a certificate, you can upload it below.")]
	[OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg", Mini16x16 = "OzCertificateConfig_SelfSigned_Mini.png")]
	public class OzCertificateUploaded : OzCertificate
    {
		#region CONFIG

		[DataMember]
		[OzA_Form("Upload", Label = "Certificate", Description = "Upload an X509 SSL certificate in .pfx format.", Type = typeof(OzGPC_UploaderCertificate),
		   	GroupBox = "Certificate upload", TabPage = "General", Popup= "The .pfx format is often saves with the .p12 extension. pfx and p12 is the same. Both represent the PKCS #12 archive file format for storing many cryptography objects."  , LabelPosition = OzA.LabelPosition.Above)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		public override string FileName {
			get { return base.FileName ; }
			set {
				// Unlike the created-certificate type, this keeps the extension: C:\x\site.p12
				// becomes site.p12 under Dir.
				var fname = Path.GetFileName(value);
				this.AbsoluteFilePath = CyneTraStrings.PathCombine(Dir, fname) ;
			}
		}

		[OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", TabPage = "General", GroupBox = "Certificate upload", Order = 801, Popup = "If your certificate is protected by a password, please provide the password here.", CSSLabel = "text-align: left;")]
		public override string PfxPassword {
			get { return base.PfxPassword  ; }
			set { base.PfxPassword = value; }
		}

		/// <summary>
		/// Declared without override, so it hides the base S instead of overriding it; either way
		/// it reads and writes base.S.
		/// </summary>
		public string S {
			get { return base.S ; }
			set { base.S = value; }
		}

		#endregion CONFIG

		public OzCertificateUploaded() :base()
		{
			// The FileName assignment goes through the setter above, so AbsoluteFilePath is built
			// from Dir and an empty name.
			PfxPassword = String.Empty;
			FileName = String.Empty;
		}


		#region CREATE X509 FROM CONFIG


		/// <summary>
		/// Creates the x509 Cert based on the config. It loads the file; if it cannot be loaded, a self-signed certificate is generated instead.
		/// </summary>
		/// <returns></returns>
		public override X509Certificate2 GenerateX509(OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
		{
			X509Certificate2 cert = null;
			// A load exception is logged and swallowed, so a missing or unreadable file or a wrong
			// password ends in the self-signed fallback instead of an error.
			try
			{
				cert = OzCertIO.LoadPkcs12FromFile(AbsoluteFilePath, PfxPassword, keyStorageMode);
			}
			catch (Exception e)
			{
				OzLoggerAdvanced.LogException(e, "An error occured while loading certificate.");
			}
			if (cert == null)
			{
				// The fallback is built from this config's own fields and includes the private
				// key.
				cert = OzCertGenerator.GenerateSelfSignedCert(this, PrivateKeyOption.Include);
			}
			setupX509(cert, keyStorageMode);
			SetPropertiesFromCert(X509Cert);
			return cert;
		}

		#endregion CREATE X509 FROM CONFIG

	}
}
