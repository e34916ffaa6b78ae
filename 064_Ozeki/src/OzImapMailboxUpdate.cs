/*
 * Pairs a kind of mailbox change (add, update or delete) with the task it affects, and gives a
 * one-line text form of the pair for logs.
 */
using System;

namespace Ozeki
{
    class OzImapMailboxUpdate
    {
        public readonly UpdateType MyUpdateType;
        public readonly OzMessageDeliveryTask Task;

        public OzImapMailboxUpdate(UpdateType updateType, OzMessageDeliveryTask task)
        {
            MyUpdateType = updateType;
            Task = task;
        }

        public override String ToString()
        {
            return "Type: " + MyUpdateType + ", Task: " + Task;
        }

        public enum UpdateType
        {
            ADD = 0,
            UPDATE = 1,
            DELETE = 2
        }
    }
}
