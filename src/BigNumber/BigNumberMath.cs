/*
 * Generic number helpers over IBigNumber that build every intermediate value through the
 * interface's IClone, IConstruct and arithmetic methods, so one body serves any big-number type.
 */
using System;

namespace BigNumber
{
	public class BigNumberMath
	{
		public static BigNumberType Abs<BigNumberType>(BigNumberType number) where BigNumberType : IBigNumber
		{
			var result = (BigNumberType)number.IClone();
			if (result.IsNegative)
			{
				result.Negate();
			}
			return result;
		}

		/// <summary>
		/// Euclid's algorithm on IClone results: 12 and 18 step through divisors 12, 6 and 0,
		/// leaving 6.
		/// </summary>
		public static BigNumberType GCD<BigNumberType>(BigNumberType firstNumber, BigNumberType secondNumber) where BigNumberType : IBigNumber
		{
			var divisor = (BigNumberType)secondNumber.IClone();
			var dividend = (BigNumberType)firstNumber.IClone();

			while (!divisor.IsZero)
			{
				var previous = divisor;
				divisor = (BigNumberType)dividend.IMod(divisor);
				dividend = previous;
			}

			return dividend;
		}

		/// <summary>
		/// Square-and-multiply: for exponent 5, the odd step gives result b and exponent 4, then
		/// factor squares to b² and b⁴, and the last odd step gives b⁵. Negative exponents yield 0.
		/// </summary>
		public static BigNumberType Power<BigNumberType>(BigNumberType baseNumber, int exponent) where BigNumberType : IBigNumber
		{
			if (exponent < 0)
				return (BigNumberType)baseNumber.IConstruct("0");

			var result = (BigNumberType)baseNumber.IConstruct("1");
			var factor = (BigNumberType)baseNumber.IClone();

			if (exponent == 0)
				return result;

			if (exponent == 1)
				return factor;

			while (exponent > 0)
			{
				if ((exponent & 1) == 1)
				{
					result = (BigNumberType)result.IMul(factor);
					exponent--;
				}
				else
				{
					factor = (BigNumberType)factor.IMul(factor);
					exponent >>= 1;
				}
			}

			return result;
		}

		/// <summary>
		/// Newton iteration that stops once the next estimate stops shrinking; with truncating
		/// division, 10 goes 10, 5, 3, 3 and returns 3.
		/// </summary>
		public static BigNumberType SquareRoot<BigNumberType>(BigNumberType number) where BigNumberType : IBigNumber
		{
			if (number.IsNegative)
				throw new Exception("Squere root of negative numbers is not supported");

			if (number.IsZero)
				return (BigNumberType)number.IConstruct("0");

			if (number.IsOne)
				return (BigNumberType)number.IConstruct("1");

			var two = (BigNumberType)number.IConstruct("2");
			var current = (BigNumberType)number.IClone();
			var next = (BigNumberType)current.IAdd(number.IDiv(current)).IDiv(two);

			while (!current.IEqual(next))
			{
				if (current.ISmaller(next))
					return current;

				current = next;
				next = (BigNumberType)current.IAdd(number.IDiv(current)).IDiv(two);
			}

			return current;
		}

		/// <summary>
		/// Same remainder chain as GCD but without cloning and testing the divisor after each
		/// division: 18 and 12 give remainders 6 then 0, returning 6.
		/// </summary>
		public static BigNumberType HCF<BigNumberType>(BigNumberType firstNumber, BigNumberType secondNumber) where BigNumberType : IBigNumber
		{
			BigNumberType remainder;
			var dividend = firstNumber;
			var divisor = secondNumber;

			do
			{
				remainder = (BigNumberType)dividend.IMod(divisor);
				dividend = divisor;
				divisor = remainder;
			}
			while (!divisor.IsZero);

			return dividend;
		}
	}
}
