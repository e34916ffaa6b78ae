namespace Ozeki
{
    /// <summary>
    /// BODY.PEEK gives the same output as BODY but leaves the Seen tag untouched.
    /// </summary>
    internal class OzImapFetchDataItem_Body_Peek : OzImapFetchDataItem_Body
    {
        protected override void SetMessageSeenFlag(OzMessageDeliveryTask task)
        {
            // Do nothing, this is what differenciates this from the normal BODY data item.
        }
    }
}
