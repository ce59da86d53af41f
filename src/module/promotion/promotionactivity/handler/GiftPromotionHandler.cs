/*
 * Adds gift lines to the order when its lines contain the required products, and removes them
 * again. setup groups the promotion's condition and result products by group_id through
 * SectionalizationPro. For each group, it checks that eligible lines hold enough units of every
 * required barcode, then looks up each gift by barcode through ProPool and appends it as a gift
 * line tagged with this promotion. cancelPromotion removes those tagged gift lines, and
 * TrialDiscount leaves prices unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.product;
using weltator.module.product.model;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    public class GiftPromotionHandler : PromotionHandler
    {

        /// <summary>
        /// Cache of condition products keyed by proid + getSkuNo, matched in isOnSale against ProId
        /// + StyleId.
        /// </summary>
        private Map<string, PromotionPro> mProMap;
        /// <summary>
        /// Maps each group_id to the products that must be bought; filled by SectionalizationPro.
        /// </summary>
        private Map<string, List<PromotionPro>> mNeedBuyProMap;
        /// <summary>
        /// Maps each group_id to the gift products granted for that group.
        /// </summary>
        private Map<string, List<PromotionPro>> mGiftProMap;
        /// <summary>
        /// Condition group ids in first-seen order; setup iterates only these, so a group that
        /// appears only among results is never granted.
        /// </summary>
        private List<string> GroupIdList;

        public GiftPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        //取消促销商品
        public override bool cancelPromotion()
        {
            bool result = false;
            {
                List<OrderPro> proList = OrderManager.Get().GetPros();
                // The live list is modified inside the loop, so a copy is enumerated instead,
                // because removing from a List during its own foreach throws.
                List<OrderPro> pros = new List<OrderPro>(proList);
                foreach (OrderPro giftPro in pros.Where(pro => StringExtensions.NotEmpty(pro.PromotionId) && pro.PromotionId.Equals(mPromotion.id) && pro.IsGift))
                {
                    proList.Remove(giftPro);
                    result = true;
                }
            }
            return result;
        }

        //设置赠品
        public override bool setup()
        {
            if (mPromotion == null) return false;
            bool result = false;
            // Groups are rebuilt on every call, so the maps always reflect the promotion's current
            // lists.
            SectionalizationPro();
            List<OrderPro> orderProList = OrderManager.Get().GetPros();
            foreach (string groupId in GroupIdList)
            {
                //判断主商品是否满足
                bool isSuitable = true;
                foreach (PromotionPro promotionPro in mNeedBuyProMap.Get(groupId))
                {
                    // Units of a required barcode are summed over all eligible lines, so one
                    // product spread across several lines still counts; every requirement in the
                    // group must be met.
                    float proNum = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.Barcode.Equals(promotionPro.bar_code)).Sum(orderPro => orderPro.Num);
                    if (proNum < promotionPro.num)
                    {
                        isSuitable = false;
                        break;
                    }
                }
                if (!isSuitable) continue;
                foreach (PromotionPro promotionPro in mGiftProMap.Get(groupId))
                {
                    // The gift line is added inside the lookup callback and only when the lookup
                    // succeeds; the group still makes the result true when it fails.
                    ProPool.Get().FindProByCode(promotionPro.bar_code, taskResult =>
                    {
                        if (!taskResult.IsSucceed) return;
                        // The first product found is used, with its num set to the gift quantity.
                        Product proData = taskResult.Data.ProList[0];
                        proData.num = DecimalUtils.Format3(promotionPro.num);
                        OrderPro pro = new OrderPro(proData) {PromotionId = mPromotion.id, IsGift = true, GiftFrom = "促销搭赠"};
                        OrderManager.Get().GetPros().Add(pro);
                    });
                }
                result = true;
            }
            return result;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        private bool isOnSale(OrderPro pro)
        {
            if (StringExtensions.IsEmpty(pro.Barcode))
            {
                return false;
            }
            string proNo = pro.ProId + pro.StyleId;
            if (!getProMap().ContainsKey(proNo))
            {
                return false;
            }
            // A line counts toward a gift only if it is untagged, carries no discount other than
            // 会员折扣, has no promotion reduction and is not itself a gift.
            return TextUtils.isEmpty(pro.PromotionId) && (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣")) && !pro.HasReduceOfPromotion() && !pro.IsGift;
        }

        public Map<string, PromotionPro> getProMap()
        {
            // The cache is reused when it has entries; an empty cache is refilled from
            // pro_condition, and a duplicate key keeps the last entry.
            if (mProMap != null && mProMap.Count != 0)
            {
                return mProMap;
            }

            if (mProMap == null)
                mProMap = new Map<string, PromotionPro>();
            List<PromotionPro> list = mPromotion.pro_condition;
            if (list == null)
                return mProMap;
            foreach (PromotionPro promotionPro in list)
            {
                mProMap.Put(promotionPro.proid + promotionPro.getSkuNo(), promotionPro, KeyAlreadyExistAction.REPLACE);
            }
            return mProMap;
        }

        public void SectionalizationPro()
        {
            mNeedBuyProMap = new Map<string, List<PromotionPro>>();
            mGiftProMap = new Map<string, List<PromotionPro>>();
            GroupIdList = new List<string>();
            List<PromotionPro> promotionPros = mPromotion.pro_result;
            // If either list is null or empty, the maps stay empty and setup grants nothing; the
            // inner assignment reuses promotionPros only to test pro_condition.
            if (promotionPros == null || promotionPros.Count <= 0
                    || ((promotionPros = mPromotion.pro_condition) == null || promotionPros.Count <= 0))
                return;
            foreach (PromotionPro proResult in mPromotion.pro_result)
            {
                if (!mGiftProMap.ContainsKey(proResult.group_id))
                {
                    mGiftProMap.Put(proResult.group_id, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                    mGiftProMap.Get(proResult.group_id).Add(proResult);
                }
                else
                {
                    mGiftProMap.Get(proResult.group_id).Add(proResult);
                }
            }
            foreach (PromotionPro proCondition in mPromotion.pro_condition)
            {
                if (!mNeedBuyProMap.ContainsKey(proCondition.group_id))
                {
                    mNeedBuyProMap.Put(proCondition.group_id, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                    mNeedBuyProMap.Get(proCondition.group_id).Add(proCondition);
                    GroupIdList.Add(proCondition.group_id);
                }
                else
                {
                    mNeedBuyProMap.Get(proCondition.group_id).Add(proCondition);
                }
            }
        }
    }
}
