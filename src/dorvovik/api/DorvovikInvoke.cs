/*
 * Routes requests from C# to the native dorvovik library and sends each answer back to the caller
 * that asked for it. Every public request takes the next seed id under a lock and stores the
 * caller's delegates in one of two static maps keyed by that id. It then calls DorvovikNative with
 * shared static forwarding delegates instead of the caller's own. Native code passes the seed id
 * back into OnDorvovikProcess, OnDorvovikFinish or OnDorvovikString, which look up the stored
 * delegates. SetAPIPathFile has to load the library first; until then every request is answered at
 * once with an error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace weltator.dorvovik.api
{
    /// <summary>
    /// Bridges the native dorvovik library to C#. Each request gets a seed id, and the native callback
    /// uses it to find the caller's delegates.
    /// </summary>
    public class DorvovikInvoke
    {
        // ------------------------------------------
        private struct DORVOVIKCallback
        {
            /// <summary>
            /// Called for progress reports. It may fire any number of times, because
            /// OnDorvovikProcess reads the map entry but leaves it in place.
            /// </summary>
            public CallbackResponse process;
            /// <summary>
            /// Called once at the end. OnDorvovikFinish removes the entry before invoking it, so
            /// later callbacks with the same seed id reach nobody.
            /// </summary>
            public CallbackResponse finish;
        }
        //---------------------------------------------------------------
        // public
        public delegate void CallbackResponse(int code, string subCode, string subMsg, string result);
        /// <summary>
        /// Takes the delegate out of the map, so each string request is answered at most once, and
        /// ignores unknown seed ids. The delegate runs after the lock is released, so it can start
        /// a new request without holding up other threads.
        /// </summary>
        public static void OnDorvovikString(int seedId, string result)
        {
            CallbackString c = null;

            lock (msLockObj)
            {
                if (msMapDorvovikString.ContainsKey(seedId))
                {
                    c = msMapDorvovikString[seedId];
                    msMapDorvovikString.Remove(seedId);
                }
            }

            if (c != null)
            {
                c(result);
            }
        }

        public delegate void CallbackString(string result);
        /// <summary>
        /// The callback is registered before the native call because DorvovikNative may answer
        /// synchronously on this thread, for example with "{}" when the library is not loaded.
        /// </summary>
        public static void DorvovikZimIdInitTest(String metainfo, String smileType, String smileFlag, CallbackString callback)
        {
            var seedId = 0;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikString[seedId] = callback;
            }

            msDorvovikNative.ZimIdInitTest(seedId, metainfo, smileType, smileFlag, msOnNativeAbcpstring);
        }

        //---------------------------------------------------------------
        // private
        private static int msSeedId = 256;
        /// <summary>
        /// Guards msSeedId and both maps, which are touched both by requesting methods and by
        /// native callbacks.
        /// </summary>
        private static readonly object msLockObj = new object();
        private static Dictionary<int, CallbackString> msMapDorvovikString = new Dictionary<int, CallbackString>();
        /// <summary>
        /// Requests with a process and finish pair; entries are removed only on finish, while
        /// single-string requests live in msMapDorvovikString.
        /// </summary>
        private static Dictionary<int, DORVOVIKCallback> msMapDorvovikCallback = new Dictionary<int, DORVOVIKCallback>();

        private static DorvovikNative msDorvovikNative = new DorvovikNative();

        /// <summary>
        /// Kept in static fields so these delegates stay reachable and are not garbage collected
        /// while native code may still call the function pointers marshalled from them.
        /// </summary>
        static DorvovikNative.CallbackDorvovikResponse msOnNativeProcess = OnDorvovikProcess;
        static DorvovikNative.CallbackDorvovikResponse msOnNativeFinish = OnDorvovikFinish;
        static DorvovikNative.CallbackDorvovikString msOnNativeAbcpstring = OnDorvovikString;

        //对C++端的回调
        public static void OnDorvovikProcess(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] String result)
        {
            // DORVOVIKCallback is a struct, so for an unknown seed id both delegates stay null and
            // nothing is invoked.
            var cb = new DORVOVIKCallback();
            cb.process = null;

            lock (msLockObj)
            {
                if (msMapDorvovikCallback.ContainsKey(seedId))
                {
                    cb = msMapDorvovikCallback[seedId];
                }
            }
            if (cb.process != null)
            {
                cb.process(code, subCode, subMsg, result);
            }
        }
        public static void OnDorvovikFinish(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] String result)
        {
            var cb = new DORVOVIKCallback();
            cb.finish = null;

            lock (msLockObj)
            {
                if (msMapDorvovikCallback.ContainsKey(seedId))
                {
                    cb = msMapDorvovikCallback[seedId];
                    // Removing the entry here ends the request; if a second finish arrives for the
                    // same id, the caller is not invoked again.
                    msMapDorvovikCallback.Remove(seedId);
                }
            }

            if (cb.finish != null)
            {
                cb.finish(code, subCode, subMsg, result);
            }
        }

        //---------------------------------------------------------------
        // -------- C# api - local mode ---------

        public static void SetAPIPathFile(string file)
        {
            // Must run before any request. Until the library is loaded, DorvovikNative answers
            // every call with an error straight away.
            msDorvovikNative.InitAPIDylib(file);
        }

        /// <summary>
        /// 厂商初始化
        /// </summary>
        public static void DorvovikInit(string appId, string appVersion, string json, CallbackResponse process, CallbackResponse finish)
        {
            // Same pattern as every process/finish request here: pair both delegates, register
            // them under a fresh seed id, then call native code with the static forwarders.
            // Example: with msSeedId at 256 this request gets 256 and the next one gets 257.
            int seedId = 0;
            var cb = new DORVOVIKCallback();
            cb.process = process;
            cb.finish = finish;

            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikCallback[seedId] = cb;
            }

            // If the library is missing, BPCallInit calls the finish forwarder synchronously. That
            // removes this entry and calls finish with code 3 before DorvovikInit returns.
            msDorvovikNative.BPCallInit(seedId, appId, appVersion, json, msOnNativeProcess, msOnNativeFinish);
        }

        /// <summary>
	    /// 获取元信息
	    /// </summary>
        public static void DorvovikGetMetaInfo(string appId, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            var cb = new DORVOVIKCallback();
            cb.process = process;
            cb.finish = finish;

            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikCallback[seedId] = cb;
            }

            msDorvovikNative.BPGetMetaInfo(seedId, appId, json, msOnNativeProcess, msOnNativeFinish);
        }

        /// <summary>
	    /// 获取外部访问BizId
	    /// </summary>
        public static void DorvovikGetBizTid(CallbackString callback)
        {
            var seedId = 0;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikString[seedId] = callback;
            }

            msDorvovikNative.GetBizTid(seedId, msOnNativeAbcpstring);
        }

        /// <summary>
        /// 启动服务对象
        /// </summary>
        public static void DorvovikStartService(String appId, String serviceCode, String json, CallbackResponse process, CallbackResponse finish)
        {
            var seedId = 0;
            var cb = new DORVOVIKCallback();
            cb.process = process;
            cb.finish = finish;

            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikCallback[seedId] = cb;
            }

            msDorvovikNative.BPStartService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public static void DorvovikStopService(String appId, String serviceCode, String json, CallbackResponse process, CallbackResponse finish)
        {
            var seedId = 0;
            var cb = new DORVOVIKCallback();
            cb.process = process;
            cb.finish = finish;

            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapDorvovikCallback[seedId] = cb;
            }

            msDorvovikNative.BPStopService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);
        }
    }
}
