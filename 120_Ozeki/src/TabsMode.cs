namespace Ozeki
{
    /// <summary>
    /// How a configuration form lays out the tab pages of its items.
    /// </summary>
    public enum TabsMode : byte
    {
        /// <summary>Tab pages of the same name are merged into one.</summary>
        Merge = 0,
    }
}
