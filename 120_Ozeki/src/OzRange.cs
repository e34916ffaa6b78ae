/*
 * Holds a start index and an element count, set by the constructor.
 */
#nullable disable
namespace Ozeki;

public struct OzRange
{
	public int StartIndex;

	public int Count;

	public OzRange(int start, int count)
	{
		StartIndex = start;
		Count = count;
	}
}
