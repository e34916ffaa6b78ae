namespace Ozeki
{
    /// <summary>
    /// How a redirected page is reached: Default sends the browser to the target (302), HRT_301
    /// does so permanently, Height404 shows the target page in place of the requested one.
    /// </summary>
    public enum OzHttpRedirectType
    {
        Default,
        HRT_301,
        Height404
    }
}
