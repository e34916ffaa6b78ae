/*
 * AND/OR node of the search tree that evaluates the left child, then the right, and combines their
 * message arrays. AND keeps the left items also present on the right, in left order. OR appends to
 * the left result the right items not already in it. Assigning Left or Right also sets that
 * child's Parent. A child failure or any exception gives false with a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	internal class OzSearchOperationBinary : IOzSearchElement
	{
		public enum Type
		{
			AND,
			OR,
		}

		public IOzSearchElement Parent
		{
			get;
			set;
		}

		private IOzSearchElement _left;
		private IOzSearchElement _right;
		public IOzSearchElement Left
		{
			get
			{
				return _left;
			}
			set
			{
				// Setting Left to null throws here, because the new value's Parent is written
				// straight away; Right behaves the same.
				_left = value;
				_left.Parent = this;
			}
		}
		public IOzSearchElement Right
		{
			get
			{
				return _right;
			}
			set
			{
				_right = value;
				_right.Parent = this;
			}
		}

		public readonly Type MyType;

		public OzSearchOperationBinary(Type type)
		{
			MyType = type;
		}

		public bool TryEvaluate(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result)
		{
			switch (MyType)
			{
				case Type.AND:
					return tryDoOperationAND(session, out result);
				case Type.OR:
					return tryDoOperationOR(session, out result);
				default:
					result = null;
					return false;
			}
		}

		private bool tryDoOperationAND(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result)
		{
			result = null;
			try
			{
				OzMessageDeliveryTask[] resultLeft;
				OzMessageDeliveryTask[] resultRight;
				if (!Left.TryEvaluate(session, out resultLeft))
				{
					return false;
				}
				if (!Right.TryEvaluate(session, out resultRight))
				{
					return false;
				}
				// Example: left [a, b, c] and right [c, a] give [a, c], keeping the left side's
				// order.
				result = resultLeft
					.Where(x => resultRight.Contains(x))
					.ToArray();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool tryDoOperationOR(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result)
		{
			result = null;
			try
			{
				OzMessageDeliveryTask[] resultLeft;
				OzMessageDeliveryTask[] resultRight;
				if (!Left.TryEvaluate(session, out resultLeft))
				{
					return false;
				}
				if (!Right.TryEvaluate(session, out resultRight))
				{
					return false;
				}
				// Example: left [a, b] and right [b, d] give [a, b, d]; left items come first and
				// right duplicates of them are skipped.
				var resultList = new List<OzMessageDeliveryTask>();
				resultList.AddRange(resultLeft);
				// Contains do not remove duplicated elements.
				var resultR = resultRight
					.Where(x => resultList.Any(y => x == y) == false)
					.ToArray();
				resultList.AddRange(resultR);
				result = resultList.ToArray();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override string ToString()
		{
			// "?" stands for a child not yet assigned, so a partly built tree can still be
			// printed.
			var left = _left?.ToString() ?? "?";
			var right = _right?.ToString() ?? "?";
			return $"({left} {MyType.ToString()} {right})";
		}
	}
}
