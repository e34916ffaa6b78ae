namespace Ozeki
{
    /// <summary>
    /// The code the user entered for a challenge; RememberDevice asks for a token that spares
    /// this browser the second factor next time.
    /// </summary>
    public class OzTwoFactorVerifyCodeRequest
    {
        public string ChallangeId { get; set; }
        public string Code { get; set; }
        public bool RememberDevice { get; set; }
    }
}
