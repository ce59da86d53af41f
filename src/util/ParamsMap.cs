/*
 * String-to-string map for building request parameters. Get returns null for a missing key. Both
 * Put overloads replace any existing value and return the map for chaining, and floats are stored
 * as their ToString text.
 */
using System;

namespace weltator.util
{
    /// <summary>
    /// 万能的参数对象，构建之后用作JSON/POST参数序列化
    /// </summary>
    public class ParamsMap : Map<String,String>
    {
        public String Get(String key)
        {
            return this.ContainsKey(key) ? this[key] : null;
        }

        public ParamsMap Put(String key, String value)
        {
            Put(key, value, KeyAlreadyExistAction.REPLACE);
            return this;
        }

        public ParamsMap Put(String key, float value)
        {
            return Put(key, value.ToString() ?? "");
        }
    }

    
}
