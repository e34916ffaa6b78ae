/*
 * One selectable extra in the basket view: a horizontal box with a dotted border, holding a
 * checkbox image and a column with the extra's title, description and price. The Selected property
 * swaps the checkbox between the on and off images. createCheckbox must build the container before
 * select or unselect runs, since both write into it. The constructor therefore adds the checkbox
 * first, and each item starts unselected.
 */
namespace Ozeki
{
    public class OzGPC_ShoppingBasketExtra : OzGPC_List
    {

        private bool _selected = false;
        private OzGPC_Container _checkboxContainer;
        /// <summary>
        /// The variant this item represents; the basket view passes it to AddExtra and RemoveExtra.
        /// </summary>
        public OzProductVariant ProductExtra;
        
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // There is no equality check: assigning the same value still rebuilds the image
                // and refreshes the container.
                _selected = value;
                if (value)
                {
                    select();
                }
                else
                {
                    unselect();
                }
            }
        }

        private void select()
        {
            // A new image replaces the old one each time, so its 30px width and CSS update are
            // applied again.
            _checkboxContainer.Content = new OzGPC_Image("checkgreen_on.png");
            _checkboxContainer.Content.CSS.Box.Width = "30px";
            _checkboxContainer.Content.CSSUpdate();
            _checkboxContainer.Refresh();

        }
        private void unselect()
        {
            _checkboxContainer.Content = new OzGPC_Image("checkgreen_off.png");
            _checkboxContainer.Content.CSS.Box.Width = "30px";
            _checkboxContainer.Content.CSSUpdate();
            _checkboxContainer.Refresh();

        }
        private OzGPC createCheckbox()
        {
            _checkboxContainer =new OzGPC_Container();
            _checkboxContainer.CSS.Box.Margin = "3px";
            _checkboxContainer.CSSUpdate();
            unselect();
            return _checkboxContainer;
        }
        

        public OzGPC_ShoppingBasketExtra(OzProductVariant productExtra) : base()
        {
            ProductExtra = productExtra;
            setup();
            Add(createCheckbox());
            Add(createProductInfo());
        }

        private void setup()
        {
            Orientation = OzListItemType.Horizontal;
            CSS.Box.Width = "240px";
            CSS.Border.Style = OzBorderStyle.Dotted;
            CSS.Border.ColorStr = "#cecece";
            CSS.Border.Radius = "5px";
            CSSUpdate();
        }


        private OzGPC createProductInfo()
        {
            OzGPC_List namedesclist = new OzGPC_List();
            namedesclist.ItemDistance = "5px";
            OzGPC_Label namelbl = new OzGPC_Label(ProductExtra.Title);
            namelbl.CSS.Text.FontWeight = OzFontWeight.x600;
            namelbl.CSS.Box.MarginTop = "5px";
            namelbl.CSSUpdate();
            namedesclist.Add(namelbl);
            namedesclist.Add(new OzGPC_Label(ProductExtra.Description));

            OzGPC_PriceLabel pl = new OzGPC_PriceLabel(ProductExtra);
            // Shrinks the price label to 75 percent and shifts it 5px up and 15px left, placing it
            // under the description.
            pl.CSS.Transform.Transform = "scale(0.75)";
            pl.CSS.Box.MarginTop = "-5px";
            pl.CSS.Box.MarginLeft = "-15px";
            pl.CSSUpdate();
            namedesclist.Add(pl);

            return namedesclist;
        }
    }
}
