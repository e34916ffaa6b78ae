/*
 * Names the message folders; Inbox is first, so it is the default value.
 */
namespace Ozeki.HttpApiV2.Models
{
    public enum OzMessageFolder
    {
        Inbox,
        Outbox,
        Postponed,
        Sent,
        NotSent,
        Deleted
    }
}
