using System.Linq;

using ozSupportedHttp;
using ozConnectionAPI;

namespace renreTia
{
    /// <summary>
    /// This enumeration has an item for each of the known codes that can be returned from the SMSC
    /// </summary>
    enum RequestResponse
    {
           /// <summary>
           /// Values are the numeric codes the SMSC returns, so they must not be renumbered.
           /// </summary>
           ProcessedSuccessfully = 0
         , NoMsisdn = 94
         , InvalidUserOrKey = 97
         , EmptyKey = 98
         , EmptyAccountName = 99
         , UnknownError = -1
    }

    /// <summary>
    /// Delivery status values as returned; -1 covers both a timeout and a telco error.
    /// </summary>
    enum StatusCode
    {
        TimeoutOrTelcoError   = -1
       ,Successful            = 0
       ,FailedInsufficientBalance = 1
    }
}
