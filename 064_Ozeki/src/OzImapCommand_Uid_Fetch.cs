/*
 * FETCH variant that resolves messages by UID and makes every reply carry the UID.
 */
namespace Ozeki
{
    using System.Collections.Generic;
    using System.Linq;

    internal class OzImapCommand_Uid_Fetch : OzImapCommand_Fetch
    {
        protected override OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return base.GetMessagesByUid(sequenceSet);
        }

        protected override bool TryGetDataItems(string arguments, out List<OzImapFetchDataItem> fetchDataItems)
        {
            if (!base.TryGetDataItems(arguments, out fetchDataItems))
            {
                return false;
            }
            // A UID item is appended only when the base parse gave none. For example, "(FLAGS)"
            // becomes FLAGS plus UID, while "(UID FLAGS)" is left as it is.
            if (fetchDataItems.FirstOrDefault<OzImapFetchDataItem>(x => x is OzImapFetchDataItem_Uid) == null)
            {
                fetchDataItems.Add(new OzImapFetchDataItem_Uid());
            }
            return true;
        }
    }
}
