/*
 * Legend entry for a disk chart. It places a colored square span above the given data field, which
 * is switched to a vertical, centered layout with half an em between its parts, all inside a
 * 35px-tall list.
 */
namespace Ozeki
{
    public class OzGPC_HDD_Info : OzGPC_List
    {
        public OzGPC_HDD_Info(OzGPC_SystemData data, string color)
        {
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "5px";

            this.CSS.Box.Height = "35px";
            this.CSSUpdate();

            /*square*/
            var square = new OzGPC_Span();
            square.Class = "Square";
            square.CSS.Background.Background = color;
            square.CSSUpdate();

            data.Orientation = OzListItemType.Vertical;
            data.ItemDistance = "0.5em";
            data.CSS.Box.AlignItems = BoxAlignItems.Center;
            data.CSSUpdate();

            this.Add(square);
            this.Add(data);
        }
    }
}
