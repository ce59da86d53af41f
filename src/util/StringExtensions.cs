/*
 * String extension helpers for case-insensitive and multi-value comparison and for null-or-empty
 * checks. The rest are thin wrappers that send number formatting and parsing to DecimalUtils and
 * pay-code checks to Utils.
 */
using weltator.util;
using System;
using System.Linq;
using System.Text;

namespace weltator.util
{
    static class StringExtensions
    {

        /// <summary>
        /// Uses the static string.Equals, so two nulls compare equal and null against text is false
        /// rather than throwing.
        /// </summary>
        public static Boolean EqualsIgnoreCase(this string str1, string str2)
        {
            return string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// False for an empty list. Otherwise it is true when any entry equals source under ordinal
        /// comparison.
        /// </summary>
        public static Boolean EqualsAnyOne(this string source, params string[] strArr)
        {
            return strArr.Length >= 1 && strArr.Any(source.Equals);
        }

        /// <summary>
        /// 格式化金额，返回00.00格式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Format2(this string value)
        {
            return DecimalUtils.Format(value);
        }

        /// <summary>
        /// Same delegation as Format2.
        /// </summary>
        public static string Format(this string value) => DecimalUtils.Format(value);

        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
        public static bool NotEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>
        /// A null string yields 0 without calling DecimalUtils.Parse.
        /// </summary>
        public static float ToFloat(this string str)
        {
            return str == null ? 0 : DecimalUtils.Parse(str);
        }
        public static float Trim(this string value, int decimals) => DecimalUtils.Trim(value, decimals);
        public static float Parse(this string value) => DecimalUtils.Parse(value);
        public static int ParseInt(this string value) => DecimalUtils.ParseInt(value);
        public static bool IsPayAuthCode(this string code) => Utils.IsPayAuthCode(code);

        /// <summary>
        /// Without an explicit encoding, Encoding.Default is used. The bytes, and so
        /// GetBytesLength, therefore depend on the platform's default encoding.
        /// </summary>
        public static byte[] GetBytes(this String self, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }
            return encoding.GetBytes(self);
        }

        public static int GetBytesLength(this String self, Encoding encoding = null)
        {
            return GetBytes(self, encoding).Length;
        }

        /// <summary>
        /// Splits on commas and drops empty pieces, so "a,,b," yields just a and b.
        /// </summary>
        public static String[] SplitString(this string value)
        {
            char[] charArray = { ',' };
            return value.Split(charArray,StringSplitOptions.RemoveEmptyEntries);
        }

    }
}
