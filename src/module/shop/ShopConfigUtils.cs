/*
 * Caches the current shop's data in one process-wide instance and persists each item in LocalData
 * under its own key: the shop, its ShopConf, ShopSetConfig, ShopConfigList, LocalConfig, the
 * current staff, the staff list and the ProGeneralities list. A save method writes both storage
 * and the cache field in one step, and the matching getter returns the cached object or
 * deserializes it from the same key on first use. Most public methods forward a single setting
 * from one of the three config objects. Two counter helpers derive the next hang-up and serial
 * numbers per day and shop from Config. SetEmpty drops the instance so the next get() reloads
 * everything from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.product.model;
using weltator.module.shop.model;
using weltator.util;

namespace weltator.module.shop
{
    /**
     * 本地店铺和收银员数据
     */
    public class ShopConfigUtils
    {
        /// <summary>
        /// Created lazily by get() and set back to null by SetEmpty.
        /// </summary>
        private static ShopConfigUtils sInstance;

        /// <summary>
        /// Each cache field below is filled by its save method or on first read from LocalData, and
        /// stays until SetEmpty.
        /// </summary>
        private Shop mShop;
        private ShopConf mShopConfig;
        private Staff mStaff;
        private List<ProGeneralities> mListGeneralities;
        private List<Staff> mListStaff;
        private LocalConfig mLocalConfig;
        private ShopSetConfig mSetConfig;
        private ShopConfigList mShopConfigList;
        /// <summary>
        /// The first call creates the instance; after SetEmpty the next call builds a fresh one
        /// whose caches reload from storage.
        /// </summary>
        public static ShopConfigUtils get()
        {
            if (sInstance == null) sInstance = new ShopConfigUtils();
            return sInstance;
        }

        private List<String> undiscount_pro = new List<string>();

        private ShopConfigUtils()
        {

        }

        /// <summary>
        /// Storing and caching in one expression lets a later GetShop return this same object
        /// without parsing it again.
        /// </summary>
        public void saveShop(Shop shop)
        {
            LocalData.PutObj("SHOP_DATA", mShop = shop);
        }

        public Shop GetShop()
        {
            // If nothing is stored, the empty default string is parsed; a null result is not kept,
            // so the next call reads storage again.
            return mShop ?? (mShop = JsonUtils.fromJson<Shop>(LocalData.Get("SHOP_DATA", ""), false));
        }

        public string GetShopId()
        {
            // A missing shop gives a null id instead of throwing.
            return GetShop()?.id;
        }

        public void saveShopConfig(ShopConf shopConf)
        {
            LocalData.PutObj("SHOP_CONFIG", mShopConfig = shopConf);
        }

        public ShopConf GetShopConfig()
        {
            return mShopConfig ?? (mShopConfig = JsonUtils.fromJson<ShopConf>(LocalData.Get("SHOP_CONFIG", ""), false));
        }

        public void SaveShopSetConfig(ShopSetConfig config)
        {
            LocalData.PutObj("SHOP_SET_CONFIG", mSetConfig = config);
        }

        /// <summary>
        /// Has no fallback object, so it returns null when nothing is stored or the stored JSON
        /// cannot be parsed.
        /// </summary>
        private ShopSetConfig GetSetConfig()
        {
            if (mSetConfig != null) return mSetConfig;
            var jsonStr = LocalData.Get("SHOP_SET_CONFIG", "");
            mSetConfig = JsonUtils.fromJson<ShopSetConfig>(jsonStr, false);
            return mSetConfig;
        }

        public void SaveShopConfigList(ShopConfigList config)
        {
            LocalData.PutObj("SHOP_CONF_LIST", mShopConfigList = config);
        }

        private ShopConfigList GetShopConfigList()
        {
            if (mShopConfigList != null) return mShopConfigList;
            var jsonStr = LocalData.Get("SHOP_CONF_LIST", "");
            mShopConfigList = JsonUtils.fromJson<ShopConfigList>(jsonStr, false);
            return mShopConfigList;
        }
        private LocalConfig GetLocalConfig()
        {
            // Falls back to a new LocalConfig, so this getter never returns null.
            return mLocalConfig ??(mLocalConfig = JsonUtils.fromJson<LocalConfig>(LocalData.Get("LOCAL_CONFIG", ""), false) ?? new LocalConfig());
        }

        public void SaveLocalConfig()
        {
            // Writes whatever object is cached; if nothing was loaded yet, a default LocalConfig
            // is created and written.
            LocalData.Put("LOCAL_CONFIG", JsonUtils.toJson(GetLocalConfig()), 0f);
        }

        public void saveStaffInfo(Staff staff)
        {
            LocalData.PutObj("STAFF", mStaff = staff);
        }
        public Staff GetCurStaff()
        {
            return mStaff ?? (mStaff = JsonUtils.fromJson<Staff>(LocalData.Get("STAFF", ""), false));
        }

        private IEnumerable<Staff> GetStaffList()
        {
            // STAFF_LIST is read here but not written by this class; the empty-list fallback makes
            // the lookups below return null rather than throw.
            return mListStaff ?? (mListStaff = JsonUtils.fromJson<List<Staff>>(LocalData.Get("STAFF_LIST", ""), false) ?? new List<Staff>());
        }

        public Staff GetStaffById(string staffId)
        {
            var items = GetStaffList();
            // The first staff whose id matches exactly wins, and a null staffId matches nothing;
            // reaching a stored entry whose id is null makes Equals throw.
            return items?.FirstOrDefault(staff => staff.id.Equals(staffId));
        }

        public Staff GetStaffByNo(string staffNo)
        {
            var items = GetStaffList();
            // Same lookup as GetStaffById, but matched on the staff number.
            return items?.FirstOrDefault(staff => staff.no.Equals(staffNo));
        }

        /// <summary>
        /// table = ProGeneralities
        /// </summary>
        public List<ProGeneralities> GetProGeneralitiesList()
        {
            // Returns the cached list itself, so a caller that edits it changes the cache too.
            return mListGeneralities ?? (mListGeneralities = JsonUtils.fromJson<List<ProGeneralities>>(LocalData.Get("GET_CATELIST_V2", ""), false) ?? new List<ProGeneralities>());
        }

        public static void SetEmpty()
        {
            // The old instance's fields are nulled so that any caller still holding it reloads
            // from storage. The two lists are cleared in place, which also empties lists already
            // handed out by GetProGeneralitiesList. The current staff is not reset on the old
            // instance.
            var instance = sInstance;
            if (instance != null)
            {
                instance.mShop = null;
                instance.mLocalConfig = null;
                instance.mSetConfig = null;
                instance.mShopConfig = null;
                instance.mShopConfigList = null;
                instance.mListGeneralities?.Clear();
                instance.mListStaff?.Clear();
            }
            sInstance = null;
        }

        public bool IsEnableVipPrice()
        {
            // Like the other forwards that call a getter directly, this throws
            // NullReferenceException when the config object cannot be loaded.
            return GetShopConfig().IsEnableVipPrice();
        }
        public bool IsEnableDiscount()
        {
            return GetShopConfig().IsEnableDiscount();
        }
        public bool IsUndiscount(String id)
        {
            return undiscount_pro.Contains(id);
        }

        public int createHangUpNo()
        {
            // Only reads the counter and never stores it, so repeated calls return the same number
            // until the caller saves the new value. For example, a stored "7" gives 8, and no
            // stored value gives 1. The key contains the local date, so numbering restarts each
            // day, and it is scoped by Config's SHOP_ID rather than GetShopId.
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string shopId = Config.Get("SHOP_ID");
            string key = date + shopId;
            string cur_hangup_no = Config.Get(key, "", "auto_shopping");
            if (!string.IsNullOrEmpty(cur_hangup_no))
            {
                return cur_hangup_no.ParseInt() + 1;
            }
            else
                return 1;
        }
        /// <summary>
        /// Same scheme as createHangUpNo, keyed by "SERIAL_NO", the date and the shop id.
        /// </summary>
        public int createSerialNo()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string shopId = Config.Get("SHOP_ID");
            string key = date + shopId;
            // The SERIAL_NO prefix keeps this counter apart from the hang-up counter, which is
            // stored under the bare date-plus-shop key.
            string cur_serial_no = Config.Get("SERIAL_NO" + key, "", "auto_shopping");
            if (!string.IsNullOrEmpty(cur_serial_no))
            {
                return cur_serial_no.ParseInt() + 1;
            }
            else
                return 1;
        }

        public bool allowShoppingCardHandsel()
        {
            // This method and the other handsel settings read the object stored under
            // SHOP_SET_CONFIG.
            return GetSetConfig().allowShoppingCardHandsel();
        }
        /// <summary>
        /// 购物卡支付时优先消耗余额
        /// </summary>
        /// <returns></returns>
        public bool GetShoppingCardUsesPrincipalFirst()
        {
            return GetSetConfig().getShoppingCardUsesPrincipalFirst();
        }
        public float getHandselReduceRate()
        {
            return GetSetConfig().handselReduceRate();
        }
        public float getMemberHandselReduceRate()
        {
            // The member rates come from ShopConf; for example, a stored proportion of 10 gives
            // 0.1, and an unset proportion gives 1.
            return GetShopConfig().memberHandselReduceRate();
        }
        public float getMemberBonusPayReduceRate()
        {
            return GetShopConfig().memberBonusPayReduceRate();
        }
        public bool handselAllPro()
        {
            return GetSetConfig().handselAllPro();
        }
        /// <summary>
        /// 刷卡付款时 需要验证购物卡
        /// </summary>
        /// <returns></returns>
        public bool shoppingCardPayNeedVerify()
        {
            // From here on, most getters forward to the ShopConfigList stored under
            // SHOP_CONF_LIST.
            return GetShopConfigList().shoppingCardPayNeedVerify();
        }

        public bool GetTicketIsDisplaytotalPrice()
        {
            return GetShopConfigList().getTicketIsDisplaytotalPrice();
        }

        public bool GetCommonGoodsAccumulatedPrinted()
        {
            return GetShopConfigList().getCommonGoodsAccumulatedPrinted();
        }
        public bool GetAllowExitWhenHasHangup()
        {
            return GetShopConfigList().getAllowExitWhenHasHangup();
        }
        public bool GetTicketIsDisplaytotalnum()
        {
            return GetShopConfigList().getTicketIsDisplaytotalnum();
        }
        public bool ticketWithOrderQrcode()
        {
            return GetShopConfigList().ticketWithOrderQrcode();
        }

        public bool AllowInputVipNoQueryVip()
        {
            return GetShopConfigList().AllowInputVipNoQueryVip();
        }

        public string GetMaxHangupCount()
        {
            // The value is returned as stored text, so converting it to a count is left to the
            // caller.
            return GetShopConfigList().getMaxHangupCount();
        }
        public bool AllowInputShoppingCardManually()
        {
            return GetShopConfigList().AllowInputShoppingCardManually();
        }


        /// <summary>
        /// 是否记录操作日志
        /// </summary>
        /// <returns></returns>
        public bool reportOpLog()
        {
            // This is the only ShopConfigList getter here that tolerates a missing list: the
            // null-conditional call combined with the comparison to true yields false.
            return GetShopConfigList()?.reportOpLog() == true;
        }
        /// <summary>
        /// 动态操作密码是否开启 0不开启 其他开启
        /// </summary>
        /// <returns></returns>
        public bool dynamicOpPassword()
        {
            return GetShopConfigList().dynamicOpPassword();
        }

        //编辑购物车密码
        public string EditShoppingCartPsw()
        {
            return GetShopConfigList().editShoppingCartPsw();
        }

        public string GetBargainingPassword()
        {
            return GetShopConfigList().getBargainingPassword();
        }
        /// <summary>
        /// 获取会员最大登录次数
        /// </summary>
        /// <returns></returns>
        public string GetMaxMemberLoginTimes()
        {
            return GetShopConfigList().getMaxMemberLoginTimes();
        }

        public string GetOverMemberLoginTimesPsw()
        {
            return GetShopConfigList().getOverMemberLoginTimesPsw();
        }
        /// <summary>
        /// 设置总折扣需要的密码
        /// </summary>
        public string GetDiscountRequiresPassword()
        {
            return GetShopConfigList().getDiscountRequiresAndBargainingPassword();
        }

        public string ShoppingCartRechargePsw()
        {
            return GetShopConfigList().shoppingCartRechargePsw();
        }
        public string OpenCashBoxPsw()
        {
            return GetShopConfigList().openCashBoxPsw();
        }
        public string ProductExpiredWarning()
        {
            return GetShopConfigList().productExpiredWarning();
        }
        public string IsAllowSalesExpiredPro()
        {
            return GetShopConfigList().isAllowSalesExpiredPro();
        }
        public bool SwipingCardSalesExpiredPro()
        {
            return GetShopConfigList().swipingCardSalesExpiredPro();
        }
        public bool GetDiscountRequiresPasswordCard()
        {
            return GetShopConfigList().getDiscountRequiresPasswordCard();
        }
        /// <summary>
        /// 会员余额不足策略
        /// </summary>
        /// <returns></returns>
        public string MemberRemnantStrategy()
        {
            return GetShopConfigList().memberRemnantStrategy();
        }
        public string RefundOrderPsw()
        {
            return GetShopConfigList().RefundOrderPsw();
        }
        public bool GetIsHandInputPsw()
        {
            return GetShopConfigList().getIsHandInputPsw();
        }
        public bool GetIsBargainingPswCard()
        {
            return GetShopConfigList().getIsBargainingPswCard();
        }
        public bool printAUDTicket()
        {
            return GetShopConfigList().printAUDTicket();
        }

        public string getShoppeCode()
        {
            return GetShopConfigList().getShoppeCode();
        }
        /// <summary>
        /// 打印小票是否加盖手签
        /// </summary>
        public bool GetIsPrintHandTrick()
        {
            return GetShopConfigList().getIsPrintHandTrick();
        }
        public bool GetIsOnlyMemberPayApplyVipPrice()
        {
            return GetShopConfigList().getIsOnlyMemberPayApplyVipPrice();
        }
        public bool GetHideTicketRealPrice()
        {
            return GetShopConfigList().isHideTicketRealPrice();
        }
        public bool GetCheckVipSmscode()
        {
            return GetShopConfig().getCheckVipSmscode();
        }
        /// <summary>
        /// 优惠价格优先
        /// </summary>
        /// <returns></returns>
        public bool PromotionPricePriority()
        {
            var promotion_priority = GetShopConfigList().promotion_priority;
            // An unset priority defaults to price-first. Only the exact, case-sensitive text
            // "price" also returns true; every other value gives false.
            return promotion_priority.IsEmpty() || promotion_priority.Equals("price");
        }
    }
}
