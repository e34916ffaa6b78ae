namespace Ozeki;

/// <summary>
/// The ProcResult enumeration defines the possible results of a buffer action.
/// </summary>
public enum OzProcResult : byte {

    /// <summary>
    /// Successful operation.
    /// </summary>
    [OzA_NiceTypeName("Successful")] Successful,

    /// <summary>
    /// Rejected 
    /// </summary>
    [OzA_NiceTypeName("Rejected")] Rejected,

    /// <summary>
    /// Pending
    /// </summary>
    [OzA_NiceTypeName("Pending")] Pending

}
