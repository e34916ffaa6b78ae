/*
 * Message folders passed to FolderSize, ListFolder and EmptyFolder.
 */
namespace CyvaRix
{
    public enum Folder
    {
        Inbox,
        Outbox,
        Sent,
        Notsent,
        Unprocessed,
        Deleted,
        Schedulded,
    }
}
