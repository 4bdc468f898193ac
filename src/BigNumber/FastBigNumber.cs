using System;
using System.Globalization;
using System.Numerics;

namespace BigNumber
{
	/// <summary>
	/// The game's money: a signed integer of any size. Operators return new numbers and leave their operands
	/// alone (cached numbers are shared); only Initialize and Negate change a number in place.
	/// </summary>
	[Serializable]
	public class FastBigNumber : IBigNumber, IComparable<FastBigNumber>, IComparable
	{
		private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

		private BigInteger _value;

		private FastBigNumber(BigInteger value)
		{
			_value = value;
		}

		public FastBigNumber() { }
		public FastBigNumber(int value) { _value = value; }
		public FastBigNumber(uint value) { _value = value; }
		public FastBigNumber(long value) { _value = value; }
		public FastBigNumber(ulong value) { _value = value; }
		public FastBigNumber(FastBigNumber other) { _value = other._value; }

		/// <summary>Decimal text, e.g. "21000000000000" or "-5".</summary>
		public FastBigNumber(string value)
		{
			Initialize(value);
		}

		/// <summary>Text in the given radix (2..36, digits 0-9 then a-z), as ToString(radix) writes it.</summary>
		public FastBigNumber(string value, int radix)
		{
			var text = value.Trim();
			var negative = text.StartsWith("-");
			BigInteger magnitude = BigInteger.Zero;
			for (var i = negative ? 1 : 0; i < text.Length; i++)
			{
				var digit = Digits.IndexOf(char.ToLowerInvariant(text[i]));
				if (digit < 0 || digit >= radix)
					throw new FormatException("Bad digit in '" + value + "' for radix " + radix);
				magnitude = magnitude * radix + digit;
			}
			_value = negative ? -magnitude : magnitude;
		}

