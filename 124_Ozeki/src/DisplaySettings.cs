namespace Ozeki
{
    /// <summary>
    /// Values of OzRegistryHandler.ErrorDisplay: 0 (its default) shows registry errors in a message
    /// box, as the older registry class (150's OzRegistry) does.
    /// </summary>
    public static class DisplaySettings
    {
        public const int Show = 0;
    }
}
