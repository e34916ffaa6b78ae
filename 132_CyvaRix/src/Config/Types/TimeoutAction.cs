/*
 * SubmitSuccessful is 0, so an unset action reads as success.
 */
namespace CyvaRix.Config.Types
{
    public enum TimeoutAction
    {
        SubmitSuccessful,
        SubmitFailed,
        SubmitRetry
    }
}
