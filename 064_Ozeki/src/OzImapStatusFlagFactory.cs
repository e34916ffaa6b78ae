/*
 * Maps a STATUS item name, in any case, to a new flag object: messages, recent, uidnext or unseen.
 * Any other name, including an empty one, gives null, and the caller skips it.
 */
namespace Ozeki
{
    using System;

    internal class OzImapStatusFlagFactory
    {
        public static OzImapStatusFlag Create(string flagName)
        {
            OzImapStatusFlag flag;
            string str = flagName.ToLowerInvariant();
            if (str == null)
            {
                return null;
            }
            if (!(str == "messages"))
            {
                if (str == "recent")
                {
                    return new OzImapStatusFlag_Recent();
                }
                if (str == "uidnext")
                {
                    return new OzImapStatusFlag_UidNext();
                }
                if (str == "unseen")
                {
                    return new OzImapStatusFlag_Unseen();
                }
                return null;
            }
            flag = new OzImapStatusFlag_Messages();
            return flag;
        }
    }
}
