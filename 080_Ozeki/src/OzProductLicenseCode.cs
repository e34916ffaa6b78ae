using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  /// License code of a software. To see the steps of using a code please read the documentation.
  /// </summary>
  [OzA_SQLTable("ozproductlicensecode")]
  [OzA_NiceTypeName("License Code", ShortName = "License")]
  [DataContract(Name = "OzProductLicenseCode", Namespace = "Ozeki")]
  public class OzProductLicenseCode : OzManagedItem
  {
    /// <summary>
    /// Gets or sets the ProductName of the License Code.
    /// </summary>
    [DataMember]
    [OzA_SQLColumn("productname", DataType = OzDataType.Varchar255)]
    [OzA_List("Product name")]
    public string ProductName { get; set; }

    /// <summary>
    /// Gets or sets the ProductTitle of the License Code.
    /// </summary>
    [DataMember]
    [OzA_SQLColumn("producttitle", DataType = OzDataType.Varchar255)]
    [OzA_List("Product title")]
    public string ProductTitle { get; set; }

    /// <summary>
    /// Gets or sets the CreateDate of the License Code.
    /// </summary>
    [DataMember]
    [OzA_List("Create Date")]
    [OzA_SQLColumn("createdate", DataType = OzDataType.DateTime)]
    [OzA_Order(Direction = OzOrderDirection.Descending)]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// The value of the license key or activation code in string format. Do not edit this value.
    /// </summary>
    [DataMember]
    [OzA_List("License code")]
    [OzA_SQLColumn("licensecode", DataType = OzDataType.Text)]
    public string LicenseCode { get; set; }

    /// <summary>
    /// The identifier of the issuer of the license key.
    /// </summary>
    [DataMember]
    [OzA_List("Issued by")]
    [OzA_SQLColumn("issuedby", DataType = OzDataType.Text)]
    public string IssuedBy { get; set; }

    /// <summary>
    /// The signature of license code signed by private key.
    /// </summary>
    [DataMember]
    [OzA_SQLColumn("signatureofissuer", DataType = OzDataType.Text)]
    public string SignatureOfLicenseCode { get; set; }

    /// <summary>
    /// The identifier of the system, the license key was made for.
    /// </summary>
    [DataMember]
    [OzA_List("Issued to")]
    [OzA_SQLColumn("issuedto", DataType = OzDataType.Text)]
    public string IssuedTo { get; set; }

    /// <summary>
    /// The value of the activation code. Do not edit the value. If you do this, it invalidates the license key. Only generate a new activation code for the modified license key using the license generator.
    /// </summary>
    [DataMember]
    [OzA_List("Activation code")]
    [OzA_SQLColumn("activationcode", DataType = OzDataType.Text)]
    public string ActivationCode { get; set; }

    /// <summary>
    /// The signature of activation code signed by private key.
    /// </summary>
    [DataMember]
    [OzA_SQLColumn("signatureofactivationcode", DataType = OzDataType.Text)]
    public string SignatureOfActivationCode { get; set; }

    public OzProductLicenseCode() : base()
    {
      this.CreateDate = OzDateTime.Now;
    }

    /// <summary>
    /// Makes the license compact to embed into forms.
    /// </summary>
    public override string ToString()
    {
      return LicenseCode;
    }
  }
}
