namespace Ozeki
{
    /// <summary>
    /// What a routing rule does with a matching message: Move forwards it and ends routing, Copy
    /// forwards a copy and lets routing go on, Drop deletes it unsent.
    /// </summary>
    public enum OzRoutingAction
    {
        [OzA_NiceTypeName("Move")]
        Move = 0,

        [OzA_NiceTypeName("Copy")]
        Copy = 1,

        [OzA_NiceTypeName("Drop")]
        Drop = 2
    }
}
