using System;
using System.Text;

namespace weltator.net.util
{
    public static class PubParamUtils
    {
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static readonly Random Random = new Random();

        /// <summary>
        /// Letters and digits only, so the result is safe as a file name.
        /// </summary>
        public static string getRandomStr(int len)
        {
            var sb = new StringBuilder(len);
            lock (Random)
            {
                for (int i = 0; i < len; i++) sb.Append(Chars[Random.Next(Chars.Length)]);
            }
            return sb.ToString();
        }
    }
}
