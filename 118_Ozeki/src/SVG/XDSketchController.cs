/*
 * Keeps server-side objects in step with SVG elements drawn in the page. Each OzSVG_ subclass
 * wraps one shape model and turns it into a JavaScript create call. That script is stored as
 * OnLoad, rebuilt on each IndexB and sent out again by Show. Socket actions from the page reach
 * OnSocketActionReceived, which maps the request parameters to typed selection, transformation or
 * mouse events. The shape classes handle Move and Resize by reading the reported SVG attributes
 * and translation and replacing or editing their model, so the next script matches what the user
 * dragged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.SVG
{
	public class XDSketchController
	{
		private OzGPC_SVG SVG;

		public XDSketchController(OzGPC_SVG svg)
		{
			this.SVG = svg;
		}

		public void DisplaySketch(XDSketch sketch)
		{
		}
	}

	/// <summary>
	/// Mirrors an SVG circle from an XDCircle, rendered through createCircle and rebuilt from the
	/// attributes the page reports.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Circle : OzSVG
	{
		/// <summary>
		/// GetJS reads this field on each call, so once the change handler has run, the next script
		/// uses the new centre and radius.
		/// </summary>
		private XDCircle Circle;

		public OzSVG_Circle(XDCircle circle)
		{
			this.Circle = circle;
			// Stored as OnLoad so the circle is created when the page first loads; IndexB
			// refreshes this value on later loads.
			this.OnLoad = this.GetJS();

			// Move and Resize both go to the same handler, which recomputes the circle from
			// whatever attributes the event carries.
			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Circle_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Circle_Changed);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			// Builds a call of the form createCircle('<ID>', cx, cy, r, '<color>') with the ID
			// first, the numbers passed through FromDoubleInvariant and the color through
			// OzColorTranslator.ToHtml.
			string jsCall = "createCircle('" + this.ID +
				"', " + this.Circle.Center.X.FromDoubleInvariant() + ", " + this.Circle.Center.Y.FromDoubleInvariant() +
				", " + this.Circle.R.FromDoubleInvariant() + ", '" + OzColorTranslator.ToHtml(this.Circle.Color) + "');";
			return jsCall;
		}
		#endregion

		#region OzSVG callback methods

		private void OzSVG_Circle_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			// A parsing failure anywhere below is swallowed by the catch, and the old Circle is
			// kept because the assignment at the end is never reached.
			try
			{
				//careful: don't throw exceptions!
				//get the attribs
				double cx = 0.0;
				double cy = 0.0;
				double r = 0.0;
				string attr_cx = string.Empty;
				string attr_cy = string.Empty;
				string attr_r = string.Empty;
				// All three of cx, cy and r must be present; if any one is missing, all three stay
				// 0 and the circle is rebuilt at the origin with radius 0, plus any translation.
				if (e.Attributes.TryGetValue("cx", out attr_cx) && e.Attributes.TryGetValue("cy", out attr_cy) && e.Attributes.TryGetValue("r", out attr_r))
				{
					//careful with the number format! They can be written with different separators! -> use Invariant culture!
					cx = attr_cx.ToDoubleInvariant();
					cy = attr_cy.ToDoubleInvariant();
					r = attr_r.ToDoubleInvariant();
				}

				string attr_transform = string.Empty;
				//the set attributes in javascript overwrite the initial ones so it has to be considered when recreating the new circle
				if (e.Attributes.TryGetValue("transform", out attr_transform))
				{
					//transform = matrix(1,0,0,1, -8,28)"
					string[] values = attr_transform.Split(new char[] { ',' });
					// The last two comma-separated pieces of the transform are taken as the x and
					// y shift, so cx 10 with an x shift of -8 becomes 2.
					cx = cx + values[values.Length - 2].ToDoubleInvariant();
					cy = cy + values[values.Length - 1].ToDoubleInvariant();
				}
				//refresh the internal circle object
				this.Circle = new XDCircle(cx, cy, r, this.Circle.Color);
			}
			catch (Exception)
			{
				//it is generally meaningless to return error infor to the user
			}
		}
		#endregion
	}

	/// <summary>
	/// Mirrors an SVG image; unlike the other shapes, its model is exposed through a public Image
	/// property with a private setter.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_SVGImage : OzSVG
	{
		public XDSVGImage Image { get; private set; }

		public OzSVG_SVGImage(XDSVGImage image)
		{
			this.Image = image;
			this.OnLoad = this.GetJS();

			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_SVGImage_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_SVGImage_Changed);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			// The position goes through FromDoubleInvariant, but Width and Height are appended in
			// their default string form.
			string jsCall = "createImage('" + this.ID + "', '" + this.Image.Src + "', " + this.Image.Position.X.FromDoubleInvariant() +
				", " + this.Image.Position.Y.FromDoubleInvariant() + ", " + this.Image.Width + ", " + this.Image.Height + ");";
			return jsCall;
		}
		#endregion

		private void OzSVG_SVGImage_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			double x = 0.0;
			double y = 0.0;
			// Width and height default to the current size, so an event without all four
			// attributes keeps the size while x and y fall back to 0.
			double width = this.Image.Width;
			double height = this.Image.Height;

			string attr_x = string.Empty;
			string attr_y = string.Empty;
			string attr_width = string.Empty;
			string attr_height = string.Empty;
			if (e.Attributes.TryGetValue("x", out attr_x) && e.Attributes.TryGetValue("y", out attr_y) && e.Attributes.TryGetValue("width", out attr_width) && e.Attributes.TryGetValue("height", out attr_height))
			{
				x = attr_x.ToDoubleInvariant();
				y = attr_y.ToDoubleInvariant();
				// Sizes stay doubles here and are rounded to int only when the image is rebuilt;
				// Math.Round rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
				width = attr_width.ToDoubleInvariant();
				height = attr_height.ToDoubleInvariant();
			}

			string attr_transform = string.Empty;

			// The translation is added to x and y.
			if (e.Attributes.TryGetValue("transform", out attr_transform))
			{
				string[] values = attr_transform.Split(new char[] { ',' });
				// The translation pieces are read the same way as for the circle, from the last
				// two comma-separated parts of the transform.
				x = x + values[values.Length - 2].ToDoubleInvariant();
				y = y + values[values.Length - 1].ToDoubleInvariant();
			}
			// The image is rebuilt at the new place and size, so a reload draws it there.
			this.Image = new XDSVGImage(this.Image.Src, new XDPoint(x, y), (int)Math.Round(width), (int)Math.Round(height));
		}
	}

	/// <summary>
	/// Wraps an XDPoint but overrides neither GetJS nor Show and subscribes to no events, so its
	/// OnLoad script is the empty base script.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Keypoint : OzSVG
	{
		private XDPoint Point;

		/// <summary>
		/// Returns a fresh list holding only the element factory script, without the headers that
		/// OzSVG collects from its base.
		/// </summary>
		protected override List<OzHtmlHead> HeadElements()
		{
			return new List<OzHtmlHead> { new OzHtmlHead_Script("OzSVGElementFactory.js") };
		}

		public OzSVG_Keypoint(XDPoint p)
		{
			this.Point = p;
		}
	}

	/// <summary>
	/// Unlike the circle, polygon, polyline, image and rectangle, the line model is edited in place
	/// rather than replaced when a change is reported.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Line : OzSVG
	{
		private XDLine line;

		public OzSVG_Line(XDLine ln)
		{
			this.line = ln;
			this.OnLoad = this.GetJS();

			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Line_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Line_Changed);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			// Builds createLine('<ID>', x1, y1, x2, y2, width); Width is appended in its default
			// string form.
			string jsCall = "createLine('" + this.ID + "', " + this.line.A.X.FromDoubleInvariant() + ", " + this.line.A.Y.FromDoubleInvariant() +
				", " + this.line.B.X.FromDoubleInvariant() + ", " + this.line.B.Y.FromDoubleInvariant() + ", " + this.line.Width + ");";
			return jsCall;
		}
		#endregion

		private void OzSVG_Line_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			string x1 = string.Empty;
			string y1 = string.Empty;
			string x2 = string.Empty;
			string y2 = string.Empty;
			// Endpoints are taken only when all four coordinates are present; otherwise the old
			// endpoints stay and only the translation below moves them.
			if (e.Attributes.TryGetValue("x1", out x1) && e.Attributes.TryGetValue("y1", out y1) && e.Attributes.TryGetValue("x2", out x2) && e.Attributes.TryGetValue("y2", out y2))
			{
				this.line.A.X = x1.ToDoubleInvariant();
				this.line.B.X = x2.ToDoubleInvariant();
				this.line.A.Y = y1.ToDoubleInvariant();
				this.line.B.Y = y2.ToDoubleInvariant();
			}

			string attr_transform = string.Empty;
			//the set attributes in javascript overwrite the initial ones so it has to be considered when recreating the new circle
			if (e.Attributes.TryGetValue("transform", out attr_transform))
			{
				//transform = matrix(1,0,0,1, -8,28)"
				string[] values = attr_transform.Split(new char[] { ',' });
				double newX = values[values.Length - 2].ToDoubleInvariant();
				double newY = values[values.Length - 1].ToDoubleInvariant();
				// The same shift moves both endpoints: A (0,0) and B (10,5) shifted by 3, -2
				// become (3,-2) and (13,3).
				this.line.A.X += newX;
				this.line.B.X += newX;
				this.line.A.Y += newY;
				this.line.B.Y += newY;
			}
		}
	}

	/// <summary>
	/// Base for server-side twins of SVG elements; subclasses supply the creation script, and
	/// socket actions from the page are raised here as typed events.
	/// </summary>
	public abstract class OzSVG : OzGPC
	{
		protected override List<OzHtmlHead> HeadElements()
		{
			// Keeps the headers from OzGPC and appends the element factory script to them.
			List<OzHtmlHead> headers = base.HeadElements();
			headers.Add(new OzHtmlHead_Script("OzSVGElementFactory.js"));
			return headers;
		}

		#region SVG related events
		/// <summary>
		/// Member names are matched case-insensitively against the 'event' request parameter in
		/// OnSocketActionReceived, so renaming one changes what the page must send.
		/// </summary>
		public enum SVGMouseEvent : byte
		{
			CLICK,
			DBLCLICK,
			MOUSEENTER,
			MOUSELEAVE,
			MOUSECONTEXTMENU,
			MOUSEUP,
			MOUSEDOWN
		}

		public enum SVGSelectionEvent : byte
		{
			SELECT, DESELECT
		}

		public enum SVGTransformationEvent : byte
		{
			MOVE,
			RESIZE,
			ROTATE
		}

		#region Selection event
		public event System.EventHandler<OzSVGSelectionEventArgs> Select;

		public event System.EventHandler<OzSVGSelectionEventArgs> Deselect;
		#endregion

		#region Transformation event
		/// <summary>
		/// The shape classes subscribe to Move and Resize in their constructors to update their
		/// models; none of them subscribes to Rotate.
		/// </summary>
		public event System.EventHandler<OzSVGTransformationEventArgs> Move;

		public event System.EventHandler<OzSVGTransformationEventArgs> Resize;

		public event System.EventHandler<OzSVGTransformationEventArgs> Rotate;
		#endregion

		#region Mouse event
		/// <summary>
		/// Click
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> Click;

		/// <summary>
		/// DblClick
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> DoubleClick;

		/// <summary>
		/// MouseEnter
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> MouseEnter;

		/// <summary>
		/// MouseLeave
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> MouseLeave;

		/// <summary>
		/// Contextmenu
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> MouseContextmenu;

		/// <summary>
		/// MouseUp
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> MouseUp;

		/// <summary>
		/// MouseDown
		/// </summary>
		public event System.EventHandler<OzSVGMouseEventArgs> MouseDown;
		#endregion

		#endregion

		#region Drawing

		/// <summary>
		/// Empty here; the circle, image, line, polygon, polyline and rectangle classes override it
		/// to send their current GetJS script again.
		/// </summary>
		public virtual void Show()
		{
		}

		/// <summary>
		/// Serves the element-specific script stored in the element
		/// </summary>
		protected virtual string GetJS()
		{
			// An empty script is the default, so a subclass without an override, such as the
			// keypoint, gets an empty OnLoad.
			return "";
		}
		#endregion

		#region Out of browser event
		/// <summary>
		/// Gets the script for the SVG element reconstruction. Becareful when inheriting!
		/// </summary>
		public override void IndexB(OzHttpRequestParams r)
		{
			// OnLoad is rebuilt before the base handles the request, so a page reload draws the
			// element from the current model rather than from the state captured in the
			// constructor.
			this.OnLoad = this.GetJS();
			base.IndexB(r);
		}
		#endregion

		#region Event call

		public void CallOnSelectionEventOccured(OzSVGSelectionEventArgs e, OzSVG.SVGSelectionEvent eventType)
		{
			// The delegate is copied to a local before the null check, so removing a handler in
			// between cannot cause a null invocation; an enum value with no matching case leaves
			// it null and nothing is raised.
			EventHandler<OzSVGSelectionEventArgs> ev = null;
			switch (eventType)
			{
				case OzSVG.SVGSelectionEvent.SELECT: ev = this.Select;
					break;
				case OzSVG.SVGSelectionEvent.DESELECT: ev = this.Deselect;
					break;
					
			}

			if (ev != null)
				ev(this, e);
		}

		public void CallOnTransformationEventOccured(OzSVGTransformationEventArgs e, OzSVG.SVGTransformationEvent eventType)
		{
			EventHandler<OzSVGTransformationEventArgs> ev = null;
			switch (eventType)
			{
				case OzSVG.SVGTransformationEvent.MOVE: ev = this.Move;
					break;
				case OzSVG.SVGTransformationEvent.RESIZE: ev = this.Resize;
					break;
				case OzSVG.SVGTransformationEvent.ROTATE: ev = this.Rotate;
					break;
			}

			if (ev != null)
				ev(this, e);
		}

		public void CallOnMouseEventOccured(OzSVGMouseEventArgs e, OzSVG.SVGMouseEvent eventType)
		{
			EventHandler<OzSVGMouseEventArgs> ev = null;
			switch (eventType)
			{
				case OzSVG.SVGMouseEvent.CLICK: ev = this.Click;
					break;
				case OzSVG.SVGMouseEvent.DBLCLICK: ev = this.DoubleClick;
					break;
				case OzSVG.SVGMouseEvent.MOUSEENTER: ev = this.MouseEnter;
					break;
				case OzSVG.SVGMouseEvent.MOUSELEAVE: ev = this.MouseLeave;
					break;
				case OzSVG.SVGMouseEvent.MOUSECONTEXTMENU: ev = this.MouseContextmenu;
					break;
				case OzSVG.SVGMouseEvent.MOUSEUP: ev = this.MouseUp;
					break;
				case OzSVG.SVGMouseEvent.MOUSEDOWN: ev = this.MouseDown;
					break;
			}

			if (ev != null)
				ev(this, e);
		}
		#endregion

		public override void OnSocketActionReceived(OzHttpRequestParams request)
		{
			string eventType = string.Empty;
			string eventName = string.Empty;
			// Both eventType and event are required; the action is ignored if either is missing,
			// and also when eventType is none of the three handled strings.
			if (request.RequestParamList.TryGetValue("eventType", out eventType) && request.RequestParamList.TryGetValue("event", out eventName))
			{
				if (eventType == "selection")
				{
					// Enum.Parse ignores case here, so 'select' maps to SELECT; a name that
					// matches no member makes Enum.Parse throw.
					this.CallOnSelectionEventOccured(new OzSVGSelectionEventArgs(), (OzSVG.SVGSelectionEvent)Enum.Parse(typeof(OzSVG.SVGSelectionEvent), eventName, true));
				}
				else if (eventType == "transformation")
				{
					// The whole request parameter dictionary becomes the event's Attributes, so
					// the shape handlers read cx, x1, points, transform and so on from the same
					// parameters that carry eventType.
					this.CallOnTransformationEventOccured(new OzSVGTransformationEventArgs(request.RequestParamList), (OzSVG.SVGTransformationEvent)Enum.Parse(typeof(OzSVG.SVGTransformationEvent), eventName, true));
				}
				else if (eventType == "mouse")
				{
					this.CallOnMouseEventOccured(new OzSVGMouseEventArgs(), (OzSVG.SVGMouseEvent)Enum.Parse(typeof(OzSVG.SVGMouseEvent), eventName, true));
				}
			}
		}
	}

	/// <summary>
	/// Carries no data; a handler can tell which element fired only from the sender.
	/// </summary>
	public class OzSVGMouseEventArgs : EventArgs
	{
		#region Properties
		#endregion

		/// <summary>
		/// Creates a new instance of OzSVGMouseEventArgs
		/// </summary>
		public OzSVGMouseEventArgs()        
		{
		}
	}

	public class OzSVGSelectionEventArgs : EventArgs
	{
		#region Properties
		#endregion

		/// <summary>
		/// Creates a new instance of OzSVGSelectionEventArgs
		/// </summary>
		public OzSVGSelectionEventArgs()
		{
		}
	}

	/// <summary>
	/// Stores the dictionary reference it is given, so it shares its entries with the request it
	/// came from.
	/// </summary>
	public class OzSVGTransformationEventArgs : EventArgs
	{
		#region Properties
		public Dictionary<string, string> Attributes { get; private set; }
		#endregion

		/// <summary>
		/// Creates a new instance of OzSVGTransformationEventArgs with the parameters specified
		/// </summary>
		public OzSVGTransformationEventArgs(Dictionary<string, string> attributes)
		{
			this.Attributes = attributes;
		}
	}

	/// <summary>
	/// Mirrors an SVG polygon from an XDPolygon, sending its points and fill color to
	/// createPolygon.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Polygon : OzSVG
	{
		private XDPolygon Polygon;

		public OzSVG_Polygon(XDPolygon ln)
		{
			this.Polygon = ln;
			this.OnLoad = this.GetJS();

			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Polygon_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Polygon_Changed);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			// Points are flattened into one array, x then y for each point, with pairs joined by a
			// comma and two spaces, so two points give [x1, y1,  x2, y2].
			string jsCall = "createPolygon('" + this.ID + "', [" +
				string.Join(",  ", this.Polygon.Points.Select(p => p.X.FromDoubleInvariant() + ", " + p.Y.FromDoubleInvariant())) +
				"], '" + OzColorTranslator.ToHtml(this.Polygon.Color) + "');";
			return jsCall;
		}
		#endregion

		private void OzSVG_Polygon_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			//points="520,540,480,380,350,480,550,480,420,380" fill="transparent" stroke="BLACK" stroke-width="2"
			//matrix(1,0,0,1, 6,7)

			XDPoint[] points = null;
			string attr_points = string.Empty;
			if (e.Attributes.TryGetValue("points", out attr_points))
			{
				string[] values = attr_points.Split(new char[] { ',' });
				// The flat list is paired up: '520,540,480,380' splits into four pieces and so two
				// points, (520,540) and (480,380).
				points = new XDPoint[values.Length / 2];
				for (int i = 0; i < values.Length; i += 2)
				{
					points[i / 2] = new XDPoint(values[i].ToDoubleInvariant(), values[i + 1].ToDoubleInvariant());
				}
			}
			string attr_transform = string.Empty;

			if (e.Attributes.TryGetValue("transform", out attr_transform))
			{
				string[] values = attr_transform.Split(new char[] { ',' });
				double cx = values[values.Length - 2].ToDoubleInvariant();
				double cy = values[values.Length - 1].ToDoubleInvariant();
				// The shift is added to each parsed point in place before the new polygon is built
				// from them.
				foreach (var item in points)
				{
					item.X = item.X + cx;
					item.Y = item.Y + cy;
				}
			}
			// A new XDPolygon replaces the old one and keeps its color.
			this.Polygon = new XDPolygon(points, this.Polygon.Color);
		}

	}

	/// <summary>
	/// Mirrors an SVG polyline whose points can also be extended from the server through AddPoint.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Polyline : OzSVG
	{
		public XDPolyline Polyline { get; private set; }

		public OzSVG_Polyline(XDPolyline polyline)
		{
			this.Polyline = polyline;
			this.OnLoad = this.GetJS();

			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Polyline_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Polyline_Changed);
		}

		public void AddPoint(XDPoint p)
		{
			// Only the model changes here; the page sees the new point the next time Show or
			// IndexB builds the script.
			this.Polyline.Add(p);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			// Points are flattened as for the polygon, but pairs are joined by a single comma and
			// space, and the stroke width is appended instead of a color.
			string jsCall = "createPolyline('" + this.ID + "', [" +
				string.Join(", ", this.Polyline.Points.Select(p => p.X.FromDoubleInvariant() + ", " + p.Y.FromDoubleInvariant())) +
				"], " + this.Polyline.Width + ");";
			return jsCall;
		}
		#endregion

		private void OzSVG_Polyline_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			//points="520,540,480,380,350,480,550,480,420,380" fill="transparent" stroke="BLACK" stroke-width="2"
			//matrix(1,0,0,1, 6,7)

			XDPoint[] points = null;
			string attr_points = string.Empty;
			if (e.Attributes.TryGetValue("points", out attr_points))
			{
				string[] values = attr_points.Split(new char[] { ',' });
				points = new XDPoint[values.Length / 2];
				for (int i = 0; i < values.Length; i += 2)
				{
					points[i / 2] = new XDPoint(values[i].ToDoubleInvariant(), values[i + 1].ToDoubleInvariant());
				}
			}
			string attr_transform = string.Empty;

			if (e.Attributes.TryGetValue("transform", out attr_transform))
			{
				string[] values = attr_transform.Split(new char[] { ',' });
				double cx = values[values.Length - 2].ToDoubleInvariant();
				double cy = values[values.Length - 1].ToDoubleInvariant();
				foreach (var item in points)
				{
					item.X = item.X + cx;
					item.Y = item.Y + cy;
				}
			}
			// Only the parsed points are passed to the new XDPolyline.
			this.Polyline = new XDPolyline(points);
		}

	}

	/// <summary>
	/// Mirrors an SVG rectangle that is sent as a corner plus width and height but rebuilt from two
	/// corners.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Rectangle : OzSVG
	{
		private XDRectangle Rectangle;

		public OzSVG_Rectangle(XDRectangle rectangle)
		{
			this.Rectangle = rectangle;
			this.OnLoad = this.GetJS();

			this.Move += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Rectangle_Changed);
			this.Resize += new EventHandler<OzSVGTransformationEventArgs>(this.OzSVG_Rectangle_Changed);
		}

		#region OzSVG implementation
		public override void Show()
		{
			this.ExecuteInAllBrowsers(this.GetJS());
		}

		protected override string GetJS()
		{
			string jsCall = "createRectangle('" + this.ID + "', " + this.Rectangle.A.X.FromDoubleInvariant() + ", " +
				this.Rectangle.A.Y.FromDoubleInvariant() + ", " + this.Rectangle.Width.FromDoubleInvariant() + ", " + this.Rectangle.Height.FromDoubleInvariant() +
				", '" + OzColorTranslator.ToHtml(this.Rectangle.Color) +"');";
			return jsCall;
		}
		#endregion

		private void OzSVG_Rectangle_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			//<svg width="13" height="22"><rect x="0.5" y="0.5" width="12" height="21" fill="transparent" stroke="DarkMagenta" stroke-width="0.25" transform="matrix(1 0 0 1 88.5 163.5)"></svg>
			double x = 0.0;
			double y = 0.0;
			double width = 0.0;
			double height = 0.0;
			string attr_x = string.Empty;
			string attr_y = string.Empty;
			string attr_width = string.Empty;
			string attr_height = string.Empty;
			// If any of x, y, width or height is missing, all four stay 0.
			if (e.Attributes.TryGetValue("x", out attr_x) && e.Attributes.TryGetValue("y", out attr_y) && e.Attributes.TryGetValue("width", out attr_width) && e.Attributes.TryGetValue("height", out attr_height))
			{
				x = attr_x.ToDoubleInvariant();
				y = attr_y.ToDoubleInvariant();
				width = attr_width.ToDoubleInvariant();
				height = attr_height.ToDoubleInvariant();
			}

			string attr_transform = string.Empty;
			//the set attributes in javascript overwrite the initial ones so it has to be considered when recreating the new circle
			if (e.Attributes.TryGetValue("transform", out attr_transform))
			{
				//transform = matrix(1,0,0,1, -8,28)"
				string[] values = attr_transform.Split(new char[] { ',' });
				x = x + values[values.Length - 2].ToDoubleInvariant();
				y = y + values[values.Length - 1].ToDoubleInvariant();
			}
			// The constructor takes two corners, so x 10, y 20, width 30 and height 5 give the
			// corners (10,20) and (40,25); the color is kept.
			this.Rectangle = new XDRectangle(x, y, x + width, y + height, this.Rectangle.Color);
		}
	}
}
