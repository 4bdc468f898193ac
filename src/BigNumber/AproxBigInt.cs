/*
 * Approximates large signed numbers as a mantissa in millionths plus an order that counts
 * thousands, so the value is _data / 1,000,000 × 1000^_order; 1500 is stored as 1,500,000 at order
 * 1. The int and float constructors bring the mantissa under a billion in magnitude, and the
 * operators cut their results back below that bound. This lets two mantissas multiply within a
 * long and lets results be cast to int. Addition aligns orders before summing. Multiplication and
 * division renormalize through GetInteger or the int constructor. ToMoneyString prints the value
 * with a dollar sign and a thousands suffix.
 */
using System;
using UnityEngine;

namespace BigNumber
{
    [Serializable]
    public class AproxBigInt
    {
        /// <summary>
        /// Number of thousand-steps the mantissa is raised by: 0 is units, 1 is thousands, and each
        /// further step multiplies by 1000.
        /// </summary>
        public ushort _order;
        /// <summary>
        /// Mantissa in millionths at the current order, so 2,500,000 at order 1 is 2.5K.
        /// </summary>
        public long _data;

        private AproxBigInt()
        {
            _data = 0;
            _order = 0;
        }

        /// <summary>
        /// The loop counts thousand-groups, then the original value is scaled by 1000 per step
        /// toward order 2 so the mantissa ends in millionths. For 1500 the loop gives order 1 and
        /// one multiply makes 1,500,000. For 2,000,000,000 it gives order 3, and one divide makes
        /// 2,000,000.
        /// </summary>
        public AproxBigInt(int value)
        {
            int data = Math.Abs(value);
            ushort order = 0;
            while (data >= 1000)
            {
                data /= 1000;
                order++;
            }
            _order = order;
            // Restarts from the signed input; the divided copy only served to count the order.
            data = value;
            if (order < 2)
            {
                for (int j = order; j < 2; j++)
                {
                    data *= 1000;
                }
            }
            else if (order > 2)
            {
                for (int j = order; j > 2; j--)
                {
                    data /= 1000;
                }
            }
            _data = data;
        }

        /// <summary>
        /// Stores a raw mantissa in millionths as given, with no normalization.
        /// </summary>
        public AproxBigInt(int data, ushort order)
        {
            _data = data;
            _order = order;
        }

        /// <summary>
        /// Reads val as units at the given order, so (1.5f, 1) stores 1,500,000, which is 1.5K; the
        /// bound keeps the mantissa under a billion.
        /// </summary>
        public AproxBigInt(float val, ushort order)
        {
            if (Mathf.Abs(val) >= 1000000000f)
                throw new ArgumentException("val");

            _data = (long)(val * 1000000);
            _order = order;
        }

        private static readonly string[] Suffixes =
        {
            "", "K", "M", "B", "T", "Q"
        };

        /// <summary>
        /// Splits a product of two mantissas, which carries a 1e12 scale. kept follows magnitude
        /// only while magnitude is still a billion or more, so it stops at the first value below a
        /// billion. order counts every division down to below 1000.
        /// </summary>
        static void GetInteger(long product, out int data, out int order)
        {
            long magnitude = Math.Abs(product);

            long kept = Math.Abs(product);
            order = 0;
            while (magnitude >= 1000)
            {
                if (magnitude >= 1000000000)
                {
                    magnitude /= 1000;
                    kept = magnitude;
                }
                else
                {
                    magnitude /= 1000;
                }
                order++;
            }

            // kept is below a billion here, so the int cast fits; the sign comes back from the
            // product.
            data = (int)kept * Math.Sign(product);
        }

        public AproxBigInt Negate()
        {
            var res = new AproxBigInt();
            res._data = -this._data;
            res._order = _order;
            return res;
        }

        public override string ToString()
        {
            return ToMoneyString();
        }

        public string ToMoneyString(bool appendSign = true)
        {
            // Order 0 prints whole units only, and integer division drops the fraction, so
            // 2,500,000 shows as $2.
            if (_order == 0)
            {
                return string.Format("{0}{1:D}", appendSign ? "$" : string.Empty, _data / 1000000);
            }
            
            string suffix;
            if (_order < Suffixes.Length)
            {
                suffix = Suffixes[_order];
            }
            else
            {
                // Orders past the table use two letters: order 6 gives aa, 7 gives ab, and 32
                // gives ba.
                int twoLetterIndex = _order - Suffixes.Length;
                int first = twoLetterIndex / 26;
                int second = twoLetterIndex % 26;
                suffix = new String(new[] { (char)('a' + first), (char)('a' + second) });
            }

            return string.Format("{0}{1:F2}{2}", appendSign ? "$" : string.Empty, _data / 1000000f, suffix);
        }

