/*
 * Sequence helpers and composable predicate trees: Range and FirstItem read an enumerable lazily,
 * while True, False, Or, And and Not build Expression<Func<T, bool>> predicates that chain from a
 * seed.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki;

public static class OzExtension
{
	/// <summary>
	/// Skips start elements, then yields up to count; e.g. start 2, count 3 over a to f gives c, d,
	/// e, and a source shorter than start yields nothing.
	/// </summary>
	public static IEnumerable<T> Range<T>(this IEnumerable<T> source, int start, int count)
	{
		using IEnumerator<T> iterator = source.GetEnumerator();
		while (start > 0 && iterator.MoveNext())
		{
			start--;
		}
		if (start <= 0)
		{
			while (iterator.MoveNext() && count > 0)
			{
				count--;
				yield return iterator.Current;

			}
		}
	}

	/// <summary>
	/// Empty input gives default(T).
	/// </summary>
	public static T FirstItem<T>(this IEnumerable<T> source)
	{
		T result = default(T);
		foreach (T item in source)
		{
			return item;
		}
		return result;
	}

	public static Expression<Func<T, bool>> True<T>()
	{
		return (T f) => true;
	}

	public static Expression<Func<T, bool>> False<T>()
	{
		return (T f) => false;
	}

	public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
	{
		// A null side is treated as absent.
		if (expr1 == null && expr2 == null)
		{
			return null;
		}
		if (expr1 == null && expr2 != null)
		{
			return expr2;
		}
		if (expr1 != null && expr2 == null)
		{
			return expr1;
		}
		// Invoking expr2 with expr1's parameters lets lambdas with distinct parameter objects
		// combine.
		InvocationExpression right = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
		return Expression.Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, right), expr1.Parameters);
	}

	public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
	{
		if (expr1 == null && expr2 == null)
		{
			return null;
		}
		if (expr1 == null && expr2 != null)
		{
			return expr2;
		}
		if (expr1 != null && expr2 == null)
		{
			return expr1;
		}
		InvocationExpression right = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
		// Same rebinding as Or, joined with short-circuit AndAlso.
		return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(expr1.Body, right), expr1.Parameters);
	}

	public static Expression<Func<T, bool>> Not<T>(this Expression<Func<T, bool>> one)
	{
		ParameterExpression parameterExpression = one.Parameters[0];
		return Expression.Lambda<Func<T, bool>>(Expression.Not(one.Body), parameterExpression);
	}

	/// <summary>
	/// The body is only a call to the captured delegate.
	/// </summary>
	public static Expression<Func<T, TResult>> ToExpression<T, TResult>(this Func<T, TResult> method)
	{
		return (T x) => method(x);
	}
}
