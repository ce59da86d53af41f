/*
 * Applies combination pricing: a fixed total price for combination_count units taken from a
 * combo's product list, which may require one fixed product. For each combo, setup keeps gathering
 * unit keys from eligible lines until a combo is full or can no longer be filled, and hands each
 * full set to applyCombo. applyCombo splits those units off as single-unit lines, shares the combo
 * price among them in proportion to their original prices, and moves them next to one another.
 * Work stops once the combo limit is reached, and recountDiscountPrice runs after any change.
 * cancelPromotion restores original prices and merges the lines back.
 */
using weltator.module.order;
using weltator.module.order.model;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace weltator.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 功能描述：组合促销处理器
    /// </summary>
    public class ComboPromotionHandler : PromotionHandler
    {
        public ComboPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Lines that carry this promotion's id get their combo difference cleared, their id
        /// removed and Price set back to OriginalPrice. MergeAndResortPros then runs once if
        /// anything changed, to join the single-unit lines that applyCombo split off.
        /// </summary>
        public override bool cancelPromotion()
        {
            bool success = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            foreach (OrderPro pro in pros)
            {
                // 购物车添加限制一个促销活动
                if (!string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(getPromotionId()))
                {
                    success = true;
                    pro.PromotionComboDiffPrice = 0;
                    pro.PromotionId = "";
                    pro.Price = pro.OriginalPrice;
                    pro.RemoveAttachValue("tip");
                }
            }
            if (success)
            {
                // 合并和排序
                OrderManager.Get().MergeAndResortPros(true, true);
            }

            return success;
        }

        /// <summary>
        /// Cache built by getProMap. It is rebuilt only while it is null or empty.
        /// </summary>
        private Map<string, PromotionPro> mProMap;

        public override bool setup()
        {
            PromotionActivity promotion = mPromotion;
            if (promotion == null) return false;

            bool success = false;

            // A limit of zero or less means no cap on how many combos apply (see the
            // availComboCount > 0 test below).
            int availComboCount = promotion.getComboLimit();
            int validComboCount = 0;
            List<PromotionCombo> combos = promotion.getComboList();
            if (combos == null || combos.Count == 0) return false;

            List<OrderPro> pros = OrderManager.Get().GetPros();

            foreach (PromotionCombo combo in combos)
            {

                Map<string, PromotionPro> proMap = combo.getProMap();
                // Combos with no products or no combination_id are skipped.
                if (proMap == null || proMap.Count == 0) continue;

                string comboId = combo.combination_id;


                if (TextUtils.isEmpty(comboId))
                {
                    continue;
                }
                int comboProNum = DecimalUtils.ParseInt(combo.combination_count);

                //复制表单行项目，用于回滚
                List<OrderPro> comboPros = new List<OrderPro>(pros);


                //处理有固定搭配商品
                string fixedProId = combo.getFixedProId();
                bool fixMode = !TextUtils.isEmpty(fixedProId);
                bool fixFound = false;

                // In fixed mode every eligible fixed-product line with at least one unit is moved
                // to the end of comboPros. If there is none, the whole combo is skipped.
                if (fixMode)
                {
                    for (int idx = 0; idx < pros.Count; idx++)
                    {
                        OrderPro pro = pros[idx];
                        string itemKey = pro.ProId + pro.StyleId;
                        if (fixedProId.Equals(itemKey))
                        {
                            if (!isOnSale(pro)) continue;
                            float num = pro.Num;
                            if (num < 1) continue;
                            comboPros.Remove(pro);
                            comboPros.Add(pro);
                            fixFound = true;
                        }
                    }

                    if (!fixFound) continue;
                }



                int roundCount = 0;
                while (true)
                {

                    roundCount++;
                    // Each combo gets at most 40 rounds. On the 40th an error is logged and work
                    // moves to the next combo.
                    if (roundCount == 40)
                    {
                        LogHelper.Error(new Exception($"组合活动遍历次数超出40次，活动id:{promotion.id}"), "异常信息");
                        break;
                    }
                    // Without a fixed product the flag starts true, so no slot is held back.
                    bool fixFoundInThisCombos = !fixMode;
                    bool enough = false;
                    String ids = "";
                    int foundProNum = 0;

                    foreach (OrderPro cachePro in comboPros)
                    {

                        if (!isOnSale(cachePro)) continue;
                        float remainNum = cachePro.Num;
                        if (remainNum < 1) continue;
                        string skuCode = cachePro.ProId + cachePro.StyleId;
                        if (!fixFoundInThisCombos)
                        {
                            if (skuCode.Equals(fixedProId))
                            {
                                fixFoundInThisCombos = true;
                            }
                        }

                        if (!proMap.ContainsKey(skuCode)) continue;

                        // Each unit of a line counts once. Until the fixed product has been
                        // reached, gathering stops at comboProNum − 1 so the last slot is left for
                        // it. Example: count 3, line A with 5 units, fixed F at the end: A gives
                        // two units, then F fills the set.
                        for (int num = 0; num < remainNum; num++)
                        {
                            if (!fixFoundInThisCombos)
                            {
                                //固定搭配一定要进
                                if (foundProNum == comboProNum - 1)
                                {
                                    break;
                                }
                            }
                            foundProNum++;
                            ids += skuCode + ",";
                            // 达到数量跳出循环
                            if (foundProNum >= comboProNum)
                            {
                                enough = true;
                                break;
                            }
                        }
                        if (enough) break;
                    }
                    if (enough)
                    {
                        string[] arr = ids.Trim(',').Split(',');
                        // A full set is applied. Otherwise the rounds for this combo stop.
                        if (arr.Length == comboProNum)
                        {
                            applyCombo(new List<string>(arr), pros, combo);
                            validComboCount++;
                            success = true;
                            // When the cap is reached, prices are recounted and setup returns at
                            // once, so the remaining combos are not tried.
                            if (availComboCount > 0 && validComboCount >= availComboCount)
                            {

                                //防止有些商品没有原价的，造成order计算报错,这里要处理一下
                                OrderManager.Get().GetOrder().recountDiscountPrice();
                                return true;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                    else
                    {
                        break;
                    }
                }
            }

            if (success)
            {
                //防止有些商品没有原价的，造成order计算报错,这里要处理一下
                OrderManager.Get().GetOrder().recountDiscountPrice();
            }
            return success;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Walks pros in order and takes one unit from each line whose key is still in ids. The
        /// line itself is used when its quantity is 1; otherwise a one-unit copy is made and the
        /// line keeps num − 1 units. Each key is removed from ids once per unit taken, and idx--
        /// revisits the same line so it can give more units while its key is still listed. The
        /// fixed product is put first in matchedPros, the others follow in line order.
        /// </summary>
        private void applyCombo(List<string> ids, List<OrderPro> pros, PromotionCombo combo)
        {
            float comboPrice = combo.getComboPrice();
            float totalOriPrice = 0;
            List<OrderPro> matchedPros = new List<OrderPro>();
            int minHitPosition = -1;

            string fixedProId = combo.getFixedProId();

            for (int idx = 0; idx < pros.Count; idx++)
            {
                OrderPro pro = pros[idx];
                string itemKey = pro.ProId + pro.StyleId;
                if (!ids.Contains(itemKey)) continue;

                if (!isOnSale(pro)) continue;
                float num = pro.Num;
                if (num < 1) continue;

                if (minHitPosition == -1)
                {
                    // Index of the first line used. The combo's units are placed from this
                    // position onward.
                    minHitPosition = pros.IndexOf(pro);
                }

                float proOriPrice = pro.OriginalPrice;
                ids.Remove(itemKey);
                OrderPro proTmp;
                //数量恰好为1
                if (Math.Abs(num - 1) < 2e-06)
                {
                    proTmp = pro;
                }
                else
                {

                    //复制给临时变量
                    proTmp = pro.Copy();
                    proTmp.Num = 1;
                    //原始行项目商品数要减一
                    pro.Num = num - 1;
                    if (pro.Num >= 1)
                    {
                        idx--;
                    }

                }
                proTmp.PromotionId = getPromotionId();
                proTmp.PutAttachValue("tip", combo.getComboName());

                // Sum of the original prices of the chosen units, used below as the denominator of
                // each share.
                totalOriPrice += proOriPrice;

                if (!TextUtils.isEmpty(fixedProId) && itemKey.Equals(fixedProId))
                {
                    matchedPros.Insert(0, proTmp);
                }
                else
                {
                    matchedPros.Add(proTmp);
                }

            }

            float sum = 0;
            int size = matchedPros.Count;
            int adjustHitPosition = minHitPosition;

            // Shares example: combo 100 with original prices 60 and 40. The first unit gets ratio
            // 0.6, so 60.00. The last gets 100 − 60 = 40.00, which takes up any rounding remainder
            // so the shares always add up to the combo price.
            for (int i = 0; i < size; i++)
            {
                OrderPro pro = matchedPros[i];
                float oriPrice = pro.OriginalPrice;

                float newPrice = 0;
                if (i == size - 1)
                {
                    //最后一个项目
                    newPrice = DecimalUtils.Trim(comboPrice - sum, 2);
                }
                else
                {
                    //comboPrice * x / garndTotal = newPrice
                    float ratio = DecimalUtils.Trim(oriPrice / totalOriPrice, 5);
                    newPrice = DecimalUtils.Trim(comboPrice * ratio, 2);
                    sum += newPrice;
                }

                // A share at or above the original price replaces Price. Otherwise Price is kept
                // and the gap is stored as the combo difference. Example: Price 60 with a share of
                // 45 stores 15.
                if (newPrice >= oriPrice)
                {
                    //避免出现优惠价比商品原价高的情况
                    pro.Price = newPrice;
                }
                else
                {
                    pro.PromotionComboDiffPrice = pro.Price - newPrice;
                }
                pro.cancelDiscount();
                // Units that are existing lines are swapped into place, and split-off copies are
                // inserted. Both advance the position, so the combo's units end up next to each
                // other.
                if (pros.Any(line => ReferenceEquals(line, pro)))
                {

                    int originalPos = pros.FindIndex(line => ReferenceEquals(line, pro));
                    //使用adjustHitPosition 而不是minHitPosition的原因，adjustHitPosition为上一个匹配商品的插入位置
                    //防止循环过程中，同时匹配商品A和商品A规格商品B的搭配插入顺序混乱，会反序插入匹配商品
                    ListUtils.Swap(pros, originalPos, adjustHitPosition++);
                }
                else
                {
                    pros.Insert(adjustHitPosition++, pro);

                }
            }

        }


        private bool isOnSale(OrderPro pro)
        {
            // A line is eligible only if it is not excluded, its key is in some combo's product
            // list, and it has no promotion id. It must also have no discount other than the
            // member discount, no promotion reduction, and must not be a gift.
            if (isExcept(pro))
            {
                return false;
            }

            string skuId = pro.ProId + pro.StyleId;

            if (!getProMap().ContainsKey(skuId))
            {
                return false;
            }

            return TextUtils.isEmpty(pro.PromotionId)
                   //可以覆盖会员当前的折扣
                   && (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣"))
                   && !pro.HasReduceOfPromotion()
                   && !pro.IsGift;
        }

        //获取该套组合中所有商品, itemkey slotkey映射
        public Map<string, PromotionPro> getProMap()
        {
            // Merges the product_list entries of all combos under proid + getSkuNo(). A later
            // combo replaces an earlier entry with the same key. Once filled, the map is reused,
            // so later changes to the combos are not picked up.
            if (mProMap == null || mProMap.Count == 0)
            {
                if (mProMap == null) mProMap = new Map<string, PromotionPro>();
                List<PromotionCombo> combos = mPromotion.getComboList();
                if (combos != null)
                {
                    foreach (PromotionCombo combo in combos)
                    {
                        if (combo == null) continue;

                        List<PromotionPro> proList = combo.product_list;
                        if (proList == null)
                        {
                            continue;
                        }
                        foreach (PromotionPro _slot in proList)
                        {
                            string slotKey = _slot.proid + _slot.getSkuNo();
                            mProMap.Put(slotKey, _slot, KeyAlreadyExistAction.REPLACE);
                        }
                    }
                }
            }
            return mProMap;
        }
    }
}
