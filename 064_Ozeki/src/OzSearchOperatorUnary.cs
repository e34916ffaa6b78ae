/*
 * NOT node of the search tree. It evaluates its one child and returns every mailbox message
 * missing from the child's result. The complement is taken against the whole mailbox rather than
 * against a parent's set. Setting Child also sets the child's Parent, and a failure or exception
 * gives false with a null result.
 */
using System;
using System.Linq;

namespace Ozeki
{
	internal class OzSearchOperatorUnary : IOzSearchElement
	{
		public enum Type
		{
			NOT,
		}

		public IOzSearchElement Parent
		{
			get;
			set;
		}

		private IOzSearchElement _child;
		public IOzSearchElement Child
		{
			get
			{
				return _child;
			}
			set
			{
				_child = value;
				_child.Parent = this;
			}
		}

		public readonly Type MyType;

		public OzSearchOperatorUnary(Type type)
		{
			MyType = type;
		}

		public bool TryEvaluate(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result)
		{
			switch (MyType)
			{
				case Type.NOT:
					return tryDoOperationNOT(session, out result);
				default:
					result = null;
					return false;
			}
		}

		private bool tryDoOperationNOT(OzP_EmailImapServer session, out OzMessageDeliveryTask[] result)
		{
			result = null;
			try
			{
				OzMessageDeliveryTask[] resultChild;
				if (!Child.TryEvaluate(session, out resultChild))
				{
					return false;
				}
				// The mailbox is queried again here, so the complement covers all messages.
				// Example: a mailbox of [a, b, c] with child [b] gives [a, c].
				result = session.Mailbox.Select().Where(x => resultChild.Contains(x) == false).Query().ToArray();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return $"({MyType.ToString()} {_child?.ToString() ?? "?"})";
		}
	}
}
