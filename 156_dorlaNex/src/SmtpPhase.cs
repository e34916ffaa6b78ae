/*
 * Sending dialogue steps; their declaration order is the order in which phases advance.
 */
namespace dorlaNex
{
    internal enum SmtpPhase
    {
        Ehlo,
        Mail,
        Rcpt,
        Data,
        DataTransfer,
        Quit,
        Done
    }
}
