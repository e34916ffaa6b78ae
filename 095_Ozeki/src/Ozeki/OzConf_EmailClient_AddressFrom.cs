/*
 * Holds the default sender name and e-mail, and the switch that lets a message's own sender
 * replace them in OzC_EmailClient and in delivery reports.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzConf_EmailClient_AddressFrom", Namespace = "Ozeki")]
public class OzConf_EmailClient_AddressFrom : OzManagedItem
{
    [DataMember]
    [OzA_Form("FromName",
        Label = "From name",
        GroupBox = "From",
        TabPage = "General",
        Order = -10,
        Description = "Please provide the default sender address.")]
    public virtual string FromName { get; set; }

    [DataMember]
    [OzA_Validator(typeof(OzValidator_EmailAddress))]
    [OzA_List("FromEmail", Type = typeof(OzGPC_MailTo))]
    [OzA_Form("FromEmail",
        Type = typeof(OzGPC_EmailBox),
        Label = "From e-mail",
        GroupBox = "From",
        TabPage = "General",
        Order = -9,
        Popup = "This address will be used if no from field is definied in the message.")]
    public virtual string FromEmail { get; set; }

    /// <summary>
    /// When true, OzC_EmailClient prefers the message's From tag or FromAddress. The delivery
    /// report handler uses the original message's ToAddress as the sender instead. Both fall back
    /// to FromEmail when the message's address is not a valid e-mail.
    /// </summary>
    [DataMember]
    [OzA_Form("FromEmailOverride",
        Label = "",
        GroupBox = "From",
        TabPage = "General",
        After = "Use sender address in message",
        Popup =
            "If this checkbox is enabled, the sender address in the message will be used instead of the value provided here. If there is no sender address in the message the values provided above will be used.")]
    public virtual bool FromEmailOverride { get; set; }
}
