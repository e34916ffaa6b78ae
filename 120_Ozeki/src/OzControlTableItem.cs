/*
 * Plain holder pairing a section and name with label, content and right-panel display components.
 */
namespace Ozeki
{
    public class OzControlTableItem
    {
        public string Section;
        public string Name;
        public OzGPC Label;
        public OzGPC Content;
        public OzGPC RightPanelButton;
        public OzGPC RightPanelContent;
    }
}
