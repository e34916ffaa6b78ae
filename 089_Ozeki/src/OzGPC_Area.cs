/*
 * Describes one clickable region of an HTML image map and renders it as an <area/> element. The
 * constructor takes a Shape and copies its kind and its comma-joined coordinates into the model as
 * strings. It also installs a double-click script and a pointer cursor, then pushes the CSS. All
 * visible values except IsSensitive live on OzGPC_Area_Model, and GetHTML reads them there.
 */
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Area_Model), "Area")]
    public class OzGPC_Area : OzGPC
    {
        /// <summary>
        /// Backing value for IsSensitive. It lives on the control, not on the model, so GetHTML
        /// never reads it.
        /// </summary>
        private bool _isSensitive;
        public OzGPC_Area_Model Model
        {
            get
            {
                // Yields null if the base model is not an OzGPC_Area_Model; every property below
                // would then throw.
                return base.Model as OzGPC_Area_Model;
            }
        }

        public string ShapeName
        {
            get
            {
                return this.Model.ShapeName;
            }
            private set
            {
                this.Model.ShapeName = value;
            }
        }

        public string Coords
        {
            get
            {
                return this.Model.Coords;
            }
            private set
            {
                this.Model.Coords = value;
            }
        }

        public string Alt
        {
            get
            {
                return this.Model.Alt;
            }
            set
            {
                this.Model.Alt = value;
            }
        }

        public string Href
        {
            get
            {
                return this.Model.Href;
            }
            set
            {
                this.Model.Href = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the coordinates for the current area should be shown on the client side when a user points the client's mouse over the current area.
        /// </summary>
        public bool IsSensitive
        {
            get
            {
                return this._isSensitive;
            }
            set
            {
                this._isSensitive = value;

                // Turning sensitivity on adds both hover scripts, and turning it off removes both,
                // so they stay paired.
                if (value)
                {
                    this.JS.Script.InitScript(OzScriptType.OnMouseOver);
                    this.JS.Script.InitScript(OzScriptType.OnMouseOut);
                }
                else
                {
                    this.JS.Script.RemoveScript(OzScriptType.OnMouseOver);
                    this.JS.Script.RemoveScript(OzScriptType.OnMouseOut);
                }
            }
        }

        public Shape Shape { get; private set; }

        public OzGPC_Area(Shape shape, string alt = "", string href = "")
        {
            // Shape must be set first, because ShapeName and Coords below are derived from it.
            this.Shape = shape;

            this.Alt = alt;
            this.Href = href;

            this.ShapeName = OzA_NiceTypeName.Get(this.Shape.ShapeName);

            // For example, a ShapeCircle(10, 20, 5) gives "10,20,5"; ShapeDefault gives an empty
            // string.
            this.Coords = this.Shape.CoordsToString();

            this.JS.Script.InitScript(OzScriptType.OnDoubleClick);

            this.CSS.Basic.Cursor = BasicUICursor.Pointer;

            // CSSUpdate applies the cursor change made just above.
            this.CSSUpdate();
        }
    }

    public class OzGPC_Area_Model : OzGPC_Model
    {
        public string ShapeName { get; set; }
        public string Coords { get; set; }
        public string Alt { get; set; }
        public string Href { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<area id='").Append(this.ID).Append("'");

            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);

            Append(sb, Enabled);
            Append(sb, Visibility);

            sb.Append(" alt='").Append(Alt).Append("'");
            sb.Append(" shape='").Append(ShapeName).Append("'");
            sb.Append(" coords='").Append(Coords).Append("'");

            // An empty or null Href leaves the href attribute out entirely, so the area links
            // nowhere.
            if (string.IsNullOrEmpty(Href) == false)
            {
                sb.Append(" href='").Append(Href).Append("'");
            }
            sb.Append(@"/>");

            return sb.ToString();
        }
    }
}
