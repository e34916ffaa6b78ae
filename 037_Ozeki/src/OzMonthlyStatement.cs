/*
 * Data-contract record for one month's statement of an account, adding year, month and closing
 * balance to the account fields; it also owns a lazily created, persisted store of that month's
 * transactions, keyed by account identifier and period.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Monthly statement")]
  [OzA_Icon("addbutton.svg")]
  [DataContract(Name = "OzMonthlyStatement", Namespace = "Ozeki")]
  [OzA_FormHeader(DescriptionTitle = "Monthly statement", DescriptionLabel = "These are the details of the monthly statement.")]
  public class OzMonthlyStatement : OzManagedItem
  {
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

    [DataMember]
    [OzA_List("Year")]
    [OzA_Form("Year")]
    public int Year { get; set; }

    [DataMember]
    [OzA_List("Month")]
    [OzA_Form("Month")]
    public int Month { get; set; }

    [DataMember]
    [OzA_List("Opening balance")]
    [OzA_Form("OpeningBalance")]
    public int OpeningBalance { get; set; }

    [DataMember]
    [OzA_List("Closing balance")]
    [OzA_Form("ClosingBalance")]
    public int ClosingBalance { get; set; }

    /// <summary>
    /// This field is not a data member, so it is not serialized with the statement and the store is
    /// created again on first use after deserialization.
    /// </summary>
    OzItemManager<OzTransaction> _transactions;
    OzItemManager<OzTransaction> Transactions => _transactions ?? createTransactionManager();
    OzItemManager<OzTransaction> createTransactionManager()
    {
      // AccountID and Period are read only here, on first access; changing them afterwards leaves
      // the store at its old path.
      _transactions = new OzItemManager<OzTransaction>();
      _transactions.MakePersistent("AppStore", "Account", CyneTraStrings.ToFileName(AccountID), "StatementTransactions", Period, "Transaction_");
      return _transactions;
    }

    /// <summary>
    /// Month is padded to two digits, so Year 5 and Month 3 give "5_03", while Month 11 gives
    /// "5_11".
    /// </summary>
    public string Period => Year.ToString() + "_" + Month.ToString("00");
  }
}
