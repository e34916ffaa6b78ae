/*
 * BODY item whose SetMessageSeenFlag override is empty, so that hook changes no flags.
 */
namespace Ozeki
{
    internal class OzImapFetchDataItem_Body_Peek : OzImapFetchDataItem_Body
    {
        protected override void SetMessageSeenFlag(OzMessageDeliveryTask task)
        {
        }
    }
}
