/*
 * Wraps an image and an HTML <map> of OzGPC_Area regions in a single div. A client script,
 * ObserveMap, is given the map element ID and the image's original size on load. The Image setter
 * links the image to MapName through UseMap and gives it a crosshair cursor, so MapName has to be
 * set before Image. The constructor follows that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Map_Model), "Map")]
    public class OzGPC_Map : OzGPC
    {
        public OzGPC_Map_Model Model
        {
            get
            {
                return base.Model as OzGPC_Map_Model;
            }
        }

        public string MapName
        {
            get
            {
                return this.Model.MapName;
            }
            set
            {
                this.Model.MapName = value;
            }
        }

        public OzGPC_Image Image
        {
            get
            {
                return this.Model.Image;
            }
            set
            {
                this.Model.Image = value;

                // Uses the current MapName, so changing MapName later does not update the image's
                // UseMap.
                this.Model.Image.UseMap = this.MapName;

                this.Model.Image.CSS.Basic.Cursor = Ozeki.BasicUICursor.Crosshair;
                this.Model.Image.CSSUpdate();
            }
        }

        public int ImageOrigWidth
        {
            get
            {
                return this.Model.ImageOrigWidth;
            }
            set
            {
                this.Model.ImageOrigWidth = value;
            }
        }

        public int ImageOrigHeight
        {
            get
            {
                return this.Model.ImageOrigHeight;
            }
            set
            {
                this.Model.ImageOrigHeight = value;
            }
        }

        public List<OzGPC_Area> Areas
        {
            get
            {
                return this.Model.Areas;
            }
            set
            {
                this.Model.Areas = value;
            }
        }

        public OzGPC_Map(string mapName, OzGPC_Image image, int imageOrigWidth, int imageOrigHeight)
        {
            this.MapName = mapName;

            this.Image = image;
            this.ImageOrigWidth = imageOrigWidth;
            this.ImageOrigHeight = imageOrigHeight;

            // Passes ID + "Map", matching the map element id written in GetHTML, with the original
            // width and height as quoted strings.
            this.OnLoad = "ObserveMap('" + this.ID + "Map', '" + imageOrigWidth.ToString() + "', '" + this.ImageOrigHeight.ToString() + "')";
        }
    }

    public class OzGPC_Map_Model : OzGPC_Model
    {
        public OzGPC_Image Image { get; set; }
        public int ImageOrigWidth { get; set; }
        public int ImageOrigHeight { get; set; }
        public string MapName { get; set; }

        public List<OzGPC_Area> Areas { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // When indexing the image returns true, the areas are not visited.
            if (base.IndexChildren(Image, function))
            {
                return true;
            }

            return base.IndexChildren(Areas, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<div id=""").Append(this.ID).Append(@"""> ");
            Append(sb, Image, req);
            // The map element's id is ID + "Map", while its name is MapName; the image's UseMap
            // refers to the name.
            sb.Append(@"<map id =""").Append(this.ID).Append(@"Map"" name=""").Append(MapName).Append(@""">");
            Append(sb, Areas.ToList(), req);
            sb.Append(@"</map></div>");

            return sb.ToString();
        }
    }
}
