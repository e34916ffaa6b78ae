/*
 * Outcome of a forward request, derived from the reported status code.
 */
namespace dorlaNex
{
    public enum RequestStatus
    {
        Ok,
        Error
    }
}
