namespace Ozeki
{
    /// <summary>
    /// AJAX refresh mode.
    /// </summary>
    public enum OzAjaxRefreshMode
    {
        /// <summary>Update periodically.</summary>
        UpdatePeriodically,

        /// <summary>Instant update disabled.</summary>
        Disabled
    }
}