		public void Initialize(string value)
		{
			_value = BigInteger.Parse(value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads one line of the TapCostCache text: the number's 32-bit digits as RpcCostCache.RpcCacheItem keeps
		/// them (Digits, least significant first), written in decimal and separated by commas; a leading '-' makes
		/// it negative.
		/// </summary>
		public static FastBigNumber IDFromString(string line)
		{
			var text = line.Trim();
			var negative = text.StartsWith("-");
			if (negative) text = text.Substring(1);
			var parts = text.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			BigInteger magnitude = BigInteger.Zero;
			for (var i = parts.Length - 1; i >= 0; i--)
				magnitude = (magnitude << 32) + uint.Parse(parts[i], CultureInfo.InvariantCulture);
			return new FastBigNumber(negative ? -magnitude : magnitude);
		}

		public bool IsZero { get { return _value.IsZero; } }
		public bool IsNegative { get { return _value.Sign < 0; } }
		public bool IsOne { get { return _value.IsOne; } }

		public static implicit operator FastBigNumber(int value) { return new FastBigNumber(value); }
		public static implicit operator FastBigNumber(uint value) { return new FastBigNumber(value); }
		public static implicit operator FastBigNumber(long value) { return new FastBigNumber(value); }
		public static implicit operator FastBigNumber(ulong value) { return new FastBigNumber(value); }

		public static FastBigNumber operator +(FastBigNumber a, FastBigNumber b) { return new FastBigNumber(a._value + b._value); }
		public static FastBigNumber operator -(FastBigNumber a, FastBigNumber b) { return new FastBigNumber(a._value - b._value); }
		public static FastBigNumber operator -(FastBigNumber a) { return new FastBigNumber(-a._value); }
		public static FastBigNumber operator ++(FastBigNumber a) { return new FastBigNumber(a._value + 1); }
		public static FastBigNumber operator *(FastBigNumber a, FastBigNumber b) { return new FastBigNumber(a._value * b._value); }
		// Integer division and remainder truncate toward zero, as C# integers do.
		public static FastBigNumber operator /(FastBigNumber a, FastBigNumber b) { return new FastBigNumber(a._value / b._value); }
		public static FastBigNumber operator %(FastBigNumber a, FastBigNumber b) { return new FastBigNumber(a._value % b._value); }

		// null equals only null and is smaller than any number.
		private static int Compare(FastBigNumber a, FastBigNumber b)
		{
			if (ReferenceEquals(a, b)) return 0;
			if (ReferenceEquals(a, null)) return -1;
			if (ReferenceEquals(b, null)) return 1;
			return a._value.CompareTo(b._value);
		}

		public static bool operator ==(FastBigNumber a, FastBigNumber b) { return Compare(a, b) == 0; }
		public static bool operator !=(FastBigNumber a, FastBigNumber b) { return Compare(a, b) != 0; }
		public static bool operator <(FastBigNumber a, FastBigNumber b) { return Compare(a, b) < 0; }
		public static bool operator >(FastBigNumber a, FastBigNumber b) { return Compare(a, b) > 0; }
		public static bool operator <=(FastBigNumber a, FastBigNumber b) { return Compare(a, b) <= 0; }
		public static bool operator >=(FastBigNumber a, FastBigNumber b) { return Compare(a, b) >= 0; }

		/// <summary>
		/// This times the coefficient, truncated toward zero. The float counts as the decimal it prints as
		/// (1.08f is 1.08), so 100 * 0.7f gives 70.
		/// </summary>
		public FastBigNumber Multiply(float coef)
		{
			if (float.IsNaN(coef) || float.IsInfinity(coef))
				throw new OverflowException("Multiply by " + coef);
			var text = coef.ToString("R", CultureInfo.InvariantCulture);
			var exp = 0;
			var expMark = text.IndexOfAny(new[] { 'E', 'e' });
			if (expMark >= 0)
			{
				exp = int.Parse(text.Substring(expMark + 1), CultureInfo.InvariantCulture);
				text = text.Substring(0, expMark);
			}
			var dot = text.IndexOf('.');
			if (dot >= 0)
			{
				exp -= text.Length - dot - 1;
				text = text.Remove(dot, 1);
			}
			var product = _value * BigInteger.Parse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
			return new FastBigNumber(exp >= 0 ? product * BigInteger.Pow(10, exp) : product / BigInteger.Pow(10, -exp));
		}

		/// <summary>The approximate ratio this / divisor as a float (infinite for a zero divisor).</summary>
		public float DivideAprox(FastBigNumber divisor)
		{
			var shift = (int)Math.Max(0, Math.Max(_value.GetBitLength(), divisor._value.GetBitLength()) - 1000);
			return (float)((double)(_value >> shift) / (double)(divisor._value >> shift));
		}

		public static int ToInt32(FastBigNumber value)
		{
			return (int)value._value;
		}

		public int ToInt32()
		{
			return (int)_value;
		}

		public uint ToUInt32()
		{
			return (uint)_value;
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>The number in the given radix (2..36, digits 0-9 then a-z); new FastBigNumber(text, radix) reads it back.</summary>
		public string ToString(int radix)
		{
			if (radix < 2 || radix > Digits.Length)
				throw new ArgumentOutOfRangeException("radix");
			if (_value.IsZero) return "0";
			var magnitude = BigInteger.Abs(_value);
			var chars = new System.Text.StringBuilder();
			while (!magnitude.IsZero)
			{
				BigInteger rem;
				magnitude = BigInteger.DivRem(magnitude, radix, out rem);
				chars.Insert(0, Digits[(int)rem]);
			}
			if (_value.Sign < 0) chars.Insert(0, '-');
			return chars.ToString();
		}

		public int CompareTo(FastBigNumber other)
		{
			return Compare(this, other);
		}

		public int CompareTo(object obj)
		{
			return Compare(this, obj as FastBigNumber);
		}

		public override bool Equals(object obj)
		{
			var other = obj as FastBigNumber;
			return !ReferenceEquals(other, null) && other._value == _value;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		#region IBigNumber

		public void Negate()
		{
			_value = -_value;
		}

		public IBigNumber IClone() { return new FastBigNumber(_value); }
		public IBigNumber IConstruct(string value) { return new FastBigNumber(value); }
		public IBigNumber IAdd(IBigNumber other) { return this + (FastBigNumber)other; }
		public IBigNumber IMul(IBigNumber other) { return this * (FastBigNumber)other; }
		public IBigNumber IDiv(IBigNumber other) { return this / (FastBigNumber)other; }
		public IBigNumber IMod(IBigNumber other) { return this % (FastBigNumber)other; }
		public bool IEqual(IBigNumber other) { return this == (FastBigNumber)other; }
		public bool ISmaller(IBigNumber other) { return this < (FastBigNumber)other; }

		#endregion
	}
}
