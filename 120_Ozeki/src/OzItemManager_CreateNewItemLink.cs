namespace Ozeki
{
    /// <summary>
    /// Where a new item of a manager can be created: the page link and the text shown for it.
    /// </summary>
    public class OzItemManager_CreateNewItemLink
    {
        public string Link;
        public string Label;

        public OzItemManager_CreateNewItemLink(string link, string label)
        {
            Link = link;
            Label = label;
        }
    }
}
