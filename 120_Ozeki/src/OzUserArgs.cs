/*
 * Event arguments that carry the OzUser an event is about, set once in the constructor.
 */
using System;

namespace Ozeki
{
	public class OzUserArgs : EventArgs
	{
		public OzUser User { get; private set; }

		public OzUserArgs(OzUser user)
		{
			User = user;
		}
	}
}
