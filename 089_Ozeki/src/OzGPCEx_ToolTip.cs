namespace Ozeki
{
    /// <summary>
    /// Tooltips for components: the text shows when the pointer rests on the element.
    /// </summary>
    public static class OzGPCEx_ToolTip
    {
        public static void AddToolTip(OzGPC gpc, string text)
        {
            if (gpc == null)
                return;
            gpc.Title = text;
        }

        /// <summary>
        /// With a header: the header's line above the text (callers pass none).
        /// </summary>
        public static void AddToolTip(OzGPC gpc, string text, string header)
        {
            AddToolTip(gpc, string.IsNullOrEmpty(header) ? text : header + "\n" + text);
        }

        /// <summary>
        /// A tooltip made from a component shows the component's text.
        /// </summary>
        public static void AddToolTip(OzGPC gpc, OzGPC content)
        {
            AddToolTip(gpc, content?.ToString());
        }
    }
}
