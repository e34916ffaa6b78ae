/*
 * Provides a log viewer page for system events. The constructors default to no log source and 500
 * entries, and Setup makes both the page and its viewer flex containers so the viewer stretches to
 * fill the available space.
 */
namespace Ozeki
{
    [OzA_Icon("Page_Events_icon.svg")]
    [OzA_NiceTypeName("System Events")]
    [OzA_Description("View your system log messages")]
    public class Page_Events : OzGPC_List
    {
        public OzGPC_Logviewer Logviewer;

        public Page_Events() : this(null) { }

        public Page_Events(OzLogSource logSource) : this(logSource, 500) { }

        public Page_Events(OzLogSource logSource, int maxLogEntries)
        {
            Setup(logSource, maxLogEntries);
        }

        protected void Setup(OzLogSource logSource, int maxLogEntries = 500)
        {
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Flex = "1";
            CSS.Box.AlignItems = BoxAlignItems.Stretch;
            CSSUpdate();

            // Flex "1 1 0" gives the viewer a zero basis, so it grows into the remaining space
            // instead of sizing from its content.
            Logviewer = new OzGPC_Logviewer(logSource, maxLogEntries)
            {
                CSS =
                {
                    Box =
                    {
                        Height = "auto",
                        Width = "100%",
                        Flex ="1 1 0"
                    }
                }
            };
            Logviewer.CSSUpdate();

            // Add returns the added viewer, which is then made a column flex container for its own
            // contents.
            OzGPC_Logviewer logViewer = Add(Logviewer);
            logViewer.CSS.Box.Display = BoxDisplay.Flex;
            logViewer.CSS.Box.Flex = "1";
            logViewer.CSS.Box.FlexDirection = BoxFlexDirection.Column;
            logViewer.CSSUpdate();
        }
    }
}
