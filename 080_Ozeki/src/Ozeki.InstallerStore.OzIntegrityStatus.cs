/*
 * Five-valued result of an integrity check; Unknown is the default zero value.
 */
using Ozeki;

namespace Ozeki
{
	public enum OzIntegrityStatus
	{
		Unknown,
		Missing,
		True,
		False,
		Error
	}
}
