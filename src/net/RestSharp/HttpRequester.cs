using System;
using System.Runtime.CompilerServices;
using System.Windows;
using RestSharp;
using weltator.@global;
using weltator.module.shop;
using weltator.net.util;
using weltator.util;

namespace weltator.net.RestSharp
{
    /// <summary>
    /// Form POSTs to the backend. A reply that parses is returned whatever its errcode; no reply,
    /// or one that does not parse, gives null. The caller's map is copied before the call returns,
    /// and the common parameters are added to the copy where the caller has not set them.
    /// </summary>
    internal static class HttpRequester
    {
        public static T PostSync<T>(string url, Map<string, string> prms, int timeoutSec = 30) where T : class
        {
            return Send<T>(url, WithCommonParams(prms), timeoutSec);
        }

        /// <summary>
        /// Does not wait. On the UI thread when there is one: success with any reply, else error
        /// with a message.
        /// </summary>
        public static void Post<T>(string url, Map<string, string> prms, Success<T> success = null, Error error = null) where T : class
        {
            var copy = WithCommonParams(prms);
            System.Threading.Tasks.Task.Run(() =>
            {
                var result = Send<T>(url, copy, 30);
                RunOnUiThread(() =>
                {
                    try
                    {
                        if (result != null) success?.Invoke(result);
                        else error?.Invoke(Constant.NET_ERROR_MSG);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Warn("HttpRequester callback " + url, e);
                    }
                });
            });
        }

        private static T Send<T>(string url, Map<string, string> prms, int timeoutSec) where T : class
        {
            try
            {
                var request = new RestRequest(Method.POST) { Timeout = timeoutSec * 1000 };
                foreach (var pair in prms) request.AddParameter(pair.Key, pair.Value ?? "");
                var response = new RestClient(url).Execute(request);
                return JsonUtils.fromJson<T>(response.Content);
            }
            catch (Exception e)
            {
                LogHelper.Warn("HttpRequester " + url, e);
                return null;
            }
        }

        private static Map<string, string> WithCommonParams(Map<string, string> prms)
        {
            var copy = new Map<string, string>();
            copy.PutAll(prms);
            Common(copy, "token", () => LocalData.Get("TOKEN", ""));
            Common(copy, "sessionid", () => LocalData.Get("SESSIONS_ID", ""));
            Common(copy, "shop_id", () => ShopConfigUtils.get().GetShopId() ?? Config.Get("SHOP_ID"));
            Common(copy, "cash_sn", DeviceUtils.getSN);
            Common(copy, "version", AppInfo.getVerNo);
            Common(copy, "timestamp", () => DateUtils.getTimeStampSeconds().ToString());
            Common(copy, "nonce_str", () => PubParamUtils.getRandomStr(16));
            return copy;
        }

        private static void Common(Map<string, string> map, string key, Func<string> value)
        {
            if (map.ContainsKey(key)) return;
            try
            {
                map.Put(key, value());
            }
            catch (Exception e)
            {
                LogHelper.Warn("HttpRequester param " + key, e);
            }
        }

        private static void RunOnUiThread(Action action)
        {
            bool onUi;
            try
            {
                onUi = InvokeOnUi(action);
            }
            catch (Exception)
            {
                // Without WPF (Mono) InvokeOnUi cannot even be compiled; there is no UI thread then.
                onUi = false;
            }
            if (!onUi) action();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InvokeOnUi(Action action)
        {
            if (Application.Current == null) return false;
            Application.Current.Dispatcher.Invoke(action);
            return true;
        }
    }
}
