using System;
using weltator.module.database.dbhelper;

namespace weltator.util
{
    /// <summary>
    /// The per-shop key/value store: an in-memory copy of the shop's shop_config table, written
    /// through on every Put. Init selects the shop, whose id also names its database file.
    /// </summary>
    public static class LocalData
    {
        private static readonly object Locker = new object();

        private static Map<string, string> sData;

        private static string sShopId;

        public static void Init(string shopId)
        {
            lock (Locker)
            {
                Config.Set("SHOP_ID", shopId);
                sShopId = shopId;
                sData = DaoManager.Get().ShopConfigDao(shopId).InitAndQueryData();
            }
        }

        private static Map<string, string> Data()
        {
            // Before a login, the store of the shop last logged in is used.
            if (sData == null) Init(Config.Get("SHOP_ID"));
            return sData;
        }

        public static string Get(string key, string def = null)
        {
            lock (Locker)
            {
                try
                {
                    var data = Data();
                    return key != null && data.ContainsKey(key) ? data[key] : def;
                }
                catch (Exception e)
                {
                    LogHelper.Warn("LocalData.Get " + key, e);
                    return def;
                }
            }
        }

        public static T Get<T>(string key)
        {
            return JsonUtils.fromJson<T>(Get(key, ""), false);
        }

        /// <param name="expire">days until the value expires; 0 keeps it for good</param>
        public static void Put(string key, string value, float expire = 0)
        {
            lock (Locker)
            {
                value = value ?? "";
                Data().Put(key, value);
                long expireTime = expire > 0 ? DateUtils.getTimeStampSeconds() + (long)(expire * 86400) : 0;
                DaoManager.Get().ShopConfigDao(sShopId).SetValue(key, value, expireTime);
            }
        }

        public static void PutObj(string key, object value)
        {
            Put(key, JsonUtils.toJson(value));
        }
    }
}
