/*
 * Null-or-empty check and a multi-value string equality test.
 */
using System;

namespace weltator.util
{
    /// <summary>
    /// 文本类工具
    /// </summary>
    public class TextUtils
    {
        public static Boolean isEmpty(string value) => string.IsNullOrEmpty(value);


        /// <summary>
        /// True only when there are at least two arguments and all of them equal the first. A null
        /// first value matches only nulls. For example, ("a","a","a") and (null,null) are true,
        /// while ("a") and ("a",null) are false.
        /// </summary>
        public static bool Equals(params String[] strArr)
        {
            if (strArr.Length < 2)
            {
                return false;
            }
            var first = strArr[0];
            bool isNull = first == null;
            for (int j = 1; j < strArr.Length; j++)
            {
                var v = strArr[j];
                if (isNull)
                {
                    //如果第一个为Null
                    if (v != null)
                    {
                        return false;
                    }
                }
                else
                {
                    //如果第一个不为空需要判断是否相等
                    if (!first.Equals(v))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
