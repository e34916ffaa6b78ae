/*
 * Wraps one pane of a split container and turns its Range and MinRange into CSS height and
 * min-height, or width and min-width. Which pair is used depends on the orientation class that
 * SetHorizontal or SetVertical last applied. Before either has run, the setters only store their
 * values.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Kiosztó elem, amit a splitter és az elem között hoztak létre
    /// </summary>
    [OzA_Model(typeof(OzGPC_Container_Model), "SplitterContent")]
    class OzGPC_SplitterContent : OzGPC_Container
    {
        // class azonosítók
        private const string CLASS_VERTICAL = "VerticalContent";
        private const string CLASS_HORIZONTAL = "HorizontalContent";

        /// <summary>
        /// Pixel minimum, applied as min-height or min-width.
        /// </summary>
        private int _minRange;
        /// <summary>
        /// Minimális méret
        /// </summary>
        public int MinRange
        {
            get
            {
                return _minRange;
            }
            set
            {
                _minRange = value;
                // Reapplies the layout only when an orientation class is present, so values set
                // right after construction wait until the container's ChangeOrientation call.
                if (HasClass(CLASS_HORIZONTAL))
                    SetHorizontal();
                else if(HasClass(CLASS_VERTICAL))
                    SetVertical();
            }
        }

        /// <summary>
        /// CSS size string such as '30%', '250px' or a calc expression; it is used as given.
        /// </summary>
        private string _range;
        /// <summary>
        /// Méret
        /// </summary>
        public string Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
                if (HasClass(CLASS_HORIZONTAL))
                    SetHorizontal();
                else if (HasClass(CLASS_VERTICAL))
                    SetVertical();
            }
        }

        /// <summary>
        /// Méret pixelben
        /// </summary>
        public int RangeInPixels
        {
            set
            {
                // Example: 250 becomes '250px'.
                Range = value.ToString() + "px";
            }
        }

        /// <summary>
        /// Kiosztó elem inicializálása
        /// </summary>
        public OzGPC_SplitterContent()
        {
            // Sets the minimum to zero and the base 'splitter' class; the constructor that takes
            // an item sets neither.
            MinRange = 0;
            Class = "splitter";
        }

        /// <summary>
        /// Kiosztó elem létrehozása tartalommal
        /// </summary>
        /// <param name="item">Tartalom</param>
        public OzGPC_SplitterContent(OzGPC item) : base(item) { }


        /// <summary>
        /// Splitter horizontális beállítása
        /// </summary>
        public void SetHorizontal()
        {
            // The width properties are removed first so that a width left over from a vertical
            // layout does not stay alongside the new height.
            RemoveClass(CLASS_VERTICAL);

            CSS.Box.RemoveCSS(BoxPropertiesEnum.Width);
            CSS.Box.RemoveCSS(BoxPropertiesEnum.MinWidth);

            AddClass(CLASS_HORIZONTAL);
            CSS.Box.MinHeight = MinRange.ToString() + "px";
            // A null Range is passed through unchanged as the height.
            CSS.Box.Height = Range;
            CSSUpdate();
        }

        /// <summary>
        /// Függőleges beállítása
        /// </summary>
        public void SetVertical()
        {
            // Drops the height pair before applying the width pair, the mirror of SetHorizontal.
            RemoveClass(CLASS_HORIZONTAL);

            CSS.Box.RemoveCSS(BoxPropertiesEnum.Height);
            CSS.Box.RemoveCSS(BoxPropertiesEnum.MinHeight);


            AddClass(CLASS_VERTICAL);
            CSS.Box.MinWidth = MinRange.ToString() + "px";
            CSS.Box.Width = Range;
            CSSUpdate();
        }
    }
}
