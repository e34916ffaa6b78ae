namespace Ozeki
{
    public static class OzAuthenticationStatusExtensions
    {
        /// <summary>
        /// True for the statuses of the second login step.
        /// </summary>
        public static bool IsTwoFactor(this OzAuthenticationStatus status)
        {
            return status == OzAuthenticationStatus.TwoFactorRequired
                || status == OzAuthenticationStatus.TwoFactorChallengeGenerated
                || status == OzAuthenticationStatus.TwoFactorFailed;
        }
    }
}
