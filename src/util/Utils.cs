/*
 * Pay authorization code checks, payment-method naming, phone masking and order-number generation.
 */
using System;

namespace weltator.util
{
    public class Utils
    {
        /// <summary>
        /// Accepts only 18- or 19-character codes that start with 6 or with one of the listed
        /// two-character prefixes. For example, "13" followed by 16 digits passes, and the same
        /// prefix at 17 characters fails.
        /// </summary>
        public static Boolean IsPayAuthCode(String code)
        {
            if (string.IsNullOrEmpty(code) || code.Length < 2)
            {
                return false;
            }
            string prefixTwo;
            string prefixOne = code.Substring(0, 1);
            if (prefixOne.Equals("6") && (code.Length == 18 || code.Length == 19))
            {
                return true;
            }
            prefixTwo = code.Substring(0, 2);
            return prefixTwo.EqualsAnyOne(
                    "10", "11", "12", "13", "14", "15",
                    "25", "26", "27", "28", "29", "30")
                    && (code.Length == 18 || code.Length == 19);
        }

        /// <summary>
        /// Only codes that IsPayAuthCode accepts reach the switch, which picks by first character.
        /// Prefixes 10 to 15 give 微信支付, 25 to 29 give 支付宝支付, 6 gives 银联支付, and 30 falls to the
        /// default 移动支付.
        /// </summary>
        public static String GetPayMethodByAuthCode(String code)
        {
            if (!IsPayAuthCode(code)) return "移动支付";
            if (code.StartsWith("fp")) return "支付宝支付"; //支付宝快捷生成的
            var prefix = code.Substring(0, 1);
            switch (prefix)
            {
                case "1":
                    return "微信支付";
                case "2":
                    return "支付宝支付";
                case "6":
                    return "银联支付";
                default:
                    return "移动支付";
            }
        }

        /// <summary>
        /// 获取掩盖电话，中间用****代替一部分
        /// </summary>
        /// <param name="tel"></param>
        /// <returns></returns>
        public static String GetMaskTel(String tel)
        {
            // Strings of 11 or more characters keep characters 0–2 and 7–10 around ****, so
            // 12345678901 becomes 123****8901. Anything past the eleventh character is dropped,
            // and shorter input is returned unchanged.
            if (tel.Length >= 11)
            {
                tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
            }
            return tel;
        }








        /// <summary>
        /// 获取订单号
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static String GenNo(String prefix = "")
        {
            // The result is the prefix, then a 14-digit local yyyyMMddHHmmss timestamp, then a
            // number from 10000 to 99998, since Random.Next excludes its upper bound. Calls within
            // the same second differ only in that random part.
            var r = new Random();
            long ran = r.Next(10000, 99999);
            return prefix + String.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + ran;
        }

    }
}
