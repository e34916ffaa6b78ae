/*
 * A list-based page component that renders an SVG drawing surface. It registers the Snap.svg
 * library, a stylesheet and a set of client scripts as head elements, and sets a minimum or fixed
 * size. On load it calls InitSVG on its inner svg element. Whole sketches or single shapes are
 * converted by XDSketch2SVG into SVG child components and added to the list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;

namespace Ozeki.SVG
{
	[OzA_Model(typeof(OzGPC_SVG_Model), "SVG")]
	public class OzGPC_SVG : OzGPC_List
	{
		private OzGPC_SVG_Model Model
		{
			get { return base.Model as OzGPC_SVG_Model; }
		}

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> ret = base.HeadElements();
			ret.Add(new OzHtmlHead_Script("snap.svg.js"));

			ret.Add(new OzHtmlHead_CSS("OzSVGStyle.css"));

			ret.Add(new OzHtmlHead_Script("OzSVG.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGGrid.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGKeyPointFactory.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGElementFactory.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGElementHandler.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGElementKeyPointsHandler.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGElementKeyPointsFactory.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGElementParser.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGPanZoom.js"));
			ret.Add(new OzHtmlHead_Script("OzSVGSelectionHandler.js"));
			return ret;
		}

		public OzGPC_SVG() : base()
		{
			CSS.Box.MinWidth = "200px";
			CSS.Box.MinHeight = "200px";
			CSSUpdate();

			Class = "ozSVG";
			// The "_MAIN" suffix matches the svg element id written by OzGPC_SVG_Model.GetHTML, so
			// InitSVG receives the svg element, not the outer container div.
			OnLoad = "InitSVG('" + ID + "_MAIN');";
		}

		public OzGPC_SVG(int width, int height) : this()
		{
			CSS.Box.Width = width + "px";
			CSS.Box.Height = height + "px";
			CSSUpdate();
		}

		public void AddSketch(XDSketch sketch)
		{
			foreach(var item in XDSketch2SVG.Convert(sketch))
			{
				Add(item);
			}
		}

		public OzSVG AddShape(XDBase shape)
		{
			var e = XDSketch2SVG.ConvertShapeToDomElement(shape);
			Add(e);
			return e;
		}
	}
}
