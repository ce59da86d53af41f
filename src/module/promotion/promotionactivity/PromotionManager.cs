/*
 * Keeps the single in-memory list of promotion activities. The list is loaded from the database on
 * first use and replaced whenever set receives a new PromotionListResult. Replace rebuilds two
 * lookups: activities by id, and, for each condition type, a comma-wrapped string of target ids
 * that promotional uses as a quick pre-check before any activity runs. getCurPromotions filters
 * the list by date range, daily time slots, weekly or monthly cycle and excluded dates. setup and
 * setupOrder cancel every current activity and then set each one up again, so results are
 * recomputed from the start. getCoupon collects the return coupons of the first coupon activity
 * that the order reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.member.model;
using weltator.module.order.model;
using weltator.module.order;
using weltator.module.database.dbhelper;
using weltator.module.database.tablemodel;
using weltator.util;
using weltator.net.Result;

namespace weltator.module.promotion.promotionactivity
{
    public class PromotionManager
    {
        /// <summary>
        /// Created by the first get() call, whose constructor loads the promotions from the
        /// database at once.
        /// </summary>
        private static PromotionManager sInstance;
        /// <summary>
        /// Null until getAllPromotion fills it. Replace later swaps in whole new lists.
        /// </summary>
        private List<PromotionActivity> mListPromotion = null;
        /// <summary>
        /// Maps a condition type ("all", "product", "category", "supplier") to the target ids of
        /// every activity of that type, each enclosed in commas, for example ",,a,,b,,".
        /// </summary>
        private Map<String, String> mMap = new Map<String, String>();
        private Map<String, PromotionActivity> mMapPromotion = new Map<String, PromotionActivity>();

        private PromotionManager()
        {
            Init();
        }

        private void Init()
        {
            getAllPromotion();
        }

        public static PromotionManager get()
        {
            return sInstance ?? (sInstance = new PromotionManager());
        }

        /// <summary>
        /// 返回当前时间有效的促销活动
        /// </summary>
        /// <returns></returns>
        public List<PromotionActivity> getCurPromotions(bool coupon = false)
        {
            // Returns a new list on each call, but the activity objects in it are the shared
            // cached ones.
            List<PromotionActivity> list_al = new List<PromotionActivity>();
            List<PromotionActivity> activities = getAllPromotion();
            if (activities == null || activities.Count == 0) return list_al;

            // The timestamp is in seconds and is compared with start_time and end_time, both
            // inclusive.
            long timeStamp = DateUtils.getTimeStampSeconds();
            // DayOfWeek numbers Sunday as 0 through Saturday as 6. These are the numbers
            // cycle_detail has to list for a weekly cycle.
            int currWeekDay = (int)DateTime.Now.DayOfWeek;
            int currMonthDay = DateTime.Now.Day;
            foreach (PromotionActivity activity in activities)
            {
                // The coupon flag picks one group: true keeps only 满额返券 activities, and false
                // keeps every other template type.
                if (coupon != ((activity.template_type ?? "").Equals("满额返券"))) continue;
                TimeLimit timeLimit = activity.getTimeLimit();
                if (timeLimit == null)
                {
                    continue;
                }
                // 判断活动有效期
                if (timeStamp < timeLimit.start_time || timeStamp > timeLimit.end_time)
                {
                    continue;
                }
                // 判断活动有效时段
                List<string> time_slot = timeLimit.time_slot;
                // Each slot is "HH:mm-HH:mm", optionally with seconds, which are ignored. Both
                // ends are inclusive to the minute, so at 14:30 "09:00-14:30" passes and
                // "14:31-18:00" fails. Malformed slots are skipped, and a slot whose end hour is
                // earlier than its start hour matches at no time.
                if (time_slot != null && time_slot.Count > 0)
                {
                    int currHour = DateTime.Now.Hour;
                    int currMin = DateTime.Now.Minute;
                    bool current_time_ok = false;
                    foreach (string timeRange in time_slot)
                    {
                        string[] timeRangeArr = timeRange.Split('-');
                        if (timeRangeArr.Length != 2) continue;
                        string[] fromTime = timeRangeArr[0].Split(':');
                        if (fromTime.Length != 3 && fromTime.Length != 2) continue; ;
                        string[] toTime = timeRangeArr[1].Split(':');
                        if (toTime.Length != 3 && toTime.Length != 2) continue; ;
                        int fromHour = DecimalUtils.ParseInt(fromTime[0]);
                        int fromMin = DecimalUtils.ParseInt(fromTime[1]);
                        // 当前小时小于起始时刻,表示不在该时段
                        if (currHour < fromHour) { continue; }
                        if (currHour == fromHour && currMin < fromMin) { continue; }

                        int toHour = DecimalUtils.ParseInt(toTime[0]);
                        int toMin = DecimalUtils.ParseInt(toTime[1]);
                        // 当前小时大于终止时刻,表示不在该时段
                        if (currHour > toHour) { continue; }
                        if (currHour == toHour && currMin > toMin) { continue; }
                        current_time_ok = true;
                        break;
                    }
                    // 所有时段校验不通过
                    if (!current_time_ok)
                    {
                        continue;
                    }
                }
                // 判断活动有效周期
                string cycle_type = timeLimit.cycle_type;
                string cycle_detail = timeLimit.cycle_detail;
                // Only a set cycle_type other than "day" with a non-empty cycle_detail filters.
                // Any type other than "week" uses the day of the month, so "1,15" passes on the
                // 15th.
                if (!string.IsNullOrEmpty(cycle_type) && !cycle_type.Equals("day") && !string.IsNullOrEmpty(cycle_detail))
                {
                    int currWeekOrMonthDay = cycle_type.Equals("week") ? currWeekDay : currMonthDay;
                    if (!("," + cycle_detail + ",").Contains("," + currWeekOrMonthDay + ","))
                    {
                        continue;
                    }
                }

                // 判断活动有效日期
                string expect_date = timeLimit.expect_date;
                // expect_date lists dates as yyyy-MM-dd separated by commas. If today is listed,
                // the activity is dropped for the whole day.
                if (!string.IsNullOrEmpty(expect_date))
                {
                    string currentYMD = DateTime.Now.ToString("yyyy-MM-dd");
                    if (("," + expect_date + ",").Contains("," + currentYMD + ","))
                    {
                        continue;
                    }
                }
                list_al.Add(activity);
            }
            return list_al;
        }


        public PromotionActivity getPromotionById(String promotionId)
        {
            return mMapPromotion.Get(promotionId);
        }

        public List<PromotionActivity> getAllPromotion()
        {
            if (mListPromotion == null)
            {
                mListPromotion = new List<PromotionActivity>();
                // Only the first row's content is parsed. With more than one row, all rows are
                // deleted and the parsed list is written back as a single row.
                List<PromotionPlanTableModel> tabModels = Dao().Query();
                if (tabModels != null)
                {
                    if (tabModels.Count > 0)
                    {
                        List<PromotionActivity> promotionActivities = JsonUtils.fromJson<List<PromotionActivity>>(tabModels[0].content);
                        if (promotionActivities != null) mListPromotion.AddRange(promotionActivities);
                    }
                    // 为之前Backup表误存更新条目异常修复
                    if (tabModels.Count > 1)
                    {
                        Dao().DeleteAll();
                        Dao().Update(new PromotionActivityTableModel(JsonUtils.toJson(mListPromotion)));
                    }
                }
                // Runs even when nothing was loaded, leaving an empty list and cleared lookups.
                // Later calls then skip the database because mListPromotion is no longer null.
                Replace(mListPromotion);
            }
            return mListPromotion;
        }

        /// <summary>
        /// 应用促销活动
        /// 1. 判断是否参与促销
        /// 2. 计算促销金额
        /// 3. 缓存促销信息
        /// </summary>
        public bool setup(OrderPro pro)
        {
            // The pre-check uses only this line, but every current activity is then cancelled and
            // set up against the whole order from OrderManager.
            if (!promotional(pro)) { return false; }

            List<PromotionActivity> activities = getCurPromotions();
            List<OrderPro> orderPros = OrderManager.Get().GetPros();
            if (activities == null || activities.Count == 0 || orderPros.Count == 0) return false;
            // Every activity is cancelled before any is set up, so each setup starts from an order
            // holding no earlier results from these activities.
            foreach (PromotionActivity activity in activities)
            {
                activity.cancelPromotion();
            }
            bool promotioned = false;
            foreach (PromotionActivity activity in activities)
            {
                bool setup = activity.setup();
                if (setup)
                {
                    promotioned = true;
                }
            }
            return promotioned;
        }
        /// <summary>
        /// 应用促销活动，并返回是否参与促销
        /// </summary>

        public bool setupOrder(Order order)
        {
            // This argument only drives the pre-check. activity.setup reads its order from
            // OrderManager, not from this parameter.
            List<OrderPro> orderPros = order.pro_list;
            if (orderPros.Count == 0) { return false; }
            bool promotioned = false;
            foreach (OrderPro pro in orderPros)
            {
                // Stops at the first non-null line that passes promotional. The flag is reset to
                // false before the setup loop.
                promotioned = pro != null && promotional(pro);
                if (promotioned) { break; }
            }
            if (!promotioned) { return false; }
            List<PromotionActivity> activities = getCurPromotions();
            if (activities == null || activities.Count == 0 || orderPros.Count == 0) return false;
            foreach (PromotionActivity activity in activities)
            {
                activity.cancelPromotion();
            }
            promotioned = false;
            foreach (PromotionActivity activity in activities)
            {
                activity.cancelPromotion();
                bool setup = activity.setup();
                if (setup)
                {
                    promotioned = true;
                }
            }
            return promotioned;
        }

        /// <summary>
        /// 判断订单是否参与促销活动
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public bool promotional(Order order)
        {
            // True when any line passes the per-line pre-check; an empty line list gives false.
            return order.pro_list.Any(promotional);
        }

        public List<PromotionCoupon> getCoupon(Order order)
        {
            List<OrderPro> orderPros = order.pro_list;
            List<PromotionActivity> activities = getCurPromotions(true);
            // Returns null when there are no coupon activities or no lines. Otherwise it returns a
            // list, which can be empty.
            if (activities == null || activities.IsEmpty() || orderPros.IsEmpty()) return null;
            List<PromotionCoupon> result = new List<PromotionCoupon>();
            Member member = order.member;
            // A member counts as logged in whenever order.member is non-null.
            // PromotionActivity.setup asks the order's isLogined instead.
            bool member_is_logined = member != null;
            foreach (PromotionActivity activity in activities)
            {
                string only_vip = activity.getOnlyVip();
                if (only_vip.Equals("Y") && !member_is_logined)
                {
                    continue;
                }
                if (only_vip.Equals("F") && member_is_logined)
                {
                    continue;
                }
                if (only_vip.Equals("C"))
                {
                    if (!member_is_logined || !activity.matchedGradeId(member.GetGradeId()))
                    {
                        continue;
                    }
                }
                float orderPrice = 0;
                // Only lines the activity covers count, after exclusions, each at GetRealPrice.
                foreach (OrderPro orderPro in orderPros)
                {
                    if (activity.isOnSale(orderPro))
                    {
                        orderPrice += orderPro.GetRealPrice();
                    }
                }
                // 取第一张满足门槛的优惠券，以及门槛与其相同的优惠券
                bool canIgnore = false;
                float firstFull = 0;
                List<PromotionCoupon> activityCoupons = activity.getCoupon();
                // Coupons are checked in list order. The first affordable coupon sets firstFull,
                // and later ones are added only when their threshold equals it within 0.001. With
                // an order of 120 and thresholds 100, 50 and 100, both 100 coupons are returned.
                foreach (PromotionCoupon coupon in activityCoupons)
                {
                    float full = DecimalUtils.Trim(coupon.full, 2);
                    if (full > orderPrice)
                    {
                        continue;
                    }
                    if (firstFull == 0)
                    {
                        result.Add(coupon);
                        firstFull = full;
                    }
                    else if (Math.Abs(full - firstFull) < 0.001)
                    {
                        result.Add(coupon);
                    }
                    canIgnore = true;
                }
                // Once any coupon of an activity qualifies, later activities are not examined, so
                // at most one activity contributes coupons.
                if (canIgnore) break;
            }
            return result;
        }

        /// <summary>
        /// 判断商品是否参与促销活动
        /// </summary>
        /// <param name="pro"></param>
        /// <returns></returns>
        public bool promotional(OrderPro pro)
        {

            // Checks the line against the lookup that Replace builds. Any "all" entry passes every
            // line. Otherwise the line's key for a condition type has to appear between commas;
            // for example, ProId "P1" with StyleId "S2" matches ",P1S2,". This check ignores
            // exclusions and which activity holds the id.
            string fullId = pro.ProId + pro.StyleId;
            string category = pro.CateId;
            string supplierId = pro.SupplierId;
            foreach (KeyValuePair<string, string> pair in mMap)
            {
                string key = pair.Key;
                if (string.IsNullOrEmpty(key)) { continue; }
                if (key.Equals("all")) return true;
                string targetId;
                switch (key)
                {
                    case "product":
                        targetId = fullId;
                        break;
                    case "category":
                        targetId = category;
                        break;
                    case "supplier":
                        targetId = supplierId;
                        break;
                    default: targetId = ""; break;
                }
                // 商品信息未知
                if (string.IsNullOrEmpty(targetId)) continue;
                string value = pair.Value;
                if (value.Contains("," + targetId + ","))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 设置促销活动
        /// </summary>
        /// <param name="promotion_result"></param>
        public void set(PromotionListResult promotion_result)
        {
            // Saves the new list first and then rebuilds the caches, both under a lock on this
            // instance. A null result or a null activity list leaves everything unchanged.
            lock (this)
            {
                if (promotion_result != null && promotion_result.result != null && promotion_result.result.activity != null)
                {
                    List<PromotionActivity> activity = promotion_result.result.activity;
                    Dao().Update(new PromotionActivityTableModel(JsonUtils.toJson(activity)));                    
                    Replace(activity);
                    
                    
                }
            }
        }

        private void Replace(List<PromotionActivity> activity)
        {
            // A null list becomes an empty one, so both lookups end up cleared.
            if (activity == null) activity = new List<PromotionActivity>();
            mListPromotion = activity;
            mMap?.Clear();
            mMapPromotion?.Clear();
            foreach (PromotionActivity act in mListPromotion)
            {
                // 设置促销数据的时候,将促销活动相关json数据全部要生效
                act.setTimeLimit(act.getTimeLimit());
                // Each get-then-set pair copies a deserialized public list into its private JSON
                // string. setFullFold also sorts the tiers by count along the way.
                List<PromotionPro> conditionPro = act.getConditionPro();
                List<PromotionPro> resultPro = act.getResultPro();
                List<PromotionCondition> condition_list = act.getConditionList();
                act.setProCondition(conditionPro);
                act.setProResult(resultPro);
                act.setConditionList(condition_list);
                act.setCoupon(act.getCoupon());
                act.setFullFold(act.getFullFold());
                act.setExceptList(act.getExceptList());
                List<PromotionCombo> comboList = act.getComboList();
                act.setComboList(comboList);

                // 组合特价活动条件即使结果
                List<PromotionPro> combinePro = null;
                bool special_combination_flag = (act.template_type ?? "").Equals("组合特价活动");
                // For 组合特价活动, product_list becomes the condition products. The local conditionPro
                // still holds the earlier list and is also added to the targets below.
                if (special_combination_flag)
                {
                    combinePro = act.product_list;
                    act.setProCondition(combinePro);

                }

                string conditionType = act.getConditionType();
                // Activities without a condition type are neither indexed by id nor added to mMap,
                // so getPromotionById cannot find them.
                if (string.IsNullOrEmpty(conditionType)) continue;
                if (!mMap.ContainsKey(conditionType))
                {
                    mMap.Put(conditionType, "", KeyAlreadyExistAction.REPLACE);
                }
                mMapPromotion.Put(act.id, act, KeyAlreadyExistAction.REPLACE);
                // 替换targetIds
                string targetIds = mMap.Get(conditionType);
                bool combinate_flag = (act.template_type ?? "").Equals("组合活动");
                if (conditionType.Equals("category") || conditionType.Equals("supplier"))
                {
                    foreach (PromotionCondition condition in condition_list)
                    {
                        targetIds = targetIds + condition.id + ",";
                    }
                }
                else if (conditionType.Equals("all"))
                {
                    // For "all" only the activity name is appended; promotional passes any line as
                    // soon as the "all" key exists.
                    targetIds = targetIds + act.activity_name;
                }
                else if (conditionType.Equals("product"))
                {
                    // 组合商品活动
                    if (combinate_flag && comboList != null)
                    {
                        foreach (PromotionCombo combo in comboList)
                        {
                            List<PromotionPro> product_list = combo.product_list;
                            if (product_list != null)
                            {
                                foreach (PromotionPro pro in product_list)
                                {
                                    targetIds = targetIds + pro.proid + pro.getSkuNo() + ",";
                                }

                            }
                        }
                    }
                    // 组合商品特价活动
                    if (special_combination_flag && combinePro != null)
                        foreach (PromotionPro pro in combinePro)
                        {
                            targetIds = targetIds + pro.proid + pro.getSkuNo() + ",";

                        }
                    if (conditionPro != null)
                        foreach (PromotionPro proCondition in conditionPro)
                        {
                            targetIds = targetIds + proCondition.proid + proCondition.getSkuNo() + ",";
                        }
                    if (resultPro != null)
                    {
                        foreach (PromotionPro proResult in resultPro)
                        {
                            targetIds = targetIds + proResult.proid + proResult.getSkuNo() + ",";
                        }
                    }
                }
                // Each store wraps the built-up string in commas again, so separators double, as
                // in ",,a,,b,,". Every id still sits between commas, which is all the Contains
                // checks need.
                mMap.Put(conditionType, "," + targetIds + ",", KeyAlreadyExistAction.REPLACE);
            }
        }

        private PromotionActivityDao Dao()
        {
            return DaoManager.Get().PromotionActivityDao();
        }

        /// <summary>
        /// 取消所有生效的促销活动
        /// </summary>
        public void cancelAllPromotion()
        {
            // Only activities valid at this moment are cancelled. Activities outside their time
            // window are left untouched.
            List<PromotionActivity> activities = getCurPromotions();
            activities.ForEach(activity => activity.cancelPromotion());
        }
    }
}
