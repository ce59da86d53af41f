/*
 * Extension methods that forward float, double and decimal values to DecimalUtils for rounding,
 * formatting and conversion, plus float comparisons built on CompareTo.
 */
namespace weltator.util
{
    internal static class DecimalExtensions
    {
        public static float ToFloat(this decimal value, int scale = 2)
        {
            return DecimalUtils.Trim(value, scale);
        }

        /// <summary>
        /// The float is widened to double before rounding, so its binary representation error
        /// reaches the decimal before scale is applied.
        /// </summary>
        public static decimal ToDecimal(this float value, int scale = 2)
        {
            return DecimalUtils.Trim2decimal(value, scale);
        }

        public static float Trim(this float value, int scale = 2)
        {
            return DecimalUtils.Trim(value, scale);
        }

        public static float Trim(this double value, int scale = 2)
        {
            return DecimalUtils.Trim(value, scale);
        }

        public static string Trim2Str(this float value, int scale = 2)
        {
            return DecimalUtils.Trim2Str(value, scale);
        }

        public static string Format(this float value)
        {
            return DecimalUtils.Format(value);
        }


        public static string Format3(this float value)
        {
            return DecimalUtils.Format3(value);
        }


        public static string Format4(this float value)
        {
            return DecimalUtils.Format4(value);
        }


        /// <summary>
        /// float.CompareTo returns exactly -1, 0 or 1. It treats NaN as below every number and
        /// equal to itself, so NaN.Gt(x) is false and x.Gt(NaN) is true.
        /// </summary>
        public static bool Gt(this float self, float another)
        {
            return self.CompareTo(another) == 1;
        }

        /// <summary>
        /// Both bounds are exclusive: 2f.Between(1, 3) is true and 1f.Between(1, 3) is false. When
        /// v1 is above v2, nothing is between them.
        /// </summary>
        public static bool Between(this float self, float v1, float v2)
        {
            return Gt(self, v1) && Lt(self, v2);
        }

        public static bool Lt(this float self, float another)
        {
            return self.CompareTo(another) == -1;
        }

        /// <summary>
        /// This is an exact comparison with no tolerance, so values that differ only by float
        /// rounding are unequal. NaN.Eq(NaN) is true.
        /// </summary>
        public static bool Eq(this float self, float another)
        {
            return self.CompareTo(another) == 0;
        }
    }
}
