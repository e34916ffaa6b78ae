namespace Ozeki
{
    /// <summary>
    /// What an item of an Ajax answer asks the browser to do: replace a component's HTML, run a
    /// script, set a component's style, or tell that a component changed.
    /// </summary>
    public enum AjaxMessageType
    {
        Update,
        Execute,
        Style,
        Refresh
    }
}
