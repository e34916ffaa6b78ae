namespace Ozeki
{
    /// <summary>
    /// How a form sends its data: as a page request, or as an ajax request that leaves the page
    /// in place.
    /// </summary>
    public enum OzSubmitMode
    {
        Page,
        Ajax
    }
}
