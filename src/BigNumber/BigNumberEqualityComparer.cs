/*
 * Compares IBigNumber values with IEqual for hashed collections; two nulls are equal and one null
 * is unequal, and hashes come from ToString, so equal numbers must print alike.
 */
using System.Collections.Generic;

namespace BigNumber
{
	public class BigNumberEqualityComparer<T> : IEqualityComparer<T> where T : IBigNumber
	{
		public bool Equals(T x, T y)
		{
			if (x == null && y == null)
				return true;

			if (x == null || y == null)
				return false;

			return x.IEqual(y);
		}

		public int GetHashCode(T obj)
		{
			return obj.ToString().GetHashCode();
		}
	}
}
