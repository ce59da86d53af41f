/*
 * Holds one promotion activity as parsed from JSON and applies it to the order held by
 * OrderManager through a handler chosen from template_type. Each nested part (time limit,
 * condition and result products, conditions, coupons, full-fold tiers, exclusions, combos) is kept
 * twice: as a public list and as a private JSON string. Each getX fills its list from that string
 * when the list is null. Each setX stores the list and serializes it again, so the two copies
 * agree after a set. The keyed maps are built from those lists on first request and then kept.
 * setup checks the membership rules before the handler applies the discount, while isOnSale and
 * isExcept decide for each order line whether the activity covers it.
 */
using Newtonsoft.Json;
using weltator.module.database.dbhelper;
using weltator.module.database.tablemodel;
using weltator.module.promotion.promotionactivity.handler;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace weltator.module.promotion.promotionactivity
{
    public class PromotionActivity
    {
        /// <summary>
        /// Created by GenHandler on first need and kept for the life of the object. It stays null
        /// for template types without a handler, and then setup and cancelPromotion do nothing.
        /// </summary>
        [JsonIgnore]
        private PromotionHandler mHandler;
        /// <summary>
        /// Built once by getConditionProMap and keyed by proid followed by the SKU number. A later
        /// setProCondition does not rebuild it.
        /// </summary>
        [JsonIgnore]
        private Map<String, PromotionPro> mMapConditionPro { get; set; }
        /// <summary>
        /// Built once by getResultProMap with the same proid-plus-SKU keys; setProResult does not
        /// rebuild it.
        /// </summary>
        [JsonIgnore]
        private Map<String, PromotionPro> mMapResultPro { get; set; }
        /// <summary>
        /// Built once by getConditionMap and keyed by each condition's id.
        /// </summary>
        [JsonIgnore]
        private Map<String, PromotionCondition> mMapCondition { get; set; }
        public string id { get; set; }
        public string company_id { get; set; }
        public string shop_id { get; set; }
        public string template_id { get; set; }
        public string activity_name { get; set; }
        public bool LimitedQuantitySystemIsDays()
        {
            // Returns true only when limited_range_purchase is exactly "每天". The default "每单",
            // null and empty all give false.
            return !string.IsNullOrEmpty(limited_range_purchase) && limited_range_purchase.Equals("每天");
        }
        public string set_activity_join_count { get; set; } = "zero";
        public string limited_range_purchase { get; set; } = "每单";
        public string condition_type { get; set; }
        /// <summary>
        /// Kept as a string; isCombination is true only for exactly "1", so the default "0" and any
        /// other text give false.
        /// </summary>
        public string combination { get; set; } = "0";
        public bool isCombination
        {
            get
            {
                return combination.Equals("1");
            }
        }
        /// <summary>
        /// A public field rather than a property; Json.NET still reads and writes public fields, so
        /// it takes part in serialization.
        /// </summary>
        public int priority = 0;
        public string discount_after_discount { get; set; }
        public string only_vip { get; set; }
        public string vip_grade_id { get; set; }
        public string shared_vip_discount { get; set; }
        public float minimum_spending_price { get; set; }
        public float minimum_pro_num { get; set; }
        public string second_pro_discount { get; set; }
        public float discount_rate { get; set; }
        public float reduction_price { get; set; }
        public float wallet_back_price { get; set; }
        public float exchange_buy_pro_num { get; set; }
        public string pro_show_mode { get; set; }
        public float all_pro_special_price { get; set; }
        public float per_order_limit { get; set; }
        public float per_yuan_need_bonus { get; set; }
        public string combinate_limit_count { get; set; }
        public string create_time { get; set; }
        public string template_type { get; set; }
        public string rule_type { get; set; }
        public string active_price_set { get; set; }
        /// <summary>
        /// Private JSON copy of timelimit. It starts as an empty string, is written only by
        /// setTimeLimit, and is parsed by getTimeLimit only while timelimit is null.
        /// </summary>
        private string time_limit_json { get; set; } = "";
        public string condition_pro { get; set; }
        private string pro_condition_json { get; set; } = "";
        public string exceptType { get; set; }

        public bool hasConditionPro()
        {
            // Needs the flag condition_pro to be exactly "Y" and a non-empty list. Calling
            // getConditionPro here can parse pro_condition_json and cache the result in
            // pro_condition as a side effect.
            return !string.IsNullOrEmpty(condition_pro) && condition_pro.Equals("Y") && getConditionPro() != null && getConditionPro().Count > 0;
        }
        public bool hasResultPro()
        {
            // Same rule as hasConditionPro, applied to result_pro and the result product list.
            return !string.IsNullOrEmpty(result_pro) && result_pro.Equals("Y") && getResultPro() != null && getResultPro().Count > 0;
        }
        private string pro_result_json { get; set; } = "";
        private string condition_list_json { get; set; } = "";
        private string except_list_json { get; set; } = "";
        private string combinate_list_json { get; set; } = "";

        private string coupon_json { get; set; } = "";
        private string full_fold_json { get; set; } = "";

        public TimeLimit timelimit { get; set; }
        public List<PromotionCombo> combinate_list { get; set; }
        public List<PromotionCondition> condition_list { get; set; }
        public List<PromotionPro> pro_condition { get; set; }

        public TimeLimit getTimeLimit()
        {
            // Parses only while timelimit is null. If parsing yields null, the next call parses
            // again.
            timelimit = timelimit ?? JsonUtils.fromJson<TimeLimit>(time_limit_json);
            return timelimit;
        }
        public void setTimeLimit(TimeLimit timeLimit)
        {
            // Keeps time_limit_json in step with timelimit. PromotionManager.Replace passes
            // getTimeLimit's own result here so the JSON copy is written from the deserialized
            // object.
            timelimit = timeLimit;
            time_limit_json = JsonUtils.toJson(timelimit);
        }
        public List<PromotionPro> getConditionPro()
        {
            if (pro_condition == null)
            {
                // Parsed once; after that the cached list is returned as is, even if
                // pro_condition_json is later set by other means.
                pro_condition = JsonUtils.fromJson<List<PromotionPro>>(pro_condition_json);
            }
            return pro_condition;
        }
        public void setProCondition(List<PromotionPro> pro_condition)
        {
            this.pro_condition = pro_condition;
            pro_condition_json = JsonUtils.toJson(pro_condition);
        }

        /// <summary>
        /// PromotionManager.Replace uses this list as the condition products of a 组合特价活动 activity.
        /// </summary>
        public List<PromotionPro> product_list { get; set; }
        public string result_pro { get; set; }
        public List<PromotionPro> pro_result { get; set; }

        public List<PromotionPro> getResultPro()
        {
            pro_result = pro_result ?? JsonUtils.fromJson<List<PromotionPro>>(pro_result_json);
            return pro_result;
        }
        public void setProResult(List<PromotionPro> pro_result)
        {
            this.pro_result = pro_result;
            pro_result_json = JsonUtils.toJson(pro_result);
        }
        public void setConditionList(List<PromotionCondition> condition_list)
        {
            this.condition_list = condition_list;
            condition_list_json = JsonUtils.toJson(condition_list);
        }

        public List<PromotionCondition> getConditionList()
        {
            condition_list = condition_list ?? JsonUtils.fromJson<List<PromotionCondition>>(condition_list_json);
            return condition_list;
        }

        public List<PromotionCoupon> coupon { get; set; }
        public List<FullFold> full_fold { get; set; }
        public List<String> exceptList { get; set; }//除外
        public void setExceptList(List<string> except_list)
        {
            exceptList = except_list;
            except_list_json = JsonUtils.toJson(exceptList);
        }
        public List<String> getExceptList()
        {
            exceptList = exceptList ?? JsonUtils.fromJson<List<String>>(except_list_json);
            return exceptList;
        }
        public List<PromotionCombo> getComboList()
        {
            combinate_list = combinate_list ?? JsonUtils.fromJson<List<PromotionCombo>>(combinate_list_json);
            return combinate_list;
        }
        public void setComboList(List<PromotionCombo> combinate_list)
        {
            this.combinate_list = combinate_list;
            combinate_list_json = JsonUtils.toJson(combinate_list);
        }

        public void setCoupon(List<PromotionCoupon> coupon_list)
        {
            this.coupon = coupon_list;
            coupon_json = JsonUtils.toJson(coupon);
        }
        public List<PromotionCoupon> getCoupon()
        {
            this.coupon = this.coupon ?? JsonUtils.fromJson<List<PromotionCoupon>>(coupon_json);
            return coupon;
        }

        public void setFullFold(List<FullFold> full_fold)
        {
            // Sorts the caller's list in place by getCount, from largest to smallest, before
            // storing it. Pass i swaps in any later tier with a larger count, so position i ends
            // with the largest remaining count. For example, counts [2,5,3] become [5,2,3] after
            // i=0 and [5,3,2] after i=1. A null list skips the sort and is stored and serialized
            // unchanged.
            if (full_fold != null)
            {
                for (int i = 0; i < full_fold.Count - 1; i++)
                {
                    for (int j = i; j < full_fold.Count; j++)
                    {
                        FullFold f1 = full_fold[i];
                        FullFold f2 = full_fold[j];
                        if (f1.getCount() < f2.getCount())
                        {
                            full_fold[i] = f2;
                            full_fold[j] = f1;
                        }
                    }
                }
            }
            this.full_fold = full_fold;
            full_fold_json = JsonUtils.toJson(full_fold);
        }

        public List<FullFold> getFullFold()
        {
            full_fold = full_fold ?? JsonUtils.fromJson<List<FullFold>>(full_fold_json);
            return full_fold;
        }

        public bool getDiscountAfterDiscount()
        {
            return !string.IsNullOrEmpty(discount_after_discount) && discount_after_discount.Equals("Y");
        }

        public bool setup()
        {
            // The handler is built before anything else because cancelPromotion below needs it.
            GenHandler();
            // Earlier results are cleared before any eligibility check. An order that no longer
            // qualifies therefore has its old discount removed, and that removal is still reported
            // through confirmClearPromotion.
            bool confirmClearPromotion = mHandler != null && mHandler.cancelPromotion();
            // With no handler for this template_type, confirmClearPromotion is false, so the
            // method returns false without touching the order.
            if (mHandler == null) return confirmClearPromotion;
            member.model.Member member = order.OrderManager.Get().GetOrder().member;
            bool member_is_logined = order.OrderManager.Get().GetOrder().isLogined();
            // getOnlyVip turns a null or empty only_vip into "N", which matches no case and lets
            // every order through. "Y" needs a logged-in member, "F" needs no member logged in,
            // and "C" needs a logged-in member whose grade appears in vip_grade_id.
            switch (getOnlyVip())
            {
                case "Y":
                    if (!member_is_logined)
                        return confirmClearPromotion;
                    break;
                case "F":
                    if (member_is_logined)
                        return confirmClearPromotion;
                    break;
                case "C":
                    if (TextUtils.isEmpty(vip_grade_id))
                        return confirmClearPromotion;
                    else
                    {
                        if (!member_is_logined)
                            return confirmClearPromotion;
                        string gradeId = "";
                        // Template "21" takes a separate path keyed on the order's isFriendPrice
                        // flag. Every other template checks the member's grade with
                        // matchedGradeId.
                        if (template_id.Equals("21"))
                        {
                            // special：友情价会员充值专用的，会员可以包含多个身份的优惠，这种会员不能单独享受某个身份勾选的优惠
                            if (order.OrderManager.Get().GetOrder().isFriendPrice)
                            {
                                if (!gradeId.Equals(vip_grade_id))
                                    return confirmClearPromotion;
                            }
                            else
                            {
                                if (!matchedGradeId(member.GetGradeId()))
                                    return confirmClearPromotion;
                            }
                        }
                        else
                        {
                            if (!matchedGradeId(member.GetGradeId()))
                                return confirmClearPromotion;
                        }
                    }
                    break;
            }

            bool promotioning = false;
            // Handler exceptions are logged with the activity name and swallowed. A failing
            // activity leaves promotioning false, and PromotionManager still sets up the remaining
            // activities.
            try
            {
                promotioning = mHandler.setup();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "应用促销活动异常：" + activity_name);
            }
            // True when this call applied the promotion or removed an earlier result, so a caller
            // learns of both kinds of change.
            return promotioning || confirmClearPromotion;
        }

        public void cancelPromotion()
        {
            // Builds the handler if needed so that a fresh object can still undo its template's
            // effect. Templates without a handler do nothing here.
            GenHandler();
            if (mHandler != null)
            {
                mHandler.cancelPromotion();
            }
        }

        private void GenHandler()
        {
            // The handler is chosen only once. Changing template_type afterwards keeps the first
            // handler.
            if (mHandler != null) return;
            // A null template_type, an unlisted value, and the cases 阶梯优惠, 满额返券, 换购促销 and 自定义 all
            // leave mHandler null. A switch on a null string matches no case and does not throw.
            switch (template_type)
            {
                case "打折特价":
                case "打折促销":
                    mHandler = new DiscountPromotionHandler(this);
                    break;
                case "特价活动":
                    mHandler = new SpecialPricePromotionHandler(this);
                    break;
                case "第二件打折":
                    mHandler = new SecondDiscountPromotionHandler(this);
                    break;
                case "满折促销":
                    mHandler = new MeetCountDiscountPromotionHandler(this);
                    break;
                case "满件活动":
                    mHandler = new MeetCountReducePromotionHandler(this);
                    break;
                case "满减活动":
                    mHandler = new MeetPriceReducePromotionHandler(this);
                    break;
                case "阶梯优惠":
                    break;
                case "满额返券":
                    break;
                case "积分换购":
                    mHandler = new BonusTradePromotionHandler(this);
                    break;
                case "换购促销":
                    break;
                case "搭赠促销":
                    mHandler = new GiftPromotionHandler(this);
                    break;
                case "组合活动":
                    mHandler = new ComboPromotionHandler(this);
                    break;
                case "组合特价活动":
                    mHandler = new SpecialComboPromotionHandler(this);
                    break;
                case "自定义":
                    break;
            }
        }

        public bool isOnlyVip()
        {
            return !string.IsNullOrEmpty(only_vip) && only_vip.Equals("Y");
        }

        public string getOnlyVip()
        {
            // This read writes "N" back into only_vip, so the field itself is normalized after the
            // first call.
            if (string.IsNullOrEmpty(only_vip))
            {
                only_vip = "N";
            }
            return only_vip;
        }

        public bool matchedGradeId(string gradeId)
        {
            // An empty grade or an empty grade list never matches.
            if (TextUtils.isEmpty(gradeId) || TextUtils.isEmpty(vip_grade_id)) return false;
            // Wrapping both sides in commas means only whole entries match. For example, "3,12"
            // becomes ",3,12,", which matches grade "12" but not "1" or "2".
            return ("," + vip_grade_id + ",").Contains("," + gradeId + ",");
        }

        public bool SharedVipDiscount()
        {
            return !string.IsNullOrEmpty(shared_vip_discount) && shared_vip_discount.Equals("Y");
        }

        public string getConditionType()
        {
            return condition_type;
        }
        public Map<string, PromotionPro> getConditionProMap()
        {
            if (mMapConditionPro == null)
            {
                mMapConditionPro = new Map<string, PromotionPro>();
                List<PromotionPro> list_al = getConditionPro();
                if (list_al != null)
                {
                    foreach (PromotionPro pro in list_al)
                    {
                        // The key joins proid and the SKU number with no separator, and a later
                        // duplicate replaces the earlier entry. isOnSale looks up ProId plus
                        // StyleId, so both keys have to be formed the same way for a line to
                        // match.
                        mMapConditionPro.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
                    }
                }
            }
            return mMapConditionPro;
        }
        public Map<string, PromotionPro> getResultProMap()
        {
            if (mMapResultPro == null)
            {
                mMapResultPro = new Map<string, PromotionPro>();
                List<PromotionPro> list_al = getResultPro();
                if (list_al != null)
                {
                    foreach (PromotionPro pro in list_al)
                    {
                        mMapResultPro.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
                    }
                }
            }
            return mMapResultPro;
        }

        public Map<string, PromotionCondition> getConditionMap()
        {
            if (mMapCondition == null)
            {
                mMapCondition = new Map<string, PromotionCondition>();
                List<PromotionCondition> list_al = getConditionList();
                if (list_al != null)
                {
                    foreach (PromotionCondition pro in list_al)
                    {
                        // Duplicate condition ids keep only the last condition in the list.
                        mMapCondition.Put(pro.id, pro, KeyAlreadyExistAction.REPLACE);
                    }
                }
            }
            return mMapCondition;
        }

        public int getComboLimit()
        {
            return DecimalUtils.ParseInt(combinate_limit_count);
        }

        public bool isOnSale(order.model.OrderPro pro)
        {
            // An exclusion wins over every condition type, including "all".
            if (isExcept(pro))
            {
                return false;
            }
            string conditionType = getConditionType();
            if (conditionType.Equals("all"))
            {
                return true;
            }
            // Product conditions look up ProId followed by StyleId; for example, "P1" and "S2"
            // look for the key "P1S2".
            if (conditionType.Equals("product"))
            {
                string fullId = pro.ProId + pro.StyleId;
                return getConditionProMap().ContainsKey(fullId);
            }
            else
            {
                // Any condition type other than "category" or "supplier" leaves targetId empty.
                // The line then matches only if some condition has an empty id.
                string targetId = "";
                if (conditionType.Equals("category"))
                {
                    targetId = pro.CateId;
                }
                else if (conditionType.Equals("supplier"))
                {
                    targetId = pro.SupplierId;
                }
                Map<string, PromotionCondition> map = getConditionMap();
                return map != null && map.ContainsKey(targetId);
            }
        }

        public bool isExcept(order.model.OrderPro pro)
        {
            List<string> exceptList = getExceptList();
            // No exclusion applies without a non-empty exceptList and a set exceptType. Unknown
            // exceptType values also exclude nothing.
            if (exceptList == null || exceptList.Count == 0 || string.IsNullOrEmpty(exceptType))
            {
                return false;
            }
            string targetId = "";
            if (exceptType.Equals("product"))
            {
                // Unlike isOnSale, the product case compares ProId alone, without StyleId, so an
                // exclusion covers every style of the product.
                targetId = pro.ProId;
            }
            else if (exceptType.Equals("category"))
            {
                targetId = pro.CateId;
            }
            else if (exceptType.Equals("supplier"))
            {
                targetId = pro.SupplierId;
            }
            else
            {
                return false;
            }
            return exceptList.Contains(targetId);
        }
    }

    /// <summary>
    /// 促销套装
    /// </summary>
    public class PromotionCombo
    {
        public string combination_id { get; set; }
        public string combination_name { get; set; }
        public string combination_count { get; set; }
        public string combination_price { get; set; }
        /// <summary>
        /// Filled from product_list on the first getProMap call and kept afterwards.
        /// </summary>
        private Map<string, PromotionPro> mProMap;
        /// <summary>
        /// 促销商品
        /// </summary>
        public List<PromotionPro> product_list { get; set; }
        /// <summary>
        /// 套装名称
        /// </summary>
        /// <returns></returns>
		public string getComboName()
        {
            return this.combination_name ?? "";
        }
        /// <summary>
        /// 促销套装价格
        /// </summary>
        /// <returns></returns>
		public float getComboPrice()
        {
            return DecimalUtils.Trim(combination_price, 2);
        }
        /// <summary>
        /// 促销商品列表
        /// </summary>
        /// <returns></returns>
		public Map<string, PromotionPro> getProMap()
        {
            if (mProMap == null)
            {
                mProMap = new Map<string, PromotionPro>();
                if (product_list != null)
                {
                    foreach (PromotionPro pro in product_list)
                    {
                        // Uses the same proid-plus-SKU key as PromotionActivity's product maps; a
                        // duplicate key keeps the last product.
                        mProMap.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
                    }
                }
            }
            return mProMap;
        }

        /// <summary>
        /// 固定套装商品id
        /// </summary>
        /// <returns></returns>
        public string getFixedProId()
        {
            // Returns the proid-plus-SKU key of the first product whose is_fixed is 1. It returns
            // an empty string when no product is fixed or there is no list.
            if (product_list != null)
            {
                foreach (PromotionPro pro in product_list)
                {
                    if (pro.is_fixed == 1)
                    {
                        return pro.proid + pro.getSkuNo();
                    }
                }
            }
            return "";
        }
    }
    /// <summary>
    /// 促销条件
    /// </summary>
    public class PromotionCondition
    {
        /// <summary>
        /// Matched by id in PromotionActivity.getConditionMap; PromotionManager.Replace adds the id
        /// to the category or supplier targets.
        /// </summary>
        public string id { get; set; }
        public string discount_rate { get; set; }
        public float per_order_limit { get; set; }
        public List<string> subset_cat_ids { get; set; }
    }

    public class PromotionCoupon
    {
        /// <summary>
        /// The threshold that PromotionManager.getCoupon compares, after DecimalUtils.Trim to 2,
        /// with the summed prices of the lines the activity covers.
        /// </summary>
        public float full { get; set; }
        public float price { get; set; }
        public string coupon_id { get; set; }
        public string title { get; set; }
        public string name { get; set; }
    }
}
