namespace Ozeki
{
    /// <summary>
    /// An app page: a vertical list of its parts that fills the content area.
    /// </summary>
    public class OzGPC_Page : OzGPC_List
    {
        public OzGPC_Page()
        {
            Orientation = OzListItemType.Vertical;
            FillArea();
        }
    }
}
