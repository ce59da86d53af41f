/*
 * Applies a points-for-discount promotion to the order lines held by OrderManager, and undoes it.
 * setup skips lines that fail isOnSale or already carry a promotion, gift, discount or reduction.
 * It groups each remaining line under a limit key chosen by condition type, and works out the paid
 * price, the amount taken off and the points cost. It rounds the price as active_price_set asks
 * and tags the line through setBonus. When a line holds more units than its key has left, it is
 * split in two. cancelPromotion clears those tags from lines that carry this activity's id.
 */
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.promotion.model;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace weltator.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 功能描述：Bonus换购处理器
    /// </summary>
    public class BonusTradePromotionHandler : PromotionHandler
    {
        public BonusTradePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Resets the bonus cost, the reduce amount, the use-bonus flag, the promotion id and the
        /// "tip" on every line whose PromotionId equals mPromotion.id. Returns true if at least one
        /// line was reset.
        /// </summary>
        public override bool cancelPromotion()
        {
            bool success = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            foreach (OrderPro pro in pros)
            {
                // 购物车添加限制一个促销活动
                if (StringExtensions.NotEmpty(pro.PromotionId) && pro.PromotionId.Equals(mPromotion.id))
                {
                    pro.trade_bonus = 0;
                    pro.trade_price = 0;
                    pro.SetUseBonus(false);
                    pro.PromotionId = "";

                    pro.RemoveAttachValue("tip");
                    success = true;
                }
            }
            return success;
        }


        //避免重复逻辑，提取categorys
        public override bool setup()
        {
            // With no activity nothing is applied and false is returned.
            if (mPromotion == null) return false;

            bool success = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            Map<string, PromotionPro> proMap = getResultProMap();
            string conditionType = getConditionType();
            bool isAll = conditionType.Equals("all");
            bool isCategory = conditionType.Equals("category");
            bool isSupplier = conditionType.Equals("supplier");
            bool isProduct = conditionType.Equals("product");
            Map<string, PromotionCondition> conditionMap = getConditionMap();
            // Remaining quantity allowed per limit key. It is filled the first time a key is seen
            // and lowered after each applied line, so all lines that share a key draw on one
            // limit.
            Map<string, decimal> limits = new Map<string, decimal>();
            string activePriceSet = mPromotion.active_price_set;
            float bonus = mPromotion.per_yuan_need_bonus;
            float discountRate = DecimalUtils.Trim(mPromotion.discount_rate, 4);

            for (int i = 0; i < pros.Count; i++)
            {
                OrderPro pro = pros[i];
                if (!isOnSale(pro)) continue;
                // Each line takes at most one activity, so a line that is already promoted, a
                // gift, discounted, reduced or marked undiscountable is left untouched.
                if (!TextUtils.isEmpty(pro.PromotionId)
                    || pro.IsGift || pro.IsDiscounted()
                    || pro.HasReduceOfPromotion()
                    || pro.IsUnDiscount()) continue;
                // ProId + StyleId has the same shape as the keys of getResultProMap.
                string productKey = pro.ProId + pro.StyleId;
                string skuCode = productKey;
                // In category mode the line's category id is replaced by the id of a condition
                // whose subset_cat_ids contains it. If several conditions contain it, the last one
                // visited wins.
                if (isCategory)
                {
                    skuCode = pro.CateId;
                    foreach (PromotionCondition condition in conditionMap.Values)
                    {
                        string aliasCateId = condition.id;
                        List<string> subsetCateIds = condition.subset_cat_ids;
                        if (subsetCateIds != null && subsetCateIds.Contains(skuCode))
                        {
                            skuCode = aliasCateId;
                        }
                    }
                }
                else if (isSupplier)
                {
                    skuCode = pro.SupplierId;
                }

                if (!limits.ContainsKey(skuCode))
                {
                    float perOrderLimit = 0;
                    if (isAll)
                    {
                        if (mPromotion.per_order_limit != 0)
                        {
                            perOrderLimit = mPromotion.per_order_limit;
                        }
                    }
                    else if (isCategory || isSupplier)
                    {
                        if (conditionMap.ContainsKey(skuCode))
                        {
                            PromotionCondition condition = conditionMap.Get(skuCode);
                            if (condition.per_order_limit != 0)
                            {
                                perOrderLimit = condition.per_order_limit;
                            }
                        }
                    }
                    else if (isProduct)
                    {
                        if (proMap.ContainsKey(productKey))
                        {
                            PromotionPro p = proMap.Get(productKey);
                            if (p.per_order_limit != 0)
                            {
                                perOrderLimit = p.per_order_limit;
                            }
                        }
                    }

                    // A limit of zero at every level counts as unlimited and is stored as
                    // 1,000,000 units.
                    if (perOrderLimit == 0)
                    {
                        perOrderLimit = 1000000;
                    }
                    limits.Put(skuCode, DecimalUtils.Trim2decimal(perOrderLimit, 5), KeyAlreadyExistAction.REPLACE);

                }

                decimal availNum = limits.Get(skuCode);

                // Once a key's limit has been used up, later lines with the same key are skipped.
                if (availNum <= decimal.Zero) continue;

                float oldPrice = pro.Price;
                float discountPrice = 0;
                float reducePrice = 0;
                BonusTrade bonusTrade = new BonusTrade();

                // discount_rate is the fraction taken off. Example: price 10.00 at rate 0.15 pays
                // 8.50 and reduces 1.50. trade_bonus is bonus × 1.50, and bonus comes from
                // per_yuan_need_bonus, the points asked per yuan taken off.
                if (isAll)
                {
                    // newRate is the fraction paid. For example, a rate of 0.15 gives 0.85.
                    float newRate = DecimalUtils.Trim(1 - discountRate, 4);
                    discountPrice = DecimalUtils.mul(oldPrice, newRate, 2).ToFloat(2);
                    bonusTrade.reduce_price = DecimalUtils.Trim(oldPrice - (discountPrice), 2);
                    bonusTrade.trade_bonus = DecimalUtils.Trim(bonus * bonusTrade.reduce_price, 2);
                }
                else if (conditionMap.Count != 0)
                {
                    bool found = false;
                    if (!TextUtils.isEmpty(skuCode))
                    {
                        foreach (PromotionCondition condition in conditionMap.Values)
                        {
                            List<string> subsetCateIds = condition.subset_cat_ids;
                            if (subsetCateIds != null && subsetCateIds.Contains(skuCode))
                            {
                                found = true;
                                skuCode = condition.id;
                                break;
                            }
                        }

                        if (found || conditionMap.ContainsKey(skuCode))
                        {
                            PromotionCondition condition = conditionMap.Get(skuCode);
                            float newRate = DecimalUtils.Trim(condition.discount_rate, 4);
                            float oldRate = DecimalUtils.Trim(1 - newRate, 4);
                            discountPrice = DecimalUtils.mul(oldPrice, oldRate, 2).ToFloat(2);
                            bonusTrade.reduce_price = DecimalUtils.Trim(oldPrice - (discountPrice), 2);
                            bonusTrade.trade_bonus = DecimalUtils.Trim(bonus * bonusTrade.reduce_price, 2);
                        }
                    }
                }
                else if (proMap.ContainsKey(productKey))
                {
                    PromotionPro p = proMap.Get(productKey);
                    discountPrice = DecimalUtils.Trim(p.price, 2);
                    bonusTrade.reduce_price = DecimalUtils.Trim(oldPrice - (discountPrice), 2);
                    bonusTrade.trade_bonus = DecimalUtils.Trim(p.bonus, 2);
                }


                // Rounding rules: "去掉角和分" rounds any fractional yuan up, so 8.50 becomes 9. "去掉分"
                // keeps one decimal and rounds up, so 8.53 becomes 8.5 + 0.1 = 8.6, while 8.50
                // stays as it is.
                float newPrice = discountPrice;
                if (!TextUtils.isEmpty(activePriceSet))
                {
                    if (activePriceSet.Equals("去掉角和分"))
                    {
                        if (DecimalExtensions.ToDecimal(discountPrice, 2) % DecimalExtensions.ToDecimal(1f, 2) > decimal.Zero)
                        {
                            newPrice = (float)Math.Ceiling(discountPrice);
                        }
                    }
                    else if (activePriceSet.Equals("去掉分"))
                    {
                        if (DecimalExtensions.ToDecimal(discountPrice, 2) % DecimalExtensions.ToDecimal(0.1f, 2) > decimal.Zero)
                        {
                            newPrice = DecimalUtils.Down(discountPrice, 1) + 0.1f;
                        }
                    }
                }
                // 原价 - 应付款 = 减免
                bonusTrade.reduce_price = DecimalUtils.Trim(oldPrice - newPrice, 2);


                // The promotion applies only when the price actually drops and stays at zero or
                // above.
                if (newPrice < oldPrice && newPrice >= 0)
                {
                    decimal num = DecimalExtensions.ToDecimal(pro.Num, 5);
                    if (availNum >= num)
                    {
                        setBonus(pro, bonusTrade);
                    }
                    else
                    {
                        // Split example: 2 units left and a line of 5. The line keeps 2 units with
                        // the bonus, and a copy with 3 units and no promotion is inserted right
                        // after it. ++i makes the loop step over the copy, so it is not checked
                        // again.
                        float limitNum = DecimalUtils.Trim(availNum, 5);
                        float limitRemainNum = DecimalUtils.Trim(num - availNum, 5);
                        OrderPro newPro = pro.Copy();
                        pro.Num = limitNum;
                        newPro.Num = limitRemainNum;
                        newPro.PromotionId = "";
                        setBonus(pro, bonusTrade);
                        pros.Insert(++i, newPro);
                    }
                    // The full line quantity is taken off, so after a split the key goes to zero
                    // or below (2 − 5 = −3) and later lines with that key are skipped.
                    limits.Put(skuCode, availNum - num, KeyAlreadyExistAction.REPLACE);
                    success = true;
                }
            }
            return success;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            // Returns the line price unchanged, with no preview of the bonus discount.
            return pro.Price;
        }

        /// <summary>
        /// Writes the tags that cancelPromotion clears: the bonus cost, the reduce amount, this
        /// activity's id and its name under "tip".
        /// </summary>
        private void setBonus(OrderPro pro, BonusTrade bonusTrade)
        {
            // 打Bonus标记
            pro.SetUseBonus(true);
            pro.trade_bonus = bonusTrade.trade_bonus;
            pro.trade_price = bonusTrade.reduce_price;
            pro.PromotionId = getPromotionId();
            pro.PutAttachValue("tip", mPromotion.activity_name);
        }

        /// <summary>
        /// Lines caught by isExcept are refused. "all" accepts every other line, and "product"
        /// needs ProId + StyleId in getResultProMap. "category" accepts a line when a condition's
        /// subset contains its category id or a condition is keyed by that id, and "supplier" needs
        /// a condition keyed by the supplier id. For any other type the lookup key is "".
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (isExcept(pro))
            {
                return false;
            }
            string conditionType = getConditionType();
            if (conditionType.Equals("all"))
            {
                return true;
            }

            if (conditionType.Equals("product"))
            {
                string sku = pro.ProId + pro.StyleId;
                return getResultProMap().ContainsKey(sku);
            }
            string condition_id = "";
            if (conditionType.Equals("category"))
            {
                condition_id = pro.CateId;
            }
            else if (conditionType.Equals("supplier"))
            {
                condition_id = pro.SupplierId;
            }
            Map<string, PromotionCondition> conditionMap = getConditionMap();

            if (conditionType.Equals("category"))
            {
                foreach (PromotionCondition condition in conditionMap.Values)
                {
                    List<string> subsetCateIds = condition.subset_cat_ids;
                    if (subsetCateIds!=null && subsetCateIds.Contains(condition_id))
                    {
                        return true;
                    }
                }
            }

            return conditionMap != null && conditionMap.ContainsKey(condition_id);
        }

    }
}
