/*
 * Names destination kinds from 1, so a default 0 matches none.
 */
#pragma warning disable 1591

namespace Ozeki.Smpp
{
	//ozeki specific enums
	public enum OzSmpp_DestFlagName
	{
		SmeAddress = 1,
		DistributionListName = 2,
		Unknown = 3
	}
}

#pragma warning restore 1591
