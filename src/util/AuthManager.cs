/*
 * Answers permission checks from an authorization list stored in LocalData under AUTH_LIST, which
 * load() reads lazily, once per instance. Get() hands out one shared instance that also holds
 * temporary grants: impower records an expiry timestamp in milliseconds for a permission name, and
 * able and getMaxFraction honour or purge those grants before they consult the stored list.
 * Several getters read the param text of a named entry as a numeric limit. SetEmpty clears all
 * state and drops the instance, so the next Get() builds a fresh one that reloads from LocalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.shop.model;

namespace weltator.util
{
    public class AuthManager
    {
        public static AuthManager Get()
        {
            return sInstance ?? (sInstance = new AuthManager());
        }

        private void load()
        {
            // Once the list has been built, even as an empty list, later calls skip LocalData, so
            // stored changes are only seen after SetEmpty.
            if (mAuthList != null) return;
            mAuthList = new List<Auth>();
            var localDataAuthList = LocalData.Get<List<Auth>>("AUTH_LIST");
            if (localDataAuthList != null && localDataAuthList.Count > 0)
            {
                mAuthList.AddRange(localDataAuthList);
            }
        }

        private static AuthManager sInstance;
        private List<Auth> mAuthList;
        /// <summary>
        /// Temporary grants, keyed by permission name, each holding an expiry time in milliseconds
        /// since the Unix epoch as produced by DateUtils.getTimeStamp.
        /// </summary>
        private Map<string, long> mTempAuth = new Map<string, long>();
        /// <summary>
        /// Maps the Chinese display names to permission codes, which name2no reads.
        /// </summary>
        private Map<string, string> authKeyValue = new Map<string, string>();

        private AuthManager()
        {
            authKeyValue.Put("反结账", "BACK_PAY");
            authKeyValue.Put("撤单", "CANCEL_ORDER");
            authKeyValue.Put("清台", "CLEAN_MACHINE");
            authKeyValue.Put("退菜", "DELETE_PRO");
            authKeyValue.Put("抹零", "DISCARD_SMALL_MONEY");
            authKeyValue.Put("打折", "DISCOUNT_MNG");
            authKeyValue.Put("修改商品数据", "EDIT_PRODCUT");
            authKeyValue.Put("交接班所有员工", "HANDOVER_ALL_STAFF");
            authKeyValue.Put("历史账单", "HISTORY_ORDER");
            authKeyValue.Put("开单", "ORDER_ORDER");
            authKeyValue.Put("下单", "PLACE_ORDER");
            authKeyValue.Put("赠品", "PRESENT_PRO");
            authKeyValue.Put("退货", "REFUND_PRO");
            authKeyValue.Put("选择销售员", "SELECT_SALESMAN");
            authKeyValue.Put("结账", "SETTLE_ACCOUNTS");
            authKeyValue.Put("桌位操作", "TABLE_OPERATION");
            authKeyValue.Put("开钱箱", "OPEN_CASH_BOX");
            authKeyValue.Put("商家后台", "OPEN_NMP");
            authKeyValue.Put("购物卡充值", "SHOPPING_CARD_RECHARGE");
            authKeyValue.Put("会员充值", "MEMBER_RECHARGE");
        }

        /// <summary>
        /// A live temporary grant wins outright. An expired grant is removed, and the check falls
        /// through to the stored list, where the first entry with a matching name decides through
        /// Auth.able(). A name that is in neither place yields defValue.
        /// </summary>
        public bool able(string authName, bool defValue = false)
        {
            if (mTempAuth.ContainsKey(authName))
            {
                // The comparison is strict, so at the exact expiry timestamp the grant already
                // counts as lapsed.
                if (DateUtils.getTimeStamp() < mTempAuth.Get(authName))
                {
                    return true;
                }
                else
                {
                    mTempAuth.Remove(authName);
                }
            }
            load();
            foreach (Auth m in mAuthList)
            {
                if (m.name.Equals(authName)) return m.able();
            }

            return defValue;
        }


        /// <summary>
        /// Uses the default false, so a name unknown to both the grants and the list reports true
        /// here.
        /// </summary>
        public bool unable(string authName)
        {
            return !able(authName);
        }

        public Auth getAuthByName(string name)
        {
            load();
            return mAuthList.FirstOrDefault(auth => auth.name.Equals(name));
        }

        /// <summary>
        /// Only the first 打折 entry with a non-empty param counts, and its value is normalised to a
        /// fraction. Above 10 it is read as percent (85 → 0.85), from 1 to 10 as tenths (8.5 →
        /// 0.85), and below 1 it is returned as is. An unparsable param parses to 0 and returns 0.
        /// With no such entry the result is 1.
        /// </summary>
        public float getMinDiscount()
        {
            load();
            foreach (var it in
                from auth in mAuthList
                where (auth.name.Equals("打折") && auth.param.NotEmpty())
                select DecimalUtils.Parse(auth.param))
            {
                float zhekouzhi = it;
                if (zhekouzhi > 10)
                {
                    return zhekouzhi / 100;
                }
                else if (zhekouzhi >= 1)
                {
                    return zhekouzhi / 10;
                }
                else
                {
                    return zhekouzhi;
                }
            }

            return 1;
        }

        /// <summary>
        /// Takes the first 整单议价 entry with a param, rounded to 2 decimals, and returns -1 when
        /// there is none.
        /// </summary>
        public float getMinBargainPrice()
        {
            load();
            foreach (Auth auth in mAuthList.Where(auth => auth.name.Equals("整单议价") && auth.param.NotEmpty()))
            {
                return DecimalUtils.Trim(auth.param);
            }

            return -1;
        }

        /// <summary>
        /// Looks up the entry named by arguments and rounds its param to 3 decimals. The result is
        /// 100 when no entry with a param matches.
        /// </summary>
        public float getMaxOrMinNum(string arguments = "")
        {
            load();
            foreach (Auth auth in mAuthList.Where(auth =>
                auth.name.Equals(arguments) && auth.param.NotEmpty()))
            {
                return DecimalUtils.Trim(auth.param, 3);
            }

            return 100;
        }


        /// <summary>
        /// A temporary 抹零 grant lifts the cap to int.MaxValue. Unlike in able, a grant whose expiry
        /// equals the current time still counts here. Otherwise the first stored 抹零 entry's param,
        /// rounded to 2 decimals, is the cap, and an empty param parses to 0. With no entry at all
        /// the result is int.MaxValue.
        /// </summary>
        public float getMaxFraction()
        {
            load();
            if (mTempAuth.ContainsKey("抹零"))
            {
                if (DateUtils.getTimeStamp() > mTempAuth.Get("抹零"))
                {
                    mTempAuth.Remove("抹零");
                }
                else
                {
                    return int.MaxValue;
                }
            }

            foreach (Auth authChild in mAuthList)
            {
                if (authChild.name.Equals("抹零"))
                {
                    return DecimalUtils.Trim(authChild.param);
                }
            }

            return int.MaxValue;
        }


        /// <summary>
        /// Clears the collections of the old instance and then forgets it, so the next Get()
        /// reloads the list.
        /// </summary>
        public static void SetEmpty()
        {
            if (sInstance != null)
            {
                sInstance.mAuthList?.Clear();
                sInstance.authKeyValue?.Clear();
                sInstance.mTempAuth?.Clear();
            }

            sInstance = null;
        }

        /// <summary>
        /// impower 授权
        /// </summary>
        /// <param name="authName"></param>
        public void impower(string authName)
        {
            // The default grant runs 1,800,000 ms, which is 30 minutes from now.
            impower(authName, DateUtils.getTimeStamp() + 1800000);
        }

        /// <summary>
        /// Returns the code for a display name from the constructor's table, or an empty string for
        /// an unknown name.
        /// </summary>
        public string name2no(string name)
        {
            return authKeyValue.ContainsKey(name) ? authKeyValue.Get(name) : "";
        }

        /// <summary>
        /// The value is stored as the absolute expiry timestamp in milliseconds, not as a duration.
        /// </summary>
        public void impower(string authName, long minute)
        {
            mTempAuth.Put(authName, minute);
        }

        /// <summary>
        /// Reads STAFF_AUTH_LIST from LocalData on every call. With no list, null or empty, every
        /// key answers 是. With a list, the first entry named key supplies its value, and a key
        /// missing from the list answers 否.
        /// </summary>
        public string GetStaffAuth(string key)
        {
            var todayAuth = LocalData.Get<List<StaffAuth>>("STAFF_AUTH_LIST");
            if (todayAuth != null && todayAuth.Count > 0)
            {
                foreach (StaffAuth auth in todayAuth.Where(auth => auth.name.Equals(key)))
                {
                    return auth.value;
                }

                return "否";
            }

            return "是";
        }
    }
}
