/*
 * Data-contract record for a customer account: owner, name, identifier, currency and dates are
 * held as strings, with integer opening and current balances.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Customer account")]
  [OzA_Icon("addbutton.svg")]
  [DataContract(Name = "OzCustomerAccount", Namespace = "Ozeki")]
  [OzA_FormHeader(DescriptionTitle = "Monthly statement", DescriptionLabel = "These are the details of the customer account.")]
  public class OzCustomerAccount : OzManagedItem
  {
    /// <summary>
    /// These first five members are serialized but carry no list or form attribute, unlike the
    /// dates, closed flag and balances below.
    /// </summary>
    [DataMember]
    public string AccountOwner { get; set; }

    [DataMember]
    public string AccountName { get; set; }

    [DataMember]
    public string AccountID { get; set; }

    [DataMember]
    public string Currency { get; set; }

    [DataMember]
    public string CreateDate { get; set; }

    [DataMember]
    [OzA_List("Open date")]
    [OzA_Form("OpenDate")]
    public string OpenDate { get; set; }

    [DataMember]
    [OzA_List("Close date")]
    [OzA_Form("CloseDate")]
    public string CloseDate { get; set; }
    
    [DataMember]
    [OzA_Form("CloseDate")]
    public bool IsClosed { get; set; }

    /// <summary>
    /// Both balances are int, not decimal, so they hold whole values only.
    /// </summary>
    [DataMember]
    [OzA_List("Opening balance")]
    [OzA_Form("OpeningBalance")]
    public int OpeningBalance { get; set; }

    [DataMember]
    [OzA_List("Current balance")]
    [OzA_Form("CurrentBalance")]
    public int CurrentBalance { get; set; }
  }
}
