/*
 * Geometry for HTML image maps, plus a control that renders a named <map> holding OzGPC_Area
 * children. Shape subclasses fill ShapeName and an integer coordinate array in the order the shape
 * needs. OzGPC_Area turns that array into the coords attribute through CoordsToString.
 * OzGPC_ImageMap ties an image to itself by writing its map name into the image's UseMap. It then
 * renders its areas inside the map element.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    public abstract class Shape
    {
        public ShapeType ShapeName { get; protected set; }
        public int[] Coords { get; protected set; }

        /// <summary>
        /// Joins the coordinates with commas, appends a trailing comma after each value, and then
        /// strips the last one. For example, [1,2,3,4] gives "1,2,3,4". Null or empty coordinates
        /// return an empty string before Remove runs, so Remove is never called on an empty
        /// builder.
        /// </summary>
        internal string CoordsToString()
        {
            if (Coords == null || Coords.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder cordsToString = new StringBuilder();
            foreach (int i in Coords)
            {
                cordsToString.Append(i).Append(",");
            }
            cordsToString.Remove(cordsToString.Length - 1, 1);
            return cordsToString.ToString();
        }
    }

    public class ShapeCircle : Shape
    {
        /// <summary>
        /// Coordinate order is centre x, centre y, radius.
        /// </summary>
        public ShapeCircle(int x, int y, int radius)
        {
            this.ShapeName = ShapeType.Circle;
            this.Coords = new int[3];

            this.Coords[0] = x;
            this.Coords[1] = y;
            this.Coords[2] = radius;
        }
    }

    public class ShapeDefault : Shape
    {
        public ShapeDefault()
        {
            this.ShapeName = ShapeType.Default;
            // An empty array, so its area renders coords=''.
            this.Coords = new int[0];
        }
    }

    public class ShapePolygonal : Shape
    {
        public ShapePolygonal(int[] coords)
        {
            this.ShapeName = ShapeType.Polygonal;

            // Stores the caller's array reference as given, so later changes to that array show up
            // here.
            this.Coords = coords;
        }
    }

    public class ShapeRectangular : Shape
    {
        /// <summary>
        /// Coordinate order is x1, y1, x2, y2, as two opposite corners.
        /// </summary>
        public ShapeRectangular(int x1, int y1, int x2, int y2)
        {
            this.ShapeName = ShapeType.Rectangular;
            this.Coords = new int[4];

            this.Coords[0] = x1;
            this.Coords[1] = y1;
            this.Coords[2] = x2;
            this.Coords[3] = y2;
        }
    }

    [OzA_Model(typeof(OzGPC_ImageMap_Model), "ImageMap")]
    public class OzGPC_ImageMap : OzGPC
    {
        public OzGPC_ImageMap_Model Model
        {
            get
            {
                return base.Model as OzGPC_ImageMap_Model;
            }
        }

        public string Name
        {
            get
            {
                return Model.Name;
            }
            set
            {
                Model.Name = value;
            }
        }

        public List<OzGPC_Area> Areas
        {
            get
            {
                return Model.Areas;
            }
            set
            {
                Model.Areas = value;
            }
        }

        public OzGPC_ImageMap()
            : this(null)
        {
        }

        public OzGPC_ImageMap(OzGPC_Image image)
            : this("", image)
        {
        }

        /// <summary>
        /// A null or empty name falls back to the control's ID. The image's UseMap is set to that
        /// name, so the image points at this map. A null image is allowed and is left unlinked.
        /// </summary>
        public OzGPC_ImageMap(string name, OzGPC_Image image)
        {
            if (string.IsNullOrEmpty(name))
                this.Name = this.ID;
            else
                this.Name = name;

            if (image != null)
                image.UseMap = this.Name;

            this.Areas = new List<OzGPC_Area>();
        }
    }

    public class OzGPC_ImageMap_Model : OzGPC_Model
    {
        public string Name { get; set; }
        public List<OzGPC_Area> Areas { get; set; }

        /// <summary>
        /// Only the areas are visited as children.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(Areas, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();

            // The id attribute uses the control ID, while the name attribute uses Name; the name
            // is what an image's UseMap matches.
            sb.Append(@"<map id='").Append(this.ID).Append("' name='").Append(this.Name).Append("'");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CustomData);
 
            sb.Append(@">");

            Append(sb, Areas, req);

            sb.Append(@"</map>");

            return sb.ToString();
        }
    }
}