        #region math

        public static AproxBigInt operator +(AproxBigInt leftSide, AproxBigInt rightSide)
        {
            // Orders more than two apart return the larger operand itself, since the smaller one
            // would be scaled down by a billion or more, below one unit of the mantissa.
            int orderDiff = leftSide._order - rightSide._order;

            if (orderDiff > 2) {
                return leftSide;
            }
            if (orderDiff < -2) {
                return rightSide;
            }

            int scale = 1;
            ushort order = leftSide._order;
            long data;

            // The larger-order mantissa is scaled up, added, then the sum is scaled back to the
            // larger order, and moves up an order while it holds a thousand or more. For example,
            // 1.5K + 500 gives 2,000,000,000 / 1000 = 2,000,000 at order 1, which is 2K.
            if (orderDiff > 0)
            {
                for (int i = orderDiff; i > 0; i--)
                {
                    scale *= 1000;
                }
                // orderDiff is at most 2, so scale is at most a million and the scaled mantissa
                // stays well inside a long.
                data = rightSide._data + leftSide._data * scale;
                order = leftSide._order;
            }
            else if (orderDiff < 0)
            {
                for (int i = orderDiff; i < 0; i++)
                {
                    scale *= 1000;
                }
                data = rightSide._data * scale + leftSide._data;
                order = rightSide._order;
            }
            else
            {
                data = rightSide._data + leftSide._data;
            }
            // A shrinking sum keeps the larger order: 1K + (-999) leaves mantissa 1000 at order 1,
            // which is 0.001K.
            data /= scale;
            for (; Math.Abs(data) >= 1000000000; order++)
            {
                data /= 1000;
            }

            return new AproxBigInt((int)data, order);
        }

        public static AproxBigInt operator -(AproxBigInt leftSide, AproxBigInt rightSide)
        {
            return leftSide + (rightSide.Negate());
        }

        public static AproxBigInt operator *(AproxBigInt leftSide, AproxBigInt rightSide)
        {
            int data;
            int order;
            // Each mantissa is below a billion, so the product stays under 1e18 and fits a long.
            GetInteger((leftSide._data * rightSide._data), out data, out order);
            // The raw product carries a 1e12 scale. For 2 × 3 at order 0, the product 6e12 yields
            // data 6,000,000 and order 4, and subtracting 4 leaves order 0, which is 6. A product
            // below order 0, such as 0.5 × 0.5, stays at order 0 with its mantissa scaled down.
            order -= (4 - leftSide._order - rightSide._order);
            // A negative order is raised to 0 by dropping thousands from the mantissa, so the
            // ushort cast below never sees a negative value.
            for (; order < 0; order++)
            {
                data /= 1000;
            }
            var res = new AproxBigInt();
            res._data = data;
            res._order = (ushort)order;
            return res;
        }

        public static AproxBigInt operator /(AproxBigInt leftSide, AproxBigInt rightSide)
        {
            if (leftSide == null)
                throw new ArgumentNullException("leftSide");

            if (rightSide == null)
                throw new ArgumentNullException("rightSide");

            if (rightSide._data == 0)
                throw new DivideByZeroException();

            // Both mantissas share the millionths scale, so their ratio is the quotient before
            // orders, shifted by 1000 per order of difference. For 6M / 2, the ratio 3 times 1000²
            // gives 3,000,000.
            float value = (float)leftSide._data / (float)rightSide._data;
            int orderDiff = leftSide._order - rightSide._order;
            if (orderDiff > 0)
            {
                for (int i = orderDiff; i > 0; i--)
                {
                    value *= 1000;
                }
            }
            else if (orderDiff < 0)
            {
                for (int i = orderDiff; i < 0; i++)
                {
                    value /= 1000;
                }
            }
            // Only the whole part of the quotient is kept, so 3 / 2 gives 1. A quotient past the
            // int range is scaled down by thousands first and its order raised to match.
            ushort order = 0;
            for (; Mathf.Abs(value) >= 1000000000f; order++)
            {
                value /= 1000;
            }
            // The int constructor renormalizes the quotient, and the thousands removed above are
            // added back to its order. 3,000,000 becomes 3,000,000 at order 2, which is 3M.
            var res = new AproxBigInt((int)value);
            res._order += order;
            return res;
        }

        #endregion
    }
}
