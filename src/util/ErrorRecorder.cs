/*
 * Writes a warning to the local log, then posts the message to ApiClient.COMMIT_LOG both as "msg"
 * and inside a JSON object under "exception". One instance is created on first use and shared
 * through Get.
 */
using System;
using weltator.net;
using weltator.net.RestSharp;
using weltator.net.Result;

namespace weltator.util
{
    /// <summary>
    /// Logs an error and uploads it to the backend's error log without waiting. Never throws.
    /// </summary>
    public class ErrorRecorder
    {
        private static ErrorRecorder sInstance;

        public static ErrorRecorder Get()
        {
            return sInstance ?? (sInstance = new ErrorRecorder());
        }

        public void Commit(string msg)
        {
            try
            {
                LogHelper.Warn(msg);
                var map = new Map<string, string>();
                map.Put("msg", msg);
                // The "data" field is a JSON string, {"exception": msg}, not a nested object.
                map.Put("data", JsonUtils.toJson(new Map<string, object> { { "exception", msg } }));
                HttpRequester.Post<LorsaliaResult<object>>(ApiClient.COMMIT_LOG, map);
            }
            catch (Exception e)
            {
                LogHelper.Warn("ErrorRecorder.Commit", e);
            }
        }
    }
}
