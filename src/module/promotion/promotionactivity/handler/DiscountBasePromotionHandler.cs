/*
 * Applies a rate-based discount promotion to the current order's lines and can undo it. setup
 * walks the line list from OrderManager and keeps only the lines the promotion covers. For each
 * one it works out a per-product purchase limit and a discount rate, rounds the resulting price
 * when the promotion asks for that, and settles conflicts with any discount already on the line.
 * It then hands the rate to the subclass's setDiscount, splitting the line when its quantity
 * exceeds the remaining limit. Subclasses also supply calcDiscountRate, and TrialDiscount reuses
 * the same rate steps without limits or conflict checks to quote one discounted price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.shop;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    public abstract class DiscountBasePromotionHandler : PromotionHandler
    {
        /// <summary>
        /// These are the DiscountFrom sources that a price-priority promotion may replace when
        /// 10000 or fewer units remain; WHITE_LIST_NO_LIMIT, used above that, also admits 第二件打折 and
        /// 满件折扣.
        /// </summary>
        private static string[] WHITE_LIST = {"特价促销", "打折促销", "整单打折", "会员折扣"};
        private static string[] WHITE_LIST_NO_LIMIT = {"特价促销", "打折促销", "整单打折", "第二件打折", "满件折扣", "会员折扣"};

        public DiscountBasePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        //取消促销商品
        public override bool cancelPromotion()
        {
            // Only lines tagged with this promotion's id are touched: each is reset through
            // cancelDiscount and untagged, and the result is true when at least one line matched.
            bool result = false;
            List<OrderPro> orderProList = OrderManager.Get().GetPros();
            foreach (OrderPro orderPro in orderProList)
            {
                if (!string.IsNullOrEmpty(orderPro.PromotionId) && orderPro.PromotionId.Equals(mPromotion.id))
                {
                    orderPro.cancelDiscount();
                    result = true;
                    orderPro.PromotionId = "";
                }
            }
            return result;
        }

        //设置打折
        public override bool setup()
        {
            // With no promotion nothing is applied; otherwise the result turns true as soon as any
            // line receives the discount.
            if (mPromotion == null) return false;
            bool result = false;
            // map_result_pro is looked up with ProId + StyleId, the same key built for each line
            // below, and supplies product-type limits and rates.
            Map<string, PromotionPro> map_result_pro = getResultProMap();
            List<OrderPro> orderProList = OrderManager.Get().GetPros();
            // Day-mode remaining counts come from the order's member; the null-conditional chain
            // yields null when there is no order or member.
            List<LimitSurplus> limit_surplus_array = OrderManager.Get().GetOrder()?.member?.activity_product_left_num;
            bool is_limit_day_system = mPromotion.LimitedQuantitySystemIsDays(); //活动限购是否是按天限制 true:是按天限制  false: 按订单限制
            string skuType = getConditionType();
            bool isAll = skuType.Equals("all");
            bool isCategory = skuType.Equals("category");
            bool isSupplier = skuType.Equals("supplier");
            bool isProduct = skuType.Equals("product");
            Map<string, PromotionCondition> conditionMap = getConditionMap();
            bool PromotionPricePriority = ShopConfigUtils.get().PromotionPricePriority(); //优先按设置最低的促销价格
            bool isSharedVip = mPromotion.SharedVipDiscount();
            // ProCount holds, per ProId + StyleId, how many units can still be discounted; it is
            // seeded on the first line of a product and reduced after each discounted line, so
            // several lines of one product share a single limit.
            Map<string, decimal> ProCount = new Map<string, decimal>();
            int priority = mPromotion.priority;
            for (int i = 0; i < orderProList.Count; i++)
            {
                OrderPro orderPro = orderProList[i];
                if (!isOnSale(orderPro))
                {
                    continue;
                }
                // Gift lines, lines already reduced by a promotion and lines marked as not
                // discountable are left alone.
                if (!(!orderPro.IsGift && !orderPro.HasReduceOfPromotion()) || orderPro.IsUnDiscount())
                {
                    continue;
                }
                // CateId carries the category or supplier id according to the condition type and
                // stays empty for all and product.
                string ProId = orderPro.ProId + orderPro.StyleId;
                string CateId = "";
                if (isCategory)
                {
                    CateId = orderPro.CateId;
                }
                else if (isSupplier)
                {
                    CateId = orderPro.SupplierId;
                }
                decimal left_activity_buy_count;
                if (is_limit_day_system)
                {//  day：按天限制
                    if (!ProCount.ContainsKey(ProId))
                    {
                        float per_order_day_limit = 0;
                        string barcode = orderPro.Barcode;
                        if (orderPro.Type.Equals("散称"))
                        {
                            // For 散称 items the limit record is matched on five characters starting
                            // at index 2: a 7-character barcode drops its first two characters,
                            // and a longer one keeps characters 2 to 6.
                            if (barcode.Length == 7)
                                barcode = barcode.Substring(2, barcode.Length - 2);
                            if (barcode.Length > 7)
                                barcode = barcode.Substring(2, 5);
                        }
                        string finalBarcode = barcode;
                        // If several records match, the last one wins. With no match, or no
                        // member or list, the limit stays 0, so in day mode the line is skipped.
                        foreach (LimitSurplus limitSurplus in (limit_surplus_array ?? new List<LimitSurplus>()).Where(surplus => surplus.activity_id.Equals(mPromotion.id) && surplus.bar_code.Equals(finalBarcode)))
                        {
                            per_order_day_limit = limitSurplus.left_num;
                        }
                        ProCount.Put(ProId, DecimalUtils.Trim2decimal(per_order_day_limit, 5), KeyAlreadyExistAction.REPLACE);
                    }
                }
                else
                {
                    if (!ProCount.ContainsKey(ProId))
                    {
                        float per_order_limit = 0;
                        // In order mode the limit comes from the promotion itself, the matching
                        // category or supplier condition, or the matching product entry, depending
                        // on the condition type.
                        if (isAll)
                        {
                            per_order_limit = mPromotion.per_order_limit;
                        }
                        else if (isCategory || isSupplier)
                        {
                            if (conditionMap.ContainsKey(CateId))
                            {
                                PromotionCondition condition = conditionMap.Get(CateId);
                                per_order_limit = condition.per_order_limit;
                            }
                        }
                        else if (isProduct)
                        {
                            if (map_result_pro.ContainsKey(ProId))
                            {
                                PromotionPro promotionPro = map_result_pro.Get(ProId);
                                per_order_limit = promotionPro.per_order_limit;
                            }
                        }
                        // A limit of 0 means unlimited here and becomes 1000000, which also makes
                        // is_prefer true further down.
                        if (per_order_limit == 0)
                        {
                            per_order_limit = 1000000;
                        }
                        ProCount.Put(ProId, DecimalUtils.Trim2decimal(per_order_limit, 5), KeyAlreadyExistAction.REPLACE);
                    }
                }

                left_activity_buy_count = ProCount.Get(ProId);

                //限购数量为0，不参与活动
                if (left_activity_buy_count <= decimal.Zero)
                {
                    continue;
                }
                // The rate is resolved in this order: the promotion rate, then the category or
                // supplier condition's rate when one matches, then the subclass's calcDiscountRate
                // for a per-product override.
                float discount = DecimalUtils.Trim(mPromotion.discount_rate, 5);
                if (conditionMap.Count != 0)
                {
                    if (!string.IsNullOrEmpty(CateId))
                    {
                        if (conditionMap.ContainsKey(CateId))
                        {
                            PromotionCondition condition = conditionMap.Get(CateId);
                            float cateDiscount = DecimalUtils.Trim(condition.discount_rate, 5);
                            discount = DecimalUtils.Trim(cateDiscount, 5);
                        }
                    }
                }
                discount = calcDiscountRate(map_result_pro, discount, orderPro);

                string active_price_set = mPromotion.active_price_set;
                if (!string.IsNullOrEmpty(active_price_set))
                {
                    float old_price = orderPro.Price;
                    // Example for 去掉角和分: a price of 10 at rate 0.85 gives 8.5; its remainder
                    // modulo 1 is 0.5, so Math.Ceiling raises it to 9.
                    float new_price = DecimalUtils.Trim(old_price * discount, 2);//优化打折后的价格精度
                    float current_price = new_price;
                    //根据活动设置重新定价，更新折扣
                    if (active_price_set.Equals("去掉角和分"))
                    {
                        if (DecimalExtensions.ToDecimal(new_price, 2) % DecimalExtensions.ToDecimal(1f, 2) > decimal.Zero)
                        {
                            current_price = (float) Math.Ceiling(new_price);
                        }
                    }
                    else if (active_price_set.Equals("去掉分"))
                    {
                        if (DecimalExtensions.ToDecimal(new_price, 2) % DecimalExtensions.ToDecimal(0.1f, 2) > decimal.Zero)
                        {
                            // For 去掉分, a price with digits below the tenth is passed through
                            // DecimalUtils.Down at one place and then raised by 0.1.
                            current_price = DecimalUtils.Down(new_price, 1) + 0.1f;
                        }
                    }
                    // When rounding moved the price, the rate is recomputed from it (9 / 10 gives
                    // 0.9), so setDiscount receives the rate that produces the rounded price.
                    if (DecimalUtils.Diff(current_price, new_price, 2) > decimal.Zero)
                    {
                        discount = DecimalUtils.Trim(current_price / old_price, 4);
                    }
                }

                // A rate of 1 or more gives no reduction and a negative rate is invalid; in either
                // case the line is skipped.
                if (discount >= 1 || discount < 0)
                {
                    continue;
                }
                bool isDiscounted = orderPro.IsDiscounted();
                string DiscountFrom = orderPro.DiscountFrom;
                if (isDiscounted)
                {

                    // An existing discount is kept when its rate is lower than the new one, or
                    // when it came from 单品打折.
                    if (DecimalExtensions.Lt(orderPro.getDiscountRate(), discount) || DiscountFrom.Equals("单品打折"))
                    {
                        continue;
                    }
                    // Above 10000 remaining units the limit counts as unlimited, as with the
                    // 1000000 default, and the wider WHITE_LIST_NO_LIMIT applies.
                    bool is_prefer = left_activity_buy_count > new decimal(10000);
                    if (PromotionPricePriority)
                    {
                        string[] list = is_prefer ? WHITE_LIST_NO_LIMIT : WHITE_LIST;
                        if (!StringExtensions.EqualsAnyOne(DiscountFrom, list))
                        {
                            continue;
                        }
                    }
                }
                // Without price priority, a line already tagged with any promotion keeps that
                // promotion.
                if (!PromotionPricePriority && StringExtensions.NotEmpty(orderPro.PromotionId))
                {
                    continue;
                }
                // At priority 0, a member discount that is already lower than this rate is kept.
                if (priority == 0 && orderPro.IsDiscounted() && DiscountFrom.Equals("会员折扣") && orderPro.getDiscountRate() < discount)
                {
                    continue;
                }
                // When the promotion cannot stack with the member price, an active member price is
                // removed before the discount is applied.
                if (!isSharedVip)
                {
                    if (orderPro.UseVipPrice())
                    {
                        orderPro.CancelVipPrice();
                    }
                }
                float num = orderPro.Num;
                // The whole line fits within the remaining limit, so it is discounted as it
                // stands.
                if (left_activity_buy_count >= DecimalExtensions.ToDecimal(num, 4))
                {
                    setDiscount(orderPro, discount);
                }
                else
                {
                    // Split example: with 3 units left and a line of 5, this line becomes a
                    // discounted 3 and an untagged copy of 2 is inserted right after it; ++i steps
                    // over the copy so this loop never processes it.
                    float limitNum = DecimalUtils.Trim(left_activity_buy_count, 4);
                    float limitRemainNum = DecimalUtils.Trim(DecimalExtensions.ToDecimal(num, 4) - left_activity_buy_count, 4);
                    OrderPro newOrderPro = orderPro.Copy();
                    orderPro.Num = limitNum;
                    newOrderPro.Num = limitRemainNum;
                    newOrderPro.PromotionId = "";
                    setDiscount(orderPro, discount);
                    orderProList.Insert(++i, newOrderPro);
                }
                // The count is reduced by the line's original num, so after a split it drops below
                // zero (3 - 5 = -2) and later lines of the same product are skipped; without a
                // split, 10 left and 4 bought leaves 6.
                ProCount.Put(ProId, DecimalUtils.Trim2decimal(DecimalExtensions.ToFloat(left_activity_buy_count, 4) - num, 4), KeyAlreadyExistAction.REPLACE);
                result = true;
            }
            return result;
        }

        //是否属于促销范畴
        private bool isOnSale(OrderPro pro)
        {
            // Excluded lines never qualify. Otherwise, all accepts every line, product needs a
            // result-map entry, and category and supplier need a condition keyed by the line's id;
            // any other type looks up an empty key.
            if (isExcept(pro))
            {
                return false;
            }
            string skuType = getConditionType();
            if (skuType.Equals("all"))
            {
                return true;
            }
            if (skuType.Equals("product"))
            {
                string proNo = pro.ProId + pro.StyleId;
                return getResultProMap().ContainsKey(proNo);
            }
            else
            {
                string typeSkuNo = "";
                switch (skuType)
                {
                    case "category":
                        typeSkuNo = pro.CateId;
                        break;
                    case "supplier":
                        typeSkuNo = pro.SupplierId;
                        break;
                }
                Map<string, PromotionCondition> conditionMap = getConditionMap();
                return conditionMap != null && conditionMap.ContainsKey(typeSkuNo);
            }
        }

        /// <summary>
        /// Quotes this promotion's price for one line using the same eligibility and rate steps as
        /// setup, but with no scope, limit, conflict or member checks; returning the unchanged
        /// price means no reduction applies.
        /// </summary>
        public override double TrialDiscount(OrderPro pro)
        {
            if (!(!pro.IsGift && !pro.HasReduceOfPromotion()) || pro.IsUnDiscount())
            {
                return pro.Price;
            }
            string skuType = getConditionType();
            bool isAll = skuType.Equals("all");
            bool isCategory = skuType.Equals("category");
            bool isSupplier = skuType.Equals("supplier");
            bool isProduct = skuType.Equals("product");
            Map<string, PromotionCondition> conditionMap = getConditionMap();
            Map<string, PromotionPro> mapResultProMap = getResultProMap();
            bool isSharedVip = mPromotion.SharedVipDiscount();
            Map<string, decimal> ProCount = new Map<string, decimal>();
            int priority = mPromotion.priority;
            string typeSkuNo = "";
            if (isCategory)
            {
                typeSkuNo = pro.CateId;
            }
            else if (isSupplier)
            {
                typeSkuNo = pro.SupplierId;
            }
            float discount = DecimalUtils.Trim(mPromotion.discount_rate, 5);
            if (conditionMap.Count != 0)
            {
                if (!string.IsNullOrEmpty(typeSkuNo))
                {
                    if (conditionMap.ContainsKey(typeSkuNo))
                    {
                        PromotionCondition condition = conditionMap.Get(typeSkuNo);
                        float cateDiscount = DecimalUtils.Trim(condition.discount_rate, 5);
                        discount = DecimalUtils.Trim(cateDiscount, 5);
                    }
                }
            }
            discount = calcDiscountRate(mapResultProMap, discount, pro);

            string active_price_set = mPromotion.active_price_set;
            if (!string.IsNullOrEmpty(active_price_set))
            {
                float old_price = pro.Price;
                float new_price = DecimalUtils.Trim(old_price * discount, 2);//优化打折后的价格精度
                float current_price = new_price;
                //根据活动设置重新定价，更新折扣
                if (active_price_set.Equals("去掉角和分"))
                {
                    if (DecimalExtensions.ToDecimal(new_price, 2) % DecimalExtensions.ToDecimal(1f, 2) > decimal.Zero)
                    {
                        current_price = (float) Math.Ceiling(new_price);
                    }
                }
                else if (active_price_set.Equals("去掉分"))
                {
                    if (DecimalExtensions.ToDecimal(new_price, 2) % DecimalExtensions.ToDecimal(0.1f, 2) > decimal.Zero)
                    {
                        current_price = DecimalUtils.Down(new_price, 1) + 0.1f;
                    }
                }
                if (DecimalUtils.Diff(current_price, new_price, 2) > decimal.Zero)
                {
                    discount = DecimalUtils.Trim(current_price / old_price, 4);
                }
            }
            if (discount >= 1 || discount < 0)
            {
                return pro.Price;
            }
            // The price is multiplied by the rate and trimmed to two places, so 10 at 0.9 gives 9.
            return DecimalUtils.Trim(pro.Price * discount, 2);
        }

        /// <summary>
        /// Applies the rate to a line and tags it; setup calls it for every line it discounts,
        /// including the kept half of a split.
        /// </summary>
        protected abstract void setDiscount(OrderPro product, float discount_rate);

        /// <summary>
        /// Returns the final rate for a line, given the product map and the rate resolved so far;
        /// it may return the incoming rate unchanged.
        /// </summary>
        protected abstract float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro);
    }
}
