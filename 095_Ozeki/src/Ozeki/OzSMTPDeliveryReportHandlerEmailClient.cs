/*
 * Supplies the sender and recipient of SMTP delivery reports from the e-mail client's address
 * settings. When override is on, the report goes from the original message's recipient to its
 * original sender. When it is off, or the message address is not a valid e-mail, the configured
 * addresses are used, and an invalid configured address makes the call throw.
 */
using System;
using System.Net.Mail;

namespace Ozeki;

public class OzSMTPDeliveryReportHandlerEmailClient : OzSMTPDeliveryReportHandler
{
    private readonly OzConf_EmailClient_AddressFrom _addressFrom;
    private readonly OzConf_EmailClient_AddressTo _addressTo;

    public OzSMTPDeliveryReportHandlerEmailClient(OzConf_EmailClient_SMTPServerDetails smtpService,
        OzConf_EmailClient_StatusReports reportConfig, OzConf_EmailClient_AddressFrom addressFrom,
        OzConf_EmailClient_AddressTo addressTo, OzLogSource logSource) : base(smtpService, reportConfig, logSource)
    {
        _addressFrom = addressFrom;
        _addressTo = addressTo;
    }

    /// <summary>
    /// Needs the base checks to pass. A fixed address that is not overridden must also be
    /// non-empty, while an overridden side may have an empty configured address.
    /// </summary>
    protected override bool IsConfigured()
    {
        if (!base.IsConfigured())
            return false;
        if (!_addressFrom.FromEmailOverride && string.IsNullOrEmpty(_addressFrom.FromEmail))
        {
            return false;
        }

        if (!_addressTo.ToEmailOverride && string.IsNullOrEmpty(_addressTo.ToEmail))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Swaps the direction: with override on, the report's sender is the original message's
    /// ToAddress, and an invalid one falls back to the configured From address after a debug log.
    /// </summary>
    protected override MailAddress GetFromAddress(OzMessageDeliveryTask task)
    {
        if (!_addressFrom.FromEmailOverride)
            return getFromAddress();

        var from = task.Message.ToAddress;
        if (!CyneTraStrings.IsEmail2(from))
        {
            OzLogger.Log(LogSource, LogLevel.Debug,
                $"Invalid or empty recipient address was found in the message {task.Message.ID} ('{from ?? ""}'). " +
                $"It was replaced to the 'From' address configured in the e-mail client ('{_addressFrom.FromEmail}').");
            return getFromAddress();
        }

        return new MailAddress(from);
    }

    /// <summary>
    /// Throws when the configured FromEmail is not a valid e-mail. A null FromName becomes an empty
    /// display name.
    /// </summary>
    private MailAddress getFromAddress()
    {
        var from = _addressFrom.FromEmail;
        if (!CyneTraStrings.IsEmail2(from))
            throw new Exception("Invalid 'From' address. The address '" + from +
                                "' does not seem like an e-mail address.");
        return new MailAddress(from, _addressFrom.FromName ?? "");
    }

    /// <summary>
    /// With override on, the report is addressed to the original message's FromAddress. An invalid
    /// one falls back to the configured To address, which throws if it is not a valid e-mail
    /// either.
    /// </summary>
    protected override MailAddress GetToAddress(OzMessageDeliveryTask task)
    {
        if (!_addressTo.ToEmailOverride)
            return getToAddress();

        var to = task.Message.FromAddress;
        if (!CyneTraStrings.IsEmail2(to))
        {
            OzLogger.Log(LogSource, LogLevel.Debug,
                $"Invalid or empty originator address was found in the message {task.Message.ID} ('{to ?? ""}'). " +
                $"It was replaced to the 'To' address configured in the e-mail client ('{_addressTo.ToEmail}').");
            return getToAddress();
        }

        return new MailAddress(to);
    }

    private MailAddress getToAddress()
    {
        var to = _addressTo.ToEmail;
        if (!CyneTraStrings.IsEmail2(to))
            throw new Exception("Invalid 'To' address. The address '" + to +
                                "' does not seem like an e-mail address.");
        return new MailAddress(to, _addressTo.ToName ?? "");
    }
}
