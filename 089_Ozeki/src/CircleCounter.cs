using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Round tile that holds content and a link, drawn from CircleCounter.html and
    /// CircleCounter.css.
    /// </summary>
    [OzA_Model(typeof(OzGPC_CircleCounter_Model), "CircleCounter.html")]
    public class OzGPC_CircleCounter : OzGPC
    {
        public OzGPC_CircleCounter_Model Model { get { return base.Model as OzGPC_CircleCounter_Model; } }

        protected override List<OzHtmlHead> HeadElements()
        {
            return
            [
                new OzHtmlHead_CSS("CircleCounter.css"),
            ];
        }

        /// <summary>
        /// Initailizes a instance of this class.
        /// </summary>
        public OzGPC_CircleCounter()
        {
            Diameter = 150;
            CircleBorderWidth = 35;

            CircleBorderColor = OzColor.FromArgb(192, 192, 192);
            CircleColor = OzColor.White;
            JS.Script.InitScript(OzScriptType.OnClick);
        }

        /// <summary>
        /// Assigns OzGPC to instance of this class.
        /// </summary>
        public OzGPC_CircleCounter(OzGPC content) : this()
        {
            Content = content;
        }

        /// <summary>
        /// Assigns image to instance of class (OzGPC_Image) and OzGPC_Label to instance of class (OzGPC_CircleCounter)
        /// </summary>
        public OzGPC_CircleCounter(string imgUrl, string href, string label) : this(new OzGPC_Hyperlink(href, new OzGPC_Image(imgUrl), OzTargetPage._blank), href, label)
        {
        }

        /// <summary>
        /// Sets the OzGPC_Hyperlink by the given link and the OzGPC and Sets the label by given string.
        /// </summary>
        public OzGPC_CircleCounter(OzGPC content, string href, string label) : this(content)
        {
            Link = new OzGPC_Hyperlink(href, label);
            HoverBackground = OzColor.DarkGray;
        }

        /// <summary>
        /// Gets or sets the hover color of the circle.
        /// </summary>
        public OzColor HoverBackground
        {
            get
            {
                return OzColorTranslator.FromHtml(Model.HoverBg);
            }
            set
            {
                Model.HoverBg = OzColorTranslator.ToHtml(value);
            }
        }

        /// <summary>
        /// Gets or sets the color of the circle.
        /// </summary>
        public OzColor CircleColor
        {
            get
            {
                // Reads the HTML text the setter writes through ToHtml, so a value reads back
                // unchanged.
                return OzColorTranslator.FromHtml(Model.CircleColor);
            }
            set
            {
                Model.CircleColor = OzColorTranslator.ToHtml(value);
            }
        }

        /// <summary>
        /// Gets or sets the color of the circle as a string.
        /// </summary>
        public string CircleColorStr
        {
            get
            {
                return Model.CircleColor;
            }
            set
            {
                Model.CircleColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the border color of the circle.
        /// </summary>
        public OzColor CircleBorderColor
        {
            get
            {
                return OzColorTranslator.FromHtml(Model.CircleBorderColor);
            }
            set
            {
                Model.CircleBorderColor = OzColorTranslator.ToHtml(value);
            }
        }

        /// <summary>
        /// Gets or sets the border color of the circle as a string.
        /// </summary>
        public string CircleBorderColorStr
        {
            get
            {
                return Model.CircleBorderColor;
            }
            set
            {
                Model.CircleBorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the border width of the circle.
        /// </summary>
        public int CircleBorderWidth
        {
            get
            {
                return Model.CircleBorderWidth;
            }
            set
            {
                Model.CircleBorderWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the diameter of the circle.
        /// </summary>
        public int Diameter
        {
            get
            {
                return Model.Diameter;
            }
            set
            {
                Model.Diameter = value;

                // Width, height and their minimums are all set to the diameter so the element
                // stays square and flex layouts cannot shrink it; 150 gives "150px".
                string sizeInPixels = value.ToString() + "px";
                CSS.Box.Width = sizeInPixels;
                CSS.Box.Height = sizeInPixels;
                CSS.Box.MinWidth = sizeInPixels;
                CSS.Box.MinHeight = sizeInPixels;
                CSSUpdate();
            }
        }

        /// <summary>
        /// Gets or sets the OzGPC content of the circle.
        /// </summary>
        public OzGPC Content
        {
            get
            {
                return Model.Content;
            }
            set
            {
                Model.Content = value;
            }
        }

        /// <summary>
        /// Gets or sets the OzGPC_Hyperlink val.
        /// </summary>
        public OzGPC_Hyperlink Link
        {
            get
            {
                return Model.Link;
            }
            set
            {
                Model.Link = value;
            }
        }

        public string PageName { get; set; }

        #region IDisposable

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                // The children are disposed through the model properties and then cleared, so
                // IndexChildren cannot reach them afterwards.
                if (Content != null)
                {
                    Content.Dispose();
                    Content = null;
                }

                if(Link != null)
                {
                    Link.Dispose();
                    Link = null;
                }
                base.Dispose();
            }
        }
        #endregion
    }

    /// <summary>
    /// A naborui, amiapubilikus a felulet felepiteseert felelos
    /// </summary>
    public class OzGPC_CircleCounter_Model : OzGPC_Model
    {
        /// <summary>
        /// Gets or sets the fill color of the circle.
        /// </summary>
        public string CircleColor { get; set; }

        /// <summary>
        /// Gets or sets the border color of the circle.
        /// </summary>
        public string CircleBorderColor { get; set; }

        /// <summary>
        /// Gets or sets the width of the container's border.
        /// </summary>
        public int CircleBorderWidth { get; set; }

        /// <summary>
        /// Gets or sets the diameter of the circle.
        /// </summary>
        public int Diameter { get; set; }

        /// <summary>
        /// Gets or sets the OzGPC content of the circle.
        /// </summary>
        public OzGPC Content { get; set; }

        /// <summary>
        /// Gets or sets the link of the OzGPC_Hyperlink.
        /// </summary>
        public OzGPC_Hyperlink Link { get; set; }
        public string HoverBg { get; set; }

        /// <summary>
        /// Stops at the first child for which the function reports true, checking the content
        /// before the link.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Content, function)) return true;
            if (IndexChildren(Link, function)) return true;
            return false;
        }

        #region IDisposable

        #endregion
    }
}
