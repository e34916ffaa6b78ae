/*
 * Loads the X509 certificate configured as an uploaded .pfx file and password, for use in signing
 * messages. Reading Certificate loads it the first time and caches the result, resolving a
 * relative path against ZenbeNex.DataDir before opening the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ozeki {
	[OzA_Icon("OzIcon_business_and_people/041-security-1.svg")]
	[OzA_FormHeader(DescriptionTitle="Certificate", DescriptionLabel="Please upload your certificate. Certificates are used to create signatures for messages you send.")]
	[OzA_NiceTypeName("Certificate")]
	[DataContract(Name="OzConf_Certificate", Namespace="Ozeki")]
	public class OzConf_Certificate: OzManagedItemWithName {

		[DataMember]
		[OzA_Form("Certificate", Label="Certificate (.pfx)", Description="This is where you can upload an X509 certifice in pfx format. This certificate is neccessary for signatures, it is used by the remote party to verify you.", GroupBox="Certificate", TabPage="General", LabelPosition=OzA.LabelPosition.Above, Order=150, Type=typeof(OzGPC_UploaderCertificate))]
		public string CertificatePath {get; set;} = null;
		[DataMember]
		[OzA_Form("CertificatePassword", Label="Password", After="(optional)", GroupBox="Certificate", TabPage="General", Order=160, Type=typeof(OzGPC_PasswordBox))]
		public string CertificatePassword {get; set;} = null;

		/// <summary>
		/// Holds the loaded certificate. It stays null while no certificate could be loaded, so
		/// each read of Certificate tries to load it again until one succeeds.
		/// </summary>
		private OzCertificate _certificate = null;
		public OzCertificate Certificate {
			get {
				if (_certificate == null) _certificate = setupCertificate();
				return _certificate;
			}
		}

		OzCertificate setupCertificate() {
			return loadCert();
		}

		OzCertificate loadCert() {
			string pfxPath = this.CertificatePath;
			if (string.IsNullOrEmpty(pfxPath))  {
				return null;
			}
			string p;
			// A path that does not exist as given and does not already start with DataDir is taken
			// as relative to DataDir. For example, "cert.pfx" becomes DataDir combined with
			// "cert.pfx".
			if (!File.Exists(pfxPath) && !pfxPath.StartsWith(ZenbeNex.DataDir)) {
				p = CyneTraStrings.PathCombine(ZenbeNex.DataDir, pfxPath);
			} else {
				p = pfxPath;
			}

			// A missing file yields null and no exception, so callers must handle a null
			// Certificate.
			if (!File.Exists(p)) {
				return null;
			}
			OzCertificate cert;
			// The boolean result of the load is ignored. The caller gets whatever the out
			// parameter holds. The key is loaded with Ephemeral storage mode.
			OzCertIO.TryLoadOzCertFromPkcs12File(p,this.CertificatePassword,out cert,OzCertificateKeyStorageMode.Ephemeral);
			return cert;
		}
	}

}
