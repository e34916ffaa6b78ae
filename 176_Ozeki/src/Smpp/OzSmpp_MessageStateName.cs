/*
 * Numbers message states 0 through 9, so an unset value reads as Scheduled.
 */
namespace Ozeki.Smpp
{
	//ozeki specific enums
	public enum OzSmpp_MessageStateName
	{
		Scheduled = 0,
		Enroute = 1,
		Delivered = 2,
		Expired = 3,
		Deleted = 4,
		Undeliverable = 5,
		Accepted = 6,
		Unknown = 7,
		Rejected = 8,
		Skipped = 9
	}
}
