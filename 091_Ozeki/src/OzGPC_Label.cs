/*
 * Text component whose text and HTML flag live in its model, while styling goes into CSS followed
 * by CSSUpdate. The many ContentMode values collapse to one bool on the model: the plain-text
 * modes clear IsHtml and every other mode sets it. GetLabelTextOfGPC walks a component tree
 * through the model's IndexChildren to find the first label's text.
 */
namespace Ozeki
{
    /// <summary>
    /// Shows a line of text.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Label_Model), "Label")]
    public class OzGPC_Label : OzGPC
    {
        /// <summary>
        /// Null when the base model is not a label model; Text, Mode and DangerousHtml then do
        /// nothing when set.
        /// </summary>
        public new OzGPC_Label_Model Model => base.Model as OzGPC_Label_Model;

        public OzGPC_Label() : this("")
        {
        }

        /// <summary>
        /// Shows the text of any value; null shows nothing.
        /// </summary>
        public OzGPC_Label(object text)
        {
            // For example 42 gives "42", and null gives an empty string.
            Text = text?.ToString() ?? "";
        }

        public OzGPC_Label(string text)
        {
            // Unlike the object overload, a null string is stored as null.
            Text = text;
        }

        /// <summary>
        /// How the text is written: encoded as plain text, or as HTML as it is.
        /// </summary>
        public enum ContentMode
        {
            Normal,
            Text,
            PlainText,
            Auto,
            EncodeHtml100,
            Html,
            HTML,
            html,
            Raw,
            RawHtml,
            UnsafeHtml,
            RichText,
            HTMLInclude
        }

        public OzGPC_Label(string text, ContentMode contentMode)
        {
            Mode = contentMode;
            Text = text;
        }

        public ContentMode Mode
        {
            // Reads back only Html or Normal. Setting RichText and reading it back gives Html, and
            // setting PlainText gives Normal.
            get { return Model != null && Model.IsHtml ? ContentMode.Html : ContentMode.Normal; }
            set
            {
                if (Model == null)
                    return;
                switch (value)
                {
                    case ContentMode.Normal:
                    case ContentMode.Text:
                    case ContentMode.PlainText:
                    case ContentMode.Auto:
                    case ContentMode.EncodeHtml100:
                        Model.IsHtml = false;
                        break;
                    // Html, Raw, RichText, HTMLInclude and every other value not listed above turn
                    // on HTML output.
                    default:
                        Model.IsHtml = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets HTML shown as it is; the caller must make it safe.
        /// </summary>
        public string DangerousHtml
        {
            get { return Model?.IsHtml == true ? Model.Text : null; }
            set
            {
                if (Model == null)
                    return;
                // Setting this also switches the label to HTML mode, and the getter returns null
                // for a plain-text label.
                Model.IsHtml = true;
                Model.Text = value;
            }
        }

        public bool Bold
        {
            get { return CSS.Text.FontWeight == OzFontWeight.Bold; }
            set
            {
                CSS.Text.FontWeight = value ? OzFontWeight.Bold : OzFontWeight.Normal;
                CSSUpdate();
            }
        }

        /// <summary>
        /// The font size in pixels.
        /// </summary>
        public int FontSize
        {
            get
            {
                string size = CSS.Text.FontSize;
                if (string.IsNullOrEmpty(size))
                    return 0;
                // Strips "px" and parses the rest, so "16px" gives 16. A size in another unit,
                // such as "1.2em", fails to parse and reads as 0.
                int.TryParse(size.Replace("px", ""), out int px);
                return px;
            }
            set
            {
                // Always writes pixels, so 14 becomes "14px".
                CSS.Text.FontSize = value + "px";
                CSSUpdate();
            }
        }

        public OzColor Color
        {
            get { return CSS.Color.Color; }
            set
            {
                CSS.Color.Color = value;
                CSSUpdate();
            }
        }

        public string ColorStr
        {
            get { return CSS.Color.ColorStr; }
            set
            {
                CSS.Color.ColorStr = value;
                CSSUpdate();
            }
        }

        public OzGPC_Label(string text, OzColor color) : this(text)
        {
            Color = color;
        }

        public OzGPC_Label(string text, bool bold) : this(text)
        {
            if (bold)
            {
                CSS.Text.FontWeight = OzFontWeight.Bold;
                CSSUpdate();
            }
        }

        public OzGPC_Label(string text, string fontSize) : this(text)
        {
            CSS.Text.FontSize = fontSize;
            CSSUpdate();
        }

        public OzGPC_Label(string text, string fontSize, string color) : this(text, fontSize, new OzColor(color))
        {
        }

        public OzGPC_Label(string text, string fontSize, OzColor color) : this(text, fontSize, false, color)
        {
        }

        /// <summary>
        /// Chains through the font-size constructor, which already calls CSSUpdate, then applies
        /// bold and color and updates once more.
        /// </summary>
        public OzGPC_Label(string text, string fontSize, bool bold, OzColor? color = null) : this(text, fontSize)
        {
            if (bold)
                CSS.Text.FontWeight = OzFontWeight.Bold;
            if (color.HasValue)
                CSS.Color.Color = color.Value;
            CSSUpdate();
        }

        public virtual string Text
        {
            get { return Model?.Text; }
            set { if (Model != null) Model.Text = value; }
        }

        /// <summary>
        /// The text of the first label in a component (itself, or inside its lists and
        /// containers); null when it holds none.
        /// </summary>
        public static string GetLabelTextOfGPC(OzGPC gpc)
        {
            // Searches depth-first: a label returns its own text; otherwise each child is searched
            // in turn, and the callback returns true to stop at the first non-null text.
            if (gpc == null)
                return null;
            if (gpc is OzGPC_Label label)
                return label.Text;
            string text = null;
            gpc.Model?.IndexChildren(child =>
            {
                // A label child with null text does not stop the search, so later children are
                // still tried.
                text = GetLabelTextOfGPC(child);
                return text != null;
            });
            return text;
        }

        public override string ToString()
        {
            return Text ?? "";
        }
    }
}
