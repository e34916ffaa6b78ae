/*
 * Sorts objects by the length of their ToString() text, longest first, because y's length is
 * compared against x's.
 */
using System.Collections;

namespace CyneTra
{
	public class LengthComparer : IComparer
	{
		#region IComparer Members

		int IComparer.Compare(object x, object y)
		{
			// Null elements throw, since ToString is called on both arguments.
			return new CaseInsensitiveComparer().Compare(y.ToString().Length,x.ToString().Length);
		}

		#endregion
	}
}
