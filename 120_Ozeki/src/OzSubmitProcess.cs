namespace Ozeki
{
    /// <summary>
    /// Processes one delivery event of a message task and tells how it went.
    /// </summary>
    public delegate OzProcResult OzSubmitProcess(OzMessageDeliveryTask task);
}
