/*
 * An exception that carries a numeric error code alongside its message.
 */
using System;

namespace Ozeki
{
	class OzGalrotroException : Exception
	{
		public readonly int Code;
		public OzGalrotroException(int code, string message)
			: base(message)
		{
			this.Code = code;
		}
	}
}
