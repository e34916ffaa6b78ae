/*
 * Deinterlacing choices, with zero meaning none and the remaining members numbered in sequence.
 */
namespace Ozeki.Common
{
    public enum DeinterlacingMethod
	{
		NO_DEINTERLACING = 0,
		DEINTERLACING_DUPLICATE,
		DEINTERLACING_BLEND,
		DEINTERLACING_MEDIAN,
		DEINTERLACING_EDGE_DETECT,
		DEINTERLACING_MEDIAN_THRESHOLD,
		DEINTERLACING_CAVT
	}
}
