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
    [OzA_NiceTypeName("Pending")] Pending,

    // The names below are the results the callers of the different parts test for.
    [OzA_NiceTypeName("Success")] Success,
    [OzA_NiceTypeName("Processed")] Processed,
    [OzA_NiceTypeName("Ignored")] Ignored,
    [OzA_NiceTypeName("FAIL")] FAIL,
    [OzA_NiceTypeName("Failed")] Failed,
    [OzA_NiceTypeName("RemoteProcessing")] RemoteProcessing,
    [OzA_NiceTypeName("Error")] Error,
    [OzA_NiceTypeName("ERROR_UNKNOWN_COMMAND")] ERROR_UNKNOWN_COMMAND,
    [OzA_NiceTypeName("Done")] Done,
    [OzA_NiceTypeName("Unknown")] Unknown,
    [OzA_NiceTypeName("Submitted")] Submitted,
    [OzA_NiceTypeName("DoneAsync")] DoneAsync,
    [OzA_NiceTypeName("Decision")] Decision,
    [OzA_NiceTypeName("Accepted")] Accepted,

    // The message handlers' other names for "handled" and "not handled": one value each, so a
    // caller that tests a handler's result matches whichever name the handler returns.
    [OzA_NiceTypeName("OK")] OK = Processed,
    [OzA_NiceTypeName("PROCESS")] PROCESS = Processed,
    [OzA_NiceTypeName("MessageHandled")] MessageHandled = Processed,
    [OzA_NiceTypeName("NOPROCESS")] NOPROCESS = Ignored,
    [OzA_NiceTypeName("MessageNotHandled")] MessageNotHandled = Ignored

}
