/*
 * Defines the base shape model, which by default has an empty name, black color and no points, and
 * the event arguments that carry one or more shapes.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class ShapeArgs : EventArgs
	{
		public IEnumerable<XDBase> Shapes;

		/// <summary>
		/// Each constructor but the last makes a new list; the last keeps the given sequence
		/// itself.
		/// </summary>
		public ShapeArgs()
		{
			this.Shapes = new List<XDBase>();
		}

		public ShapeArgs(XDBase shape)
		{
			this.Shapes = new List<XDBase>();
			((List<XDBase>)this.Shapes).Add(shape);
		}

		public ShapeArgs(IEnumerable<XDBase> shapes)
		{
			this.Shapes = shapes;
		}
	}

	public class XDBase : OzManagedItemWithName
	{
		public virtual List<XDPoint> GetPoints()
		{
			return new List<XDPoint>();
		}

		public virtual string ShapeName
		{
			get { return _shapeName; }
			set { _shapeName = value; }
		}

		public virtual XDIndexedShape ConvertToIndexed()
		{
			return new XDIndexedShape();
		}

		private string _shapeName = "";

		private OzColor _col = OzColor.Black;

		public virtual OzColor Color
		{
			get { return _col; }
			set { _col = value; }
		}

		public virtual object Clone()
		{
			return this.M.Fork();
		}
	}
}
