/*
 * Renders one draggable bar between two panes: a div holding a grip image. Size, color and image
 * are written into CSS or onto the image. SeparatorSize only turns into CSS once an orientation
 * class is present, which happens when the container calls SetHorizontal or SetVertical from
 * ChangeOrientation. The image lives on the separator's own model, which also renders it and is
 * the only child it reports for traversal.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Splitter gpc
    /// </summary>
    [OzA_Model(typeof(OzGPC_SplitterSeparator_Model), "SplitterSeparator")]
    class OzGPC_SplitterSeparator : OzGPC
    {
        private const string CLASS_VERTICAL = "vsplitbar";
        private const string CLASS_HORIZONTAL = "hsplitbar";
        private const string CLASS_UNSELECTABLE = "sp-unselectable";

        private int _separatorSize;
        /// <summary>
        /// Typed view of the base model; private because only this class reaches the image through
        /// it.
        /// </summary>
        private new OzGPC_SplitterSeparator_Model Model
        {
            get
            {
                return base.Model as OzGPC_SplitterSeparator_Model;
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            // Adds the splitter stylesheet on top of whatever head elements the base type
            // supplies.
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("SplitContainer.css"));
            return list;
        }

        /// <summary>
        /// Inicializálás.
        ///     Kép, szélesség, színátmenetes szín beállítása.
        /// </summary>
        public OzGPC_SplitterSeparator()
        {
            // Draggable is set to 'false' and the unselectable class is added so that dragging the
            // bar does not drag or select the image.
            Img = new OzGPC_Image();
            Img.Draggable = "false";
            Img.AddClass(CLASS_UNSELECTABLE);
            // No orientation class is set yet, so this value is only stored.
            SeparatorSize = 8;

            OzColor color1 = OzColorTranslator.FromHtml("#dedede");
            OzColor color2 = OzColorTranslator.FromHtml("#a0a0a0");
            OzGradientColor gColor1 = new OzGradientColor(color1, 0);
            OzGradientColor gColor2 = new OzGradientColor(color2, 50);
            OzGradientColor gColor3 = new OzGradientColor(color1, 100);
            List<OzGradientColor> gradColors = new List<OzGradientColor> { gColor1, gColor2, gColor3 };
            // The default color has matching ends at 0% and 100% and a second color at 50%,
            // running top to bottom; the container's SetSeparatorColor can replace it.
            SeparatorColor = new OzLinearGradient(OzGradientDirection.TopToBottom, gradColors);
        }

        /// <summary>
        /// Indikátor mérete, vízszintes vagy függőleges
        /// </summary>
        public int SeparatorSize
        {
            get
            {
                return _separatorSize;
            }
            set
            {
                _separatorSize = value;
                // Reapplies the size only if an orientation class is already set; vertical is
                // checked first.
                if(HasClass(CLASS_VERTICAL))
                    SetVertical();
                else if(HasClass(CLASS_HORIZONTAL))
                    SetHorizontal();
            }
        }

        /// <summary>
        /// Indikátor láthatósága
        /// </summary>
        public BoxVisibility SeparatorVisibility
        {
            set
            {
                // Visibility and the two color setters write only to CSS and are write-only, so
                // they cannot be read back here.
                CSS.Box.Visibility = value;
                CSSUpdate();
            }
        }

        /// <summary>
        /// Szeplelő és indikátor szín
        /// </summary>
        public OzLinearGradient SeparatorColor
        {
            set
            {
                // The gradient is serialized with ToString into the CSS background value.
                CSS.Background.Background = value.ToString();
                CSSUpdate();
            }
        }

        /// <summary>
        /// Indikátor szín string alapján
        /// </summary>
        public string SeparatorColorStr
        {
            set
            {
                CSS.Background.Background = value;
                CSSUpdate();
            }
        }

        /// <summary>
        /// Indikátor kép
        /// </summary>
        public OzGPC_Image Img
        {
            get
            {
                // Stored on the model so that the model's GetHTML can render the image inside the
                // bar.
                return Model.Img;
            }
            set
            {
                Model.Img = value;
            }
        }

        /// <summary>
        /// Indikátor kép string-ként
        /// </summary>
        public string ImgSource
        {
            get
            {
                // Getting or setting ImgSource goes through Img, so it depends on Img being set,
                // which is no longer so after Dispose.
                return Img.Src;
            }
            set
            {
                Img.Src = value;
            }
        }

        /// <summary>
        /// Indikátor vízszintesen
        /// </summary>
        public void SetHorizontal()
        {
            
            // Horizontal bars lie between stacked panes, so the size sets the bar's height and the
            // image's width. Example: a size of 10 gives height and min-height of '10px' and an
            // image width of '10px'.
            RemoveClass(CLASS_VERTICAL);

            CSS.Box.RemoveCSS(BoxPropertiesEnum.Width);
            CSS.Box.RemoveCSS(BoxPropertiesEnum.MinWidth);

            Img.CSS.Box.RemoveCSS(BoxPropertiesEnum.MinHeight);

            AddClass(CLASS_HORIZONTAL);
            CSS.Box.MinHeight = SeparatorSize.ToString() + "px";
            CSS.Box.Height = SeparatorSize.ToString() + "px";
            CSSUpdate();

            Img.CSS.Box.Width = SeparatorSize.ToString() + "px";
            Img.CSSUpdate();
        }

        /// <summary>
        /// Indikátor függőlegesen
        /// </summary>
        public void SetVertical()
        {
            // Vertical bars lie between side-by-side panes, so the size sets the bar's width and
            // the image's height.
            RemoveClass(CLASS_HORIZONTAL);

            CSS.Box.RemoveCSS(BoxPropertiesEnum.MinHeight);

            Img.CSS.Box.RemoveCSS(BoxPropertiesEnum.MinWidth);

            AddClass(CLASS_VERTICAL);
            CSS.Box.MinWidth = SeparatorSize.ToString() + "px";
            CSS.Box.Width = SeparatorSize.ToString() + "px";
            CSSUpdate();

            Img.CSS.Box.Height = SeparatorSize.ToString() + "px";
            Img.CSSUpdate();
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            // Always returns false, so the separator declines every AJAX update request addressed
            // to its ID.
            return false;
        }

        /// <summary>
        /// Felszabadítás
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                // Checked again under SYNC so that concurrent calls dispose the image only once
                // before the base cleanup.
                if (IsDisposed)
                    return;

                if (Img != null)
                {
                    Img.Dispose();
                    Img = null;
                }

                base.Dispose();
            }
        }
    }
}
