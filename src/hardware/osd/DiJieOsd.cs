/*
 * Drives a text display through the DjOsdDll SDK, addressed by the stored IP and the fixed port
 * 6605. The IP is the only connection state: enable() is true while it is non-empty, and
 * setContent cancels at once without it. Content, clear and line-count calls do not call the SDK
 * directly. Each is wrapped in a SimpleTask and handed to TaskManager under "OSD", and the SDK's
 * short return code is turned into a Result for the callback.
 */
using weltator.module.runnable.task.result;
using weltator.util;
using System;
using System.Text;
using Newtonsoft.Json;
using TextUtils = weltator.util.TextUtils;
using Task = weltator.module.runnable.task.Task;
using weltator.module.runnable;

namespace weltator.hardware.osd
{
    /// <summary>
    /// 帝杰OSD
    /// </summary>
    public class DiJieOsd : Osd
    {
        /// <summary>
        /// Fixed text position passed to every WFOSD_set call; nothing in this class changes it.
        /// </summary>
        private int x = 10;
        private int y = 10;
        private String _mIp;

        /// <summary>
        /// Returns false for a null IP. Otherwise the IP is stored before the SDK call, so enable()
        /// turns true even when SDK init fails; an init that throws is logged and clears the IP
        /// again. The result is true only when the SDK returns 1.
        /// </summary>
        public bool init(String ip)
        {
            if (ip == null)
                return false;
            setIP(ip);
            int r = 0;
            try
            {
                r = DjOsdDll.initWfSDK(ip, port());
                LogHelper.Info("osd 初始化结果："+r);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "osd 初始化异常");
                setIP(null);
            }
            return r == 1;
        }

        public bool setIP(String ip)
        {
            _mIp = ip;
            return true;
        }
        /// <summary>
        /// 退出
        /// </summary>
        public void exit()
        {
            // Runs at once on the caller's thread, unlike the display calls that go through
            // Add2Task.
            DjOsdDll.exitWfSDK(_mIp, port());
        }

        public bool setLineNum(int num)
        {
            // Unlike setContent, this is queued even when no IP is set; OsdManager checks Enable()
            // before calling it.
            Add2Task(() =>
            {
                DjOsdDll.WFOSD_setOsdDisplayLineNum(num);
            });
            return true;
        }
        public void setContent(String content, bool clear, Action<Result> callback)
        {
            if (!enable())
            {
                callback?.Invoke(Result.CANCEL);
                return;
            }
            // The clear is submitted to the task queue before the set, and its result is discarded
            // because no callback is passed.
            if (clear)
            {
                clearContent(null);
            }
            Add2Task(() =>
            {
                // The SDK is given the length in GB2312 bytes, not chars: two Chinese chars plus
                // "12" measure 6 bytes, not 4.
                int len = Encoding.GetEncoding("GB2312").GetBytes(content).Length;
                short r = DjOsdDll.WFOSD_set(_mIp, port(), content, len, x, y);
                callback?.Invoke(ParseCode(r));
            });
        }

        /// <summary>
        /// Only 1 maps to OK; every other code, including 0 and negatives, becomes ERROR.
        /// </summary>
        private static Result ParseCode(int ret)
        {
            if (ret == 1)
            {
                return Result.OK;
            }
            else
            {
                switch (ret)
                {
                    default: return Result.ERROR;
                }
            }
        }

        public void clearContent(Action<Result> callback)
        {
            Add2Task(() =>
            {
                // The clear call also passes the device serial number from DeviceUtils.
                short r = DjOsdDll.WFOSD_clear(_mIp, port(), DeviceUtils.getSN());
                callback?.Invoke(ParseCode(r));
            });
        }

        public bool enable()
        {
            return !TextUtils.isEmpty(_mIp);
        }

        public int port()
        {
            return 6605;
        }

        /// <summary>
        /// All SDK work is submitted here with the same "OSD" key and the value 50; how they are
        /// used is up to TaskManager.
        /// </summary>
        private static void Add2Task(Action action)
        {
            TaskManager.Get().Add2Stack(new SimpleTask(action), "OSD", 50);
        }
    }
}
