/*
 * Sorts a list in place by a key selector with a recursive quicksort, ascending or descending, and
 * returns the same list. Keys are computed lazily and cached per index, and Swap moves each key
 * with its element; the cache is cleared at the start of every sort because the selector may
 * differ between calls.
 */
#nullable disable

using System;
using System.Collections.Generic;

namespace Ozeki;

public class OzQuickSorting<T>
{
	private readonly int lastIndex;
	private List<T> elements;
	private object[] keyCache;

	public OzQuickSorting(List<T> items)
	{
		// The whole-list overloads sort indices 0 through lastIndex.
		int num = (elements = items).Count;
		lastIndex = num - 1;
		keyCache = new object[num];
	}

	private List<T> InnerSort<TKey>(Func<T, TKey> predicate, int start, int end, bool ascending)
	{
		// An empty list returns at once, which also keeps Quicksort from reading a pivot out of an
		// empty list.
		if (keyCache.Length == 0)
		{
			return elements;
		}
		Array.Clear(keyCache, 0, keyCache.Length);
		Comparer<TKey> comparer = Comparer<TKey>.Default;
		// Partitioning always covers indices 0 through lastIndex; start and start + end only mark
		// where recursion may stop early.
		Quicksort(predicate, 0, lastIndex, start, start + end, ascending, comparer);
		return elements;
	}

	public List<T> Sort<TKey>(Func<T, TKey> predicate)
	{
		return Sort(predicate, 0, lastIndex);
	}

	public List<T> Sort<TKey>(Func<T, TKey> predicate, int start, int end)
	{
		return InnerSort(predicate, start, end, ascending: true);
	}

	public List<T> SortDescending<TKey>(Func<T, TKey> predicate)
	{
		return SortDescending(predicate, 0, lastIndex);
	}

	public List<T> SortDescending<TKey>(Func<T, TKey> predicate, int start, int end)
	{
		return InnerSort(predicate, start, end, ascending: false);
	}

	private static bool Condition<TKey>(Comparer<TKey> comparer, TKey item1, TKey item2, bool ascending)
	{
		int num = comparer.Compare(item1, item2);
		if (!ascending)
		{
			return num > 0;
		}
		return num < 0;
	}

	private void Swap(int i, int j)
	{
		T val = elements[i];
		elements[i] = elements[j];
		elements[j] = val;
		object obj = keyCache[i];
		keyCache[i] = keyCache[j];
		keyCache[j] = obj;
	}

	private TKey GetItem<TKey>(int index, Func<T, TKey> predicate)
	{
		// A null entry means not yet computed, so a key whose value is null is recomputed on each
		// read.
		object obj = keyCache[index];
		if (obj != null)
		{
			return (TKey)obj;
		}
		TKey val = predicate(elements[index]);
		keyCache[index] = val;
		return val;
	}

	private bool Quicksort<TKey>(Func<T, TKey> predicate, int left, int right, int start, int end, bool ascending, Comparer<TKey> comparer)
	{
		int low = left;
		int high = right;
		T pivot = elements[(left + right) / 2];
		// The pivot's key comes from the selector, not keyCache, and stays fixed while its element
		// moves.
		TKey pivotKey = predicate(pivot);
		bool descending = !ascending;
		while (low <= high)
		{
			while (Condition(comparer, GetItem(low, predicate), pivotKey, ascending))
			{
				low++;
			}
			while (Condition(comparer, GetItem(high, predicate), pivotKey, descending))
			{
				high--;
			}
			if (low <= high)
			{
				Swap(low, high);
				low++;
				high--;
			}
		}
		if (left < high)
		{
			if (Quicksort(predicate, left, high, start, end, ascending, comparer))
			{
				return true;
			}
			// Returning true makes every caller return at once, so the remaining partitions are
			// left as they are.
			if (left > start && high > end)
			{
				return true;
			}
		}
		if (right > low)
		{
			if (Quicksort(predicate, low, right, start, end, ascending, comparer))
			{
				return true;
			}
			if (low > start && right > end)
			{
				return true;
			}
		}
		return false;
	}
}
