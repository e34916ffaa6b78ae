#nullable disable

using System;
using System.Collections.Generic;

namespace Ozeki;

public class OzQuickSorting<T>
{
	private readonly int count;
	private List<T> elements;
	private object[] array;

	public OzQuickSorting(List<T> items)
	{
		// The count field holds the last index, so the whole-list overloads sort indices 0 through
		// count.
		int num = (elements = items).Count;
		count = num - 1;
		// Cache of keys computed so far, kept at the same index as its element; a null slot means
		// "not computed yet".
		array = new object[num];
	}

	/// <summary>
	/// The window is start through start + end; recursion stops once both sides outside it are left
	/// only partitioned.
	/// </summary>
	private List<T> InnerSort<TKey>(Func<T, TKey> predicate, int start, int end, bool flag)
	{
		// An empty list is returned unchanged.
		if (array.Length == 0)
		{
			return elements;
		}
		Array.Clear(array, 0, array.Length);
		Comparer<TKey> comparer = Comparer<TKey>.Default;
		Quicksort(predicate, 0, count, start, start + end, flag, comparer);
		return elements;
	}

	public List<T> Sort<TKey>(Func<T, TKey> predicate)
	{
		return Sort(predicate, 0, count);
	}

	public List<T> Sort<TKey>(Func<T, TKey> predicate, int start, int end)
	{
		return InnerSort(predicate, start, end, flag: true);
	}

	public List<T> SortDescending<TKey>(Func<T, TKey> predicate)
	{
		return SortDescending(predicate, 0, count);
	}

	public List<T> SortDescending<TKey>(Func<T, TKey> predicate, int start, int end)
	{
		return InnerSort(predicate, start, end, flag: false);
	}

	/// <summary>
	/// In ascending mode this is true when item1 sorts before item2; in descending mode, when it
	/// sorts after.
	/// </summary>
	private static bool Condition<TKey>(Comparer<TKey> comparer, TKey item1, TKey item2, bool flag)
	{
		int num = comparer.Compare(item1, item2);
		if (!flag)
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
		// The cached keys move with their elements, so each key stays paired with its item.
		object obj = array[i];
		array[i] = array[j];
		array[j] = obj;
	}

	private TKey GetItem<TKey>(int index, Func<T, TKey> predicate)
	{
		object obj = array[index];
		if (obj != null)
		{
			return (TKey)obj;
		}
		TKey val = predicate(elements[index]);
		array[index] = val;
		return val;
	}

	private bool Quicksort<TKey>(Func<T, TKey> predicate, int left, int right, int start, int end, bool flag, Comparer<TKey> comparer)
	{
		int num = left;
		int num2 = right;
		// The pivot key is computed directly rather than through the cache.
		T arg = elements[(left + right) / 2];
		TKey item = predicate(arg);
		bool flag2 = !flag;
		while (num <= num2)
		{
			while (Condition(comparer, GetItem(num, predicate), item, flag))
			{
				num++;
			}
			// The inverted flag stops the right scan at keys that belong on the left.
			while (Condition(comparer, GetItem(num2, predicate), item, flag2))
			{
				num2--;
			}
			if (num <= num2)
			{
				Swap(num, num2);
				num++;
				num2--;
			}
		}
		if (left < num2)
		{
			if (Quicksort(predicate, left, num2, start, end, flag, comparer))
			{
				return true;
			}
			// Stop once this partition lies past the window on both ends, since nothing further
			// can change the window.
			if (left > start && num2 > end)
			{
				return true;
			}
		}
		if (right > num)
		{
			if (Quicksort(predicate, num, right, start, end, flag, comparer))
			{
				return true;
			}
			if (num > start && right > end)
			{
				return true;
			}
		}
		return false;
	}
}
