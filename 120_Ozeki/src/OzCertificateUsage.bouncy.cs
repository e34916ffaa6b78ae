/*
 * Holds a certificate's key usage and extended key usage choices as separate booleans shown as
 * check boxes. It converts them to and from the BouncyCastle KeyUsage and ExtendedKeyUsage
 * structures. ParseToKeyUsage and ParseFromKeyUsage map nine flags onto KeyUsage bits. ServerAuth
 * and ClientAuth travel only through the extended key usage methods. All flags start false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Org.BouncyCastle.Asn1.X509;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzCertificateUsage", Namespace = "Ozeki")]
	
	[OzA_Form("CertificateUsage", Type = typeof(OzGPC_PartialFormConfig), Label = "Key usage")]
	public class OzCertificateUsage
	{
		public OzCertificateUsage()
		{
		    EncipherOnly = false;
		    CrlSign = false;
		    KeyCertSign = false;
		    KeyAgreement = false;
		    DataEncipherment = false;
		    KeyEncipherment = false;
		    NonRepudiation = false;
		    DigitalSignature = false;
		    DecipherOnly = false;
		    ServerAuth = false;
		    ClientAuth = false;
		}

	    [DataMember]
	    [OzA_Form("EncipherOnlyCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for encryption only.", After = "Encipher only")]
	    public bool EncipherOnly { get; set; }

		[DataMember]
		[OzA_Form("KeyCertSignCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used to sign certificates.", After = "Sign certificates")]
	    public bool KeyCertSign { get; set; }

		[DataMember]
		[OzA_Form("CrlSignCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used to sign a certificate revocation list (CRL).", After = "Sign certificate revocation lists")]
	    public bool CrlSign { get; set; }

		[DataMember]
		[OzA_Form("KeyAgreementCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used to determine key agreement, such as a key created using the Diffie-Hellman key agreement algorithm.", After = "Key agreement")]
	    public bool KeyAgreement { get; set; }

		[DataMember]
		[OzA_Form("DataEnciphermentCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for data encryption.", After = "Data encryption")]
	    public bool DataEncipherment { get; set; }

		[DataMember]
		[OzA_Form("KeyEnciphermentCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for key encryption.", After = "Key encryption")]
	    public bool KeyEncipherment { get; set; }

		[DataMember]
		[OzA_Form("NonRepudiationCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for authentication.", After = "Non repudiation")]
	    public bool NonRepudiation { get; set; }

		[DataMember]
		[OzA_Form("DigitalSignatureCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used as a digital signature.", After = "Digital signature")]
	    public bool DigitalSignature { get; set; }

		/// <summary>
		/// Maps to KeyUsage.DecipherOnly, which is 1 &lt;&lt; 15, the only flag outside the low
		/// byte.
		/// </summary>
		[DataMember]
		[OzA_Form("DecipherOnlyCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for decryption only.", After = "DecipherOnly")]
	    public bool DecipherOnly { get; set; }

		//Key Usage Extended

		[DataMember]
		[OzA_Form("ServerAuthCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for TLS Web Server Authentication.", After = "TLS Web Server Authentication")]
	    public bool ServerAuth { get; set; }

		[DataMember]
		[OzA_Form("ClientAuthCb", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), Popup = "The key can be used for TLS Web Client Authentication.",After = "TLS Web Client Authentication")]
	    public bool ClientAuth { get; set; }

	    /// <summary>
	    /// Describes only the nine KeyUsage flags; ServerAuth and ClientAuth never appear in this
	    /// text.
	    /// </summary>
	    public override string ToString()
	    {
		    return ParseToKeyUsage().ToString();
	    }

	    /// <summary>
	    /// ORs the constant of each selected flag into one integer. With DigitalSignature (128) and
	    /// KeyEncipherment (32) set the value is 160, and with nothing selected it is 0.
	    /// </summary>
	    public KeyUsage ParseToKeyUsage()
	    {
		    var usage = 0;
            if (DigitalSignature) usage |= KeyUsage.DigitalSignature;
            if (NonRepudiation) usage |= KeyUsage.NonRepudiation;
            if (KeyEncipherment) usage |= KeyUsage.KeyEncipherment;
            if (DataEncipherment) usage |= KeyUsage.DataEncipherment;
            if (KeyAgreement) usage |= KeyUsage.KeyAgreement;
            if (KeyCertSign) usage |= KeyUsage.KeyCertSign;
            if (CrlSign) usage |= KeyUsage.CrlSign;
            if (EncipherOnly) usage |= KeyUsage.EncipherOnly;
            if (DecipherOnly) usage |= KeyUsage.DecipherOnly;
            return new KeyUsage(usage);
	    }
	    /// <summary>
	    /// Tests each bit of IntValue, reversing ParseToKeyUsage. All nine flags are overwritten,
	    /// so any flag absent from keyUsage becomes false, while ServerAuth and ClientAuth stay
	    /// untouched. A value of 160 sets only DigitalSignature and KeyEncipherment.
	    /// </summary>
	    public void ParseFromKeyUsage(KeyUsage keyUsage)
	    {
		    var usage = keyUsage.IntValue;
		    this.DigitalSignature = (usage & KeyUsage.DigitalSignature) > 0;
		    NonRepudiation = (usage & KeyUsage.NonRepudiation) > 0;
		    KeyEncipherment = (usage & KeyUsage.KeyEncipherment) > 0;
		    DataEncipherment = (usage & KeyUsage.DataEncipherment) > 0;
		    KeyAgreement = (usage & KeyUsage.KeyAgreement) > 0;
		    KeyCertSign = (usage & KeyUsage.KeyCertSign) > 0;
		    CrlSign = (usage & KeyUsage.CrlSign) > 0;
		    EncipherOnly = (usage & KeyUsage.EncipherOnly) > 0;
		    DecipherOnly = (usage & KeyUsage.DecipherOnly) > 0;
	    }

	    /// <summary>
	    /// Returns null when neither ServerAuth nor ClientAuth is selected, so callers must handle
	    /// a missing extension. Otherwise the server purpose is added first, then the client
	    /// purpose.
	    /// </summary>
	    public ExtendedKeyUsage ParseToExtendedKeyUsage()
	    {
		    List<KeyPurposeID> purposes = new List<KeyPurposeID>();
		    if (ServerAuth)
		    {
			    purposes.Add(KeyPurposeID.IdKPServerAuth);
		    }
		    if (ClientAuth)
		    {
			    purposes.Add(KeyPurposeID.IdKPClientAuth);
		    }
		    if(purposes.Count<=0)
			    return null;
		    return new ExtendedKeyUsage(purposes);
	}
	    public void ParseFromExtendedKeyUsage(ExtendedKeyUsage extendedKeyUsage)
	    {
		    // A null extension leaves ServerAuth and ClientAuth at their current values instead of
		    // clearing them.
		    if (extendedKeyUsage == null)
		    {
			    return;
		    }
		    // Each flag is set true or false from the extension, so a purpose missing from it is
		    // cleared.
		    ServerAuth = extendedKeyUsage.HasKeyPurposeId(KeyPurposeID.IdKPServerAuth);
		    ClientAuth = extendedKeyUsage.HasKeyPurposeId(KeyPurposeID.IdKPClientAuth);
	    }


    }
}
