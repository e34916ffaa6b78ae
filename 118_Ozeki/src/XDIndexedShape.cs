/*
 * Base indexed shape whose SetIndex, GetIndex and Clone do nothing, return 0 and return null,
 * while ShapeName and OzColor read the protected shape.
 */
using System;

namespace Ozeki
{
	public class XDIndexedShape : ICloneable
	{
		protected XDBase shape;

		public virtual void SetIndex(XDPoint p, int index)
		{
		}

		public virtual int GetIndex(XDPoint p)
		{
			return 0;
		}

		public virtual object Clone()
		{
			return null;
		}

		public virtual string ShapeName
		{
			get { return shape.ShapeName; }
		}

		public virtual int OzColor
		{
			get { return CyneTraStrings.ToInt(shape.Color); }
		}
	}
}
