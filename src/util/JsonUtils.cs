using System;
using Newtonsoft.Json;

namespace weltator.util
{
    /// <summary>
    /// Newtonsoft JSON. Neither method throws: toJson gives "" and fromJson gives default(T) on
    /// null, empty or invalid input. A field that does not fit is skipped, not the whole object.
    /// </summary>
    public static class JsonUtils
    {
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Error = (sender, args) =>
            {
                // Only a member's error is skipped; an error at the root still gives default(T).
                if (!string.IsNullOrEmpty(args.ErrorContext.Path)) args.ErrorContext.Handled = true;
            }
        };

        public static string toJson(object o)
        {
            try
            {
                return JsonConvert.SerializeObject(o, WriteSettings);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <param name="printErr">false where empty input is normal, so the parse error is not logged</param>
        public static T fromJson<T>(string json, bool printErr = true)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(json, ReadSettings);
            }
            catch (Exception e)
            {
                if (printErr) LogHelper.Warn("fromJson " + typeof(T).Name + ": " + json, e);
                return default(T);
            }
        }
    }
}
