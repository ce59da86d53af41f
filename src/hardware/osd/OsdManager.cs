/*
 * Holds the one DiJieOsd instance and is the entry point other code uses for the customer display.
 * The display IP is cached per shop in LocalData and handed to the device by setIP, while init(ip)
 * starts the SDK later through TaskManager.PostDelay. Content and line-count calls are dropped
 * while Enable() is false, that is, while the device has no IP.
 */
using weltator.module.runnable;
using weltator.module.shop;
using weltator.util;
using System;

namespace weltator.hardware.osd
{
    public class OsdManager
    {
        private static OsdManager _mInstance;

        public static OsdManager Get()
        {
            return _mInstance ?? (_mInstance = new OsdManager());
        }

        private DiJieOsd mOsd;

        private string _mIp;

        private OsdManager()
        {
            mOsd = new DiJieOsd();
        }


        public void init(string ip)
        {
            // The SDK init is posted with a delay of 50 rather than run here, so Enable() may only
            // turn true after this method returns.
            TaskManager.PostDelay(() =>
            {
                mOsd.init(ip);
            }, 50, true);
        }

        public bool Enable()
        {
            return mOsd != null && mOsd.enable();
        }

        public void setIP(string ip)
        {
            // null is stored as "", which keeps the device disabled.
            if (ip == null)
                ip = "";
            var shopId = ShopConfigUtils.get()
                .GetShop().id;
            // The key is the shop id followed by "OSD_IP", so each shop keeps its own IP; _mIp is
            // updated in the same step.
            LocalData.Put(shopId + "OSD_IP", _mIp = ip);
            LogHelper.Info("setOsdIp：" + ip);
            mOsd?.setIP(ip);
        }

        public string getIp()
        {
            // Loaded from LocalData on first call, with "" when nothing is stored.
            if (_mIp == null)
            {
                var shopId = ShopConfigUtils.get()
                    .GetShop().id;
                _mIp = LocalData.Get(shopId + "OSD_IP", "");
            }

            return _mIp;
        }


        public void SetEmpty()
        {
            // The next Get() builds a new manager with a new DiJieOsd.
            _mInstance = null;
        }

        public void setContent(String content)
        {
            setContent(content, false);
        }

        public void setContent(String content, bool clear)
        {
            if (!Enable())
                return;
            // Results other than OK, such as ERROR or CANCEL, are only logged as warnings.
            mOsd.setContent(content, clear, result =>
            {
                if (result != Result.OK)
                {
                    LogHelper.Warn("setContent：" + result.ToString());
                }
            });
        }

        public void setLineNum(int num)
        {
            if (!Enable())
                return;
            mOsd?.setLineNum(num);
        }

        public Osd GetOsd()
        {
            return mOsd;
        }

        public void Release()
        {
            mOsd?.exit();
        }
    }
}
