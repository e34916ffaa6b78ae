/*
 * Sets up a certificate that will be created from what the user enters in a form. Every overridden
 * property except FileName simply forwards to the OzCertificate base. Each one adds attributes
 * that place it on the General or Advanced tab of the generated form, and CN, FileName and
 * PfxPassword also get not-empty validators. FileName has its own logic: it forces a .pfx name
 * inside Dir and stores the result in AbsoluteFilePath. UsageFlags carries DataMember here, so the
 * usage flags are serialized with this type's data contract.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzCertificateEdited", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Certificate details", ShortName = "Create")]
	[OzA_FormHeader(DescriptionLabel = "Please provide the details for your certificate.")]
	[OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg", Mini16x16 = "OzCertificateConfig_SelfSigned_TypeIcon.svg")]
	public class OzCertificateEdited:OzCertificate
    {
		public const string TypeIcon_Big = "OzCertificateConfig_SelfSigned_TypeIcon.svg";
		public const string TypeIcon_Mini = "OzCertificateConfig_SelfSigned_Mini.png";
		#region CONFIG

		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("CN", Type = typeof(OzGPC_TextBox), Label = "Common Name (CN)", Description = "Please provide the details of this certificate. The common name (CN) field, is the most important field. It is used as the main label to identify this certificate.", Popup = "e.g. my test cert or, www.mydomain.com", TabPage = "General", GroupBox = "Certificate settings")]
		[OzA_Details_ControlTable(name: "CN", Section = "Certificate properties")]
		override public string CN {
			get { return base.CN ; }
			set { base.CN = value ; }
		}

		/// <summary>
		/// The country code combo box returns the selected enum as its name string, so the value
		/// fits this string property.
		/// </summary>
		[OzA_Form("C", Label ="Country code (C)", Type = typeof(OzGPC_ComboBox_CountryCodes), CSSStyle =  "width:200px", Popup = "Put your country code here. If you live in Hungary, you should put HU into this field.", TabPage = "General", GroupBox = "Certificate settings")]
		public override string C {
			get { return base.C ; }
			set { base.C = value ; }
		}

		[OzA_Form("O", Type = typeof(OzGPC_TextBox), Label = "Organization (O)", Popup = "Put the name of your company or organization into this field. e.g.: My Company Ltd.",TabPage = "General", GroupBox = "Certificate settings")]
		public override string O {
			get { return base.O ; }
			set { base.O = value ; }
		}

		[OzA_Form("OU", Type = typeof(OzGPC_TextBox), Label = "Organizational Unit (OU)", Popup = "Put the name of your organization unit into this field. e.g.: Technical support department.", TabPage = "General", GroupBox = "Certificate settings")]
		public override string OU {
			get { return base.OU ; }
			set { base.OU = value ; }
		}

		[OzA_Form("E", Type = typeof(OzGPC_TextBox), Label = "E-mail (E)", Popup = "e.g. myemail@address.com", TabPage = "General", GroupBox = "Certificate settings")]
		public override string E {
			get { return base.E ; }
			set { base.E = value ; }
		}

		[OzA_Form("L", Type = typeof(OzGPC_TextBox), Label = "City (L)", Popup = "e.g. Budapest", TabPage = "General", GroupBox = "Certificate settings")]
		public override string L {
			get { return base.L ; }
			set { base.L = value ; }
		}

		[OzA_Form("S", Type = typeof(OzGPC_TextBox), Label = "State (S)", Popup = "e.g. Pest", TabPage = "General", GroupBox = "Certificate settings")]
		public override string S {
			get { return base.S ; }
			set { base.S = value ; }
		}

		/// <summary>
		/// Stored as one string, with the form asking for one entry per line; the example mixes
		/// host names with an IP address.
		/// </summary>
		[OzA_Form("SAN", Type = typeof(OzGPC_TextArea), Label = "Subject Alternative Names (SAN)", LabelPosition = OzA.LabelPosition.Above, Popup = "Put entries on separate lines", Below = "e.g.:<BR>www.mydomain.example<BR>mydomain.example<BR>127.0.0.1", TabPage = "Advanced", GroupBox = "Multi-Domain")]
		public override string SAN {
			get { return base.SAN ; }
			set { base.SAN = value ; }
		}

		[OzA_Form("ValidFrom", Type = typeof(OzGPC_DateTimePicker), Label = "Valid from", TabPage = "General", GroupBox = "Certificate settings")]
		public override DateTime ValidFrom {
			get { return base.ValidFrom ; }
			set { base.ValidFrom = value ; }
		}

		[OzA_Form("ValidTo", Type = typeof(OzGPC_DateTimePicker), Label = "Valid to", TabPage = "General", GroupBox = "Certificate settings")]
		public override DateTime ValidTo {
			get { return base.ValidTo ; }
			set { base.ValidTo = value ; }
		}

		/// <summary>
		/// The value is an OzCertificateUsage, which renders its own check boxes as a partial form
		/// inside the Usage group.
		/// </summary>
		[OzA_Form("Usage", TabPage = "General", GroupBox = "Usage", TabpageMode =  OzA_Form.DisplayMode.ReadonlyContent)]
		[DataMember]
		public override OzCertificateUsage UsageFlags {
			get { return base.UsageFlags  ; }
			set { base.UsageFlags = value ; }
		}

		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("FileName", Type = typeof(OzGPC_TextBox), Label = "File name",After = ".pfx", TabPage = "General", GroupBox = "Certificate file", Order = 800, 
			Description = "Please provider a file name to store your certificate file.", Popup = "This should be a file name with extension .pfx, which represents a PKCS#12 file. If you leave this field empty, the certfificate common name (CN) will be used.")]
		public override string FileName {
			// Removes any extension from the stored name and appends .pfx, so a stored name of
			// mycert.p12 reads back as mycert.pfx.
			get { return Path.GetFileNameWithoutExtension(base.FileName)+".pfx" ; }
			set {
				// Drops both the directory and the extension of the input: C:\temp\my.cert.p12
				// gives my.cert, and then my.cert.pfx.
				var name = Path.GetFileNameWithoutExtension(value);
				var fname = name + ".pfx";
				fname = Path.Combine(fname);
				// Only the absolute path is written, so the file always lands in Dir, whatever
				// directory the user typed.
				this.AbsoluteFilePath = CyneTraStrings.PathCombine(Dir, fname) ;
			}
		}

		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", TabPage = "General", GroupBox = "Certificate file", Order = 801, 
			Description = "Please provide an encryption password for your certificate file.", Popup = "If you leave this field empty, the certificate will not be encrypted", CSSLabel = "text-align: left;")]
		public override string PfxPassword {
			get { return base.PfxPassword ; }
			set { base.PfxPassword = value ; }
		}

		#endregion CONFIG

		/// <summary>
		/// Leaves every setting at the base class defaults.
		/// </summary>
		public OzCertificateEdited():base()
		{
		}

		public OzCertificateEdited(string cn) :base()
		{
			// The same string becomes both the subject common name and the Name of the config
			// item.
			CN  = cn ;
			Name = cn;
		}


	
	}
}
