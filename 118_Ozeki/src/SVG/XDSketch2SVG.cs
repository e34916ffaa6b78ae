/*
 * Turns each shape of each sketch layer, in order, into an OzSVG element chosen by the shape's
 * type name.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.SVG
{
	public static class XDSketch2SVG
	{
		public static List<OzGPC> Convert(XDSketch sketch)
		{
			List<OzGPC> svgs = new List<OzGPC>();

			foreach (var item in sketch.Layers.Values)
			{
				foreach (XDBase shape in item.Shapes)
				{
					OzSVG svg = ConvertShapeToDomElement(shape);
					svgs.Add(svg);
				}
			}

			return svgs;
		}

		public static OzSVG ConvertShapeToDomElement(XDBase shape)
		{
			// XDCircle becomes Circle and so OzSVG_Circle, which is built with the shape as its
			// only constructor argument.
			string elementName = shape.GetType().Name.Replace("XD", "");
			return (OzSVG)Activator.CreateInstance(OzReflection.GetTypeEx("Ozeki.SVG.OzSVG_" + elementName), new object[] { shape });
		}
	}
}
