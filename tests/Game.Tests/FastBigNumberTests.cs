/*
 * Checks FastBigNumber arithmetic, signs, comparisons, radix-35 text and operator immutability
 * against exact decimal strings and fixed values, sharing the E30 constant.
 */
using BigNumber;
using Xunit;

public class FastBigNumberTests
{
	/// <summary>
	/// 10^30 is above both the long and the ulong range, so every operation on it needs more than
	/// 64 bits.
	/// </summary>
	private static readonly FastBigNumber E30 = new FastBigNumber("1000000000000000000000000000000");

	[Fact]
	public void ArithmeticPast64BitsIsExact()
	{
		FastBigNumber max = ulong.MaxValue;
		// ulong.MaxValue + 1 is 2^64, which would wrap to 0 in a ulong.
		Assert.Equal("18446744073709551616", (max + 1).ToString());
		// 10^30 squared plus 10^30 is 10^60 + 10^30: a 1, twenty-nine zeros, a 1, then thirty
		// zeros.
		Assert.Equal("1000000000000000000000000000001000000000000000000000000000000", (E30 * E30 + E30).ToString());
		Assert.Equal(E30, E30 * E30 / E30);
		Assert.Equal("999999999999999999999999999999", (E30 - 1).ToString());
		// The expected text is the exact decimal product 1.08 × 10^30, so the binary rounding of
		// the float factor must not reach the digits.
		Assert.Equal("1080000000000000000000000000000", E30.Multiply(1.08f).ToString());
		Assert.Equal(new FastBigNumber(70), new FastBigNumber(100).Multiply(0.7f));
		Assert.Equal(0.5f, new FastBigNumber(1).DivideAprox(2), 5);
		// A float keeps about seven significant digits, so the quotient near 10^30 is only checked
		// to within 10^24.
		Assert.Equal(1e30f, (E30 * E30).DivideAprox(E30), 1e24f);
	}

	[Fact]
	public void NegativeValuesAndIntegerDivisionTruncateTowardZero()
	{
		FastBigNumber minus7 = -7;
		Assert.True(minus7.IsNegative);
		// Truncation toward zero gives -3 for -7 / 2 where flooring would give -4, and the
		// remainder takes the sign of the dividend.
		Assert.Equal(new FastBigNumber(-3), minus7 / 2);
		Assert.Equal(new FastBigNumber(-1), minus7 % 2);
		Assert.Equal(new FastBigNumber(3), new FastBigNumber(7) / 2);
		Assert.Equal(new FastBigNumber(-1), new FastBigNumber(3) - 4);
		Assert.True((minus7 + 7).IsZero);
		Assert.Equal(-7, FastBigNumber.ToInt32(minus7));
		Assert.Equal(7u, BigNumberMath.Abs(minus7).ToUInt32());
		Assert.Equal(new FastBigNumber(6), BigNumberMath.GCD(new FastBigNumber(12), new FastBigNumber(18)));
		// The integer square root of 10 rounds down to 3.
		Assert.Equal(new FastBigNumber(3), BigNumberMath.SquareRoot(new FastBigNumber(10)));
	}

	[Fact]
	public void ComparesWithMixedOperandTypesAndNull()
	{
		FastBigNumber five = 5, none = null;
		Assert.True(five == 5 && five != 6 && five > 4u && five < short.MaxValue && five >= 5L && five <= new FastBigNumber(5));
		Assert.True(E30 > long.MaxValue && -E30 < long.MinValue);
		Assert.True(none == null && five != null && !(five == null) && !(null == five));
		// A null operand orders below any value.
		Assert.True(five > none && none < five);
		Assert.Equal(0, five.CompareTo(new FastBigNumber("5")));
		Assert.True(new BigNumberEqualityComparer<FastBigNumber>().Equals(five, new FastBigNumber(5)));
		Assert.Equal(five.GetHashCode(), new FastBigNumber(5).GetHashCode());
	}

	[Fact]
	public void Radix35RoundTripsExactly()
	{
		// The cases cover the default value, the largest one-digit value (34), the base itself
		// (35), negatives and a value past 10^60.
		foreach (var n in new[] { new FastBigNumber(), 34, 35, -1234567, E30 * E30 + 12345, -E30 })
		{
			var text = n.ToString(35);
			Assert.Equal(n, new FastBigNumber(text, 35));
			Assert.Equal(text, new FastBigNumber(text, 35).ToString(35));
		}
		Assert.Equal("10", new FastBigNumber(35).ToString(35));
		// Digit 34 is written as "y", so digits past 9 are letters.
		Assert.Equal("y", new FastBigNumber(34).ToString(35));
	}

	[Fact]
	public void OperatorsLeaveOperandsUnchanged()
	{
		FastBigNumber a = 1000, b = a;
		a += 1;
		a *= 3;
		// With b = 1000 this is 100 + 1000 - 2000 + 2000 + 1000 + 6 (1000 % 7) = 2106, which only
		// holds if no operator changed b along the way.
		var c = b / 10 + b - b * 2 + b.Multiply(2f) - (-b) + b % 7;
		Assert.Equal("1000", b.ToString());
		// 1000 + 1 = 1001, times 3 = 3003, while b still reads 1000.
		Assert.Equal(3003, FastBigNumber.ToInt32(a));
		// Adding zero still yields a new object, so a result never aliases its operand.
		Assert.False(ReferenceEquals(b, b + 0));
		Assert.Equal(new FastBigNumber(2106), c);
	}
}
