/*
 * Data-contract record for one transaction: three dates, sender and receiver names and
 * identifiers, a type, a comment, the amount and a balance, all stored as strings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Transaction")]
  [OzA_Icon("addbutton.svg")]
  [DataContract(Name = "OzTransaction", Namespace = "Ozeki")]
  [OzA_Description("View payments")]
  [OzA_FormHeader(DescriptionTitle = "Transactions", DescriptionLabel = "Check or edit your transaction details.")]
  public class OzTransaction : OzManagedItem
  {
    /// <summary>
    /// Dates are plain strings, and no format is enforced here.
    /// </summary>
    [DataMember]
    [OzA_List("DateOfFullfillment")]
    [OzA_Form("DateOfFullfillment")]
    public string DateOfFullfillment { get; set; }

    [DataMember]
    [OzA_List("DateOfTransaction")]
    [OzA_Form("DateOfTransaction")]
    public string DateOfTransaction { get; set; }

    [DataMember]
    [OzA_List("DateOfBooking")]
    [OzA_Form("DateOfBooking")]
    public string DateOfBooking { get; set; }

    /// <summary>
    /// The list and form label SenderName differs from the property name SenderAccountName; the
    /// receiver members and Balance, labelled BalanceAfter, follow the same pattern.
    /// </summary>
    [DataMember]
    [OzA_List("SenderName")]
    [OzA_Form("SenderName")]
    public string SenderAccountName { get; set; }

    [DataMember]
    [OzA_List("SenderAccountID")]
    [OzA_Form("SenderAccountID")]
    public string SenderAccountID { get; set; }

    [DataMember]
    [OzA_List("ReceiverName")]
    [OzA_Form("ReceiverName")]
    public string ReceiverAccountName { get; set; }

    [DataMember]
    [OzA_List("ReceiverAccountID")]
    [OzA_Form("ReceiverAccountID")]
    public string ReceiverAccountID { get; set; }

    [DataMember]
    [OzA_List("TransactionType")]
    [OzA_Form("TransactionType")]
    public string TransactionType { get; set; }

    /// <summary>
    /// Comment and Amount each use their own list
    /// and form labels.
    /// </summary>
    [DataMember]
    [OzA_List("Comment")]
    [OzA_Form("Comment")]
    public string Comment { get; set; }

    /// <summary>
    /// Amount and Balance are strings, so any arithmetic on them needs parsing by the caller, and
    /// text that is not a number is stored as given.
    /// </summary>
    [DataMember]
    [OzA_List("Amount")]
    [OzA_Form("Amount")]
    public string Amount { get; set; }

    [DataMember]
    [OzA_List("BalanceAfter")]
    [OzA_Form("BalanceAfter")]
    public string Balance { get; set; }
  }
}
