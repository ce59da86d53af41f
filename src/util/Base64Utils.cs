/*
 * Converts between UTF-8 text and Base64. When a conversion throws, it logs a warning and returns
 * the input unchanged instead of raising an exception.
 */
using System;
using System.Text;

namespace weltator.util
{
    public static class Base64Utils
    {
        public static string decode(string base64)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception e)
            {
                LogHelper.Warn("base64Decode异常", e);
            }

            // Input that is not valid Base64 comes back as is, so the caller cannot tell it apart
            // from a successful decode.
            return base64;
        }

        public static string encode(string content)
        {
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
            }
            catch (Exception e)
            {
                LogHelper.Warn("base64Encode异常", e);
            }

            return content;
        }
    }
}
