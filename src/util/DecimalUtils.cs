/*
 * Parses, rounds and formats numeric values for amounts and quantities. The parse methods catch
 * every exception through Safe and return 0, so malformed, null or overflowing input looks like
 * zero to callers. Rounding uses MidpointRounding.AwayFromZero, so 2.125 at 2 decimals becomes
 * 2.13 and not 2.12. The Trim family returns float and Trim2decimal returns decimal.
 */
using System;
using System.Globalization;

namespace weltator.util
{
    public static class DecimalUtils
    {
        public static int ParseInt(string value)
        {
            return Safe<int>(() => int.Parse(value));
        }

        public static long ParseLong(string value)
        {
            return Safe<long>(() => long.Parse(value));
        }

        /// <summary>
        /// float.Parse follows the current culture, so decimal and group separators depend on the
        /// machine's locale.
        /// </summary>
        public static float Parse(string value)
        {
            return Safe<float>(() => float.Parse(value));
        }

        public static float Trim(double value, int decimals = 2)
        {
            return (float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public static float Trim(decimal value, int decimals = 2)
        {
            return (float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public static decimal Trim2decimal(double value, int decimals = 2)
        {
            return Math.Round(new decimal(value), decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Parses with the invariant culture and, unlike Parse, lets bad input throw.
        /// </summary>
        public static decimal Trim2decimal(string value, int decimals = 2)
        {
            return Math.Round(decimal.Parse(value, CultureInfo.InvariantCulture), decimals,
                MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Subtracts in double and then rounds, so 0.3 - 0.1 yields 0.2 and not 0.19999….
        /// </summary>
        public static decimal Diff(double v1, double v2, int decimals = 2)
        {
            return Trim2decimal(v1 - v2, decimals);
        }


        /// <summary>
        /// Compares after rounding both sides, so 1.004 and 1.0 are equal at 2 decimals.
        /// </summary>
        public static bool Compare(double v1, double v2, int decimals = 2)
        {
            return Trim2decimal(v1, decimals) == Trim2decimal(v2, decimals);
        }

        public static float Trim(string value, int decimals = 2)
        {
            return Trim(Parse(value), decimals);
        }

        public static string Trim2Str(double value, int decimals = 2)
        {
            return Trim(value, decimals) + "";
        }

        /// <summary>
        /// Rounds toward negative infinity: 1.239 at 2 decimals gives 1.23, and -1.231 gives -1.24.
        /// </summary>
        public static float Down(double value, int decimals = 2)
        {
            double tmp = Math.Pow(10, decimals);
            return (float)(Math.Floor(value * tmp) / tmp);
        }

        public static String Format(float value)
        {
            return value.ToString("0.00");
        }

        public static String Format(string value)
        {
            // Unparsable text formats as 0.00.
            return Trim(value).ToString("0.00");
        }

        public static String Format3(float value)
        {
            return value.ToString("0.000");
        }

        public static String Format4(float value)
        {
            return value.ToString("0.0000");
        }

        private static T Safe<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        public static int parse2fen(string value)
        {
            return parse2fen(Trim(value));
        }

        /// <summary>
        /// Converts yuan to whole fen, so "12.34" becomes 1234. Rounding to 4 decimals before the
        /// int cast means a product just below a whole number, such as 1233.9999, becomes 1234
        /// instead of truncating to 1233.
        /// </summary>
        public static int parse2fen(float value)
        {
            return (int)Trim(value * 100, 4);
        }

        public static decimal mul(float v1, float v2, int decimals = 2)
        {
            // Multiplies in float, widens the result to double, then rounds it to a decimal.
            return Trim2decimal(v1 * v2, decimals);
        }
    }
}
