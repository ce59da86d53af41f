using System.Security.Cryptography;
using System.Text;

namespace weltator.util
{
    public static class EncryptUtils
    {
        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes; null counts as "".
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                var sb = new StringBuilder();
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The EAN-13 (GS1) check digit of the digits given: weight 3 on the rightmost digit,
        /// alternating with 1 leftwards. Throws on a non-digit.
        /// </summary>
        public static string GetEAN13CheckCode(string code)
        {
            int sum = 0;
            for (int i = 0; i < code.Length; i++)
            {
                int digit = int.Parse(code[code.Length - 1 - i].ToString());
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            return ((10 - sum % 10) % 10).ToString();
        }

        /// <summary>
        /// One check digit for a coupon code, by the same rule as GetEAN13CheckCode; a character
        /// other than a digit counts as its code mod 10. Never throws.
        /// </summary>
        public static string GenCouponCheckCode(string code)
        {
            var digits = new StringBuilder();
            foreach (var c in code ?? "") digits.Append(char.IsDigit(c) ? c - '0' : c % 10);
            return GetEAN13CheckCode(digits.ToString());
        }
    }
}
