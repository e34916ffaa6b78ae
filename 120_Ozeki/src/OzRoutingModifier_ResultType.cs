namespace Ozeki
{
    /// <summary>
    /// Outcome of a routing modifier applied to a message: let it through, drop it, or try it
    /// again later.
    /// </summary>
    public enum OzRoutingModifier_ResultType
    {
        [OzA_NiceTypeName("Accept")]
        Accept = 0,

        [OzA_NiceTypeName("Drop")]
        Drop = 1,

        [OzA_NiceTypeName("Reschedule")]
        Reschedule = 2
    }
}
