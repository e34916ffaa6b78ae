namespace Ozeki
{
    /// <summary>
    /// Gives the version text the login page shows for a request.
    /// </summary>
    public delegate string OzLoginVersionProvider(OzHttpRequestParams request);
}
