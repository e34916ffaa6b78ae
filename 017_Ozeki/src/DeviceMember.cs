/*
 * Pairs a reflected method with an alternating-color table; ToString returns only the method's
 * name.
 */
namespace Ozeki
{
	using System.Reflection;

	struct DeviceMember
	{
		public MethodInfo Method;
		public OzGPC_TableAlternatingColor Table;

		public DeviceMember( MethodInfo method, OzGPC_TableAlternatingColor table )
		{
			Method = method;
			Table = table;
		}

		public override string ToString()
		{
			return Method.Name;
		}
	}
}
