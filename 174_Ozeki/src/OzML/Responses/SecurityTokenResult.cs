/*
 * Success response that carries a security token string on top of the standard result.
 */
namespace Ozeki.OzML.Responses;

public class SecurityTokenResult : OzApi_CommandResultStandard
{
    public string SecurityToken { get; set; }

    public SecurityTokenResult(string securityToken) : base(OzApi_ResponseCodes.Success)
    {
        SecurityToken = securityToken;
    }

    /// <summary>
    /// The parameterless form leaves SecurityToken null.
    /// </summary>
    public SecurityTokenResult() { }
}
