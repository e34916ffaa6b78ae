namespace Ozeki
{
    /// <summary>
    /// Lets a control decide per user whether it may be shown or used.
    /// </summary>
    public interface IOzAccessGuard
    {
        /// <summary>
        /// Determines whether the control can be accessed by the specified user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        bool CanAccess(string userId);
    }
}
