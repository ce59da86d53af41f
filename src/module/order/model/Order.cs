/*
 * Holds a point-of-sale order as two lists: product lines in pro_list, and pay_list entries where
 * type 支付 records money received and type 优惠 records an amount taken off. Member login, friend
 * price, whole-order discount, rounding and the cancel methods change line prices or flags and
 * then call recountDiscountPrice, which rebuilds the category 优惠 entries from the lines. The
 * amount due is the undiscounted line total, and every pay_list entry counts toward it, which is
 * what isPayup compares. Methods that reprice for a member cancel active promotions through
 * PromotionManager first and set them up again afterwards, mostly under lock(this). The order
 * number and the serial number are drawn lazily and cached on the instance.
 */
using System;
using System.Collections.Generic;
using weltator.module.member.model;
using weltator.module.order.@event;
using weltator.module.promotion.promotionactivity;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;

namespace weltator.module.order.model
{
    public class Order
    {
        /// <summary>
        /// Order number, filled lazily by getNo and replaced by regenNo or setNo; clear empties it
        /// so the next getNo call generates a fresh one.
        /// </summary>
        private string no
        {
            get;
            set;
        }
        public Member member  // 会员
        {
            get;
            set;
        }
        public Staff sale_staff
        {
            get;
            set;
        }
        public Staff staff
        {
            get;
            set;
        }
        /// <summary>
        /// change_price and save_price are added on top of the 支付 entries in GetRealPaidPrice;
        /// clear resets both to 0.
        /// </summary>
        public float change_price
        {
            get;
            set;
        }
        public float save_price
        {
            get;
            set;
        }

        public string remark { get; set; } = "";

        public string create_time { get; set; } = ""; 
        public string finish_time { get; set; }= "";
        public bool isFriendPrice  { get; set; }= false;  // 是否是好友会员价
        public bool isSetOrderBargain  { get; set; }= false;  //是否设置了议价优惠
        /// <summary>
        /// -1 marks that no number has been drawn yet; getSerialNoStr, getHangUpNoStr and
        /// getSerialNoInt all fill this one field, so whichever runs first decides which generator
        /// supplied the number and later calls reuse it.
        /// </summary>
        private int serial_no = -1;  // 流水号
        public string shoppe_code { get; set; }
        public string consume_bonus { get; set; }

        public CouponBundle coupon_bundle { get; set; }

        /// <summary>
        /// Product lines; every price total in this class is summed from here, and
        /// recountDiscountPrice may insert extra lines when it splits a line for partial bonus
        /// redemption.
        /// </summary>
        public List<OrderPro> pro_list = new List<OrderPro>();
        /// <summary>
        /// Mixed list of money received (type 支付) and reductions (type 优惠); getters filter by type
        /// or name, and recountDiscountPrice rewrites the 优惠 entries for its categories to match
        /// the lines.
        /// </summary>
        public List<PayMethod> pay_list = new List<PayMethod>();
        // 获取优惠金额
        public float getDiscountsPrice()
        {
            // Sums only 优惠 entries, e.g. a 5.00 rounding entry plus a 10.00 member price entry
            // gives 15.00, trimmed to two decimals.
            float discount = 0;
            foreach (PayMethod method in pay_list)
            {
                if (method.type.Equals("优惠"))
                {
                    discount += method.price;
                }
            }
            return DecimalUtils.Trim(discount, 2);
        }
        // 获取已支付总价
        public float getPaidPrice()
        {
            // Counts every entry regardless of type, so reductions count as paid: 10.00 of 优惠
            // entries plus 90.00 cash returns 100.00, the figure isPayup compares with the total.
            float paid = 0;
            foreach (PayMethod method in pay_list)
            {
                paid += method.price;
            }
            return DecimalUtils.Trim(paid, 2);
        }
        //  未支付的商品金额
        public float getUnpaidPrice()
        {
            // The due amount is the original line total, so a total of 100.00 with 60.00 of
            // pay_list entries leaves 40.00; the result goes negative when entries exceed the
            // total.
            float total = getTotalPrice();
            float paid = getPaidPrice();
            return DecimalUtils.Trim(total - paid, 2);
        }
        // 获得支付类型支付金额
        public float getPayTypePrice()
        {
            // Sums only 支付 entries, the money actually received.
            float paytypeprice = 0;
            foreach (PayMethod method in pay_list)
            {
                if (method.type.Equals("支付")) paytypeprice += method.price;
            }
            return DecimalUtils.Trim(paytypeprice, 2);
        }

        public float GetRealPaidPrice()
        {
            // Adds change_price and save_price to the 支付 sum only; 优惠 entries are left out, unlike
            // in getPaidPrice.
            return DecimalUtils.Trim(getPayTypePrice() + change_price + save_price, 2);
        }
        /**
         * 抹零
         */
        public void fraction(float fraction_price, bool isAuto = false, bool reset = false)
        {
            // Only the first entry named 抹零 with type 优惠 is handled: a 0 amount deletes it, reset
            // replaces its price, and otherwise the amount is added, e.g. an existing 0.30 plus
            // 0.20 gives 0.50, while reset with 0.20 gives 0.20.
            foreach (PayMethod item in pay_list)
            {
                if (item.name.Equals(("抹零")) && item.type.Equals("优惠"))
                {
                    if (fraction_price == 0)
                    {
                        pay_list.Remove(item);
                    }
                    else
                    {
                        item.price = DecimalUtils.Trim(reset ? fraction_price : item.price + fraction_price, 2);
                    }
                    // Returning right after Remove ends the foreach before the changed list is
                    // enumerated again, and keeps any later entry with the same name untouched.
                    return;
                }
            }
            // With no existing entry, a nonzero amount creates one carrying isAuto, while 0 leaves
            // the list unchanged.
            if (fraction_price != 0) pay_list.Add(PayMethod.newCleanFractionPaymethod(fraction_price, isAuto));
        }

        /**
         * 议价优惠
         */
        public void NegotiatedPrice(float fraction_price, bool isAuto = false, bool reset = false)
        {
            // An existing 议价优惠 entry is dropped and a new one with fraction_price is appended at
            // the end of pay_list, even when the amount is 0; without an existing entry, only a
            // nonzero amount adds one.
            foreach (PayMethod item in pay_list)
            {
                if (item.name.Equals(("议价优惠")) && item.type.Equals("优惠"))
                {
                    pay_list.Remove(item);
                    pay_list.Add(PayMethod.newNegotiatedPricePaymethod(fraction_price));
                    return;
                }
            }
            if (fraction_price != 0) pay_list.Add(PayMethod.newNegotiatedPricePaymethod(fraction_price));
        }

        /**
 * 获取抹零的金额
 * @return
 */
        public float getFractionPrice()
        {
            // Returns the price of the first 抹零 entry of type 优惠, or 0 when there is none.
            foreach (PayMethod item in pay_list)
            {
                if (item.name.Equals(("抹零")) && item.type.Equals("优惠"))
                    return DecimalUtils.Trim(item.price, 2);
            }
            return 0;
        }
        /**
         * 获取满减的金额
         */
        public float getCouponDiscountPrice()
        {
            float price = 0;
            foreach (PayMethod item in pay_list)
            {
                // Each coupon entry is trimmed before it is added, and the sum itself is returned
                // untrimmed.
                if (item.is_coupon && item.type.Equals("优惠")) price += DecimalUtils.Trim(item.price, 2);
            }
            return price;
        }
        /**
         * 获取名称为name的满减的数量
         */
        public float getCouponDiscountCountByName(String name)
        {
            int count = 0;
            foreach (PayMethod item in pay_list)
            {
                // Counts coupon entries with exactly this name whatever their type, e.g. two
                // matching coupons give 2.
                if (item.is_coupon && item.name.Equals(name)) count++;
            }
            return count;
        }

        // 订单总价
        public float orderRealityPrice { get; set; }

        public float getTotalPrice()
        {
            // The amount due is the undiscounted line total; reductions are held as 优惠 entries in
            // pay_list rather than subtracted here.
            return getProOriginalPrice();
        }

        // 获取商品支付金额
        public float getProRealPrice()
        {
            float total_price = 0;
            foreach (OrderPro pro in pro_list)
            {
                // Adds each line's GetRealPrice, the price after the reductions the line carries,
                // then trims the sum to two decimals.
                total_price += pro.GetRealPrice();
            }
            return DecimalUtils.Trim(total_price, 2);
        }

        // 商品实际支付金额
        public float getRealPrice()
        {
            return DecimalUtils.Trim(getProRealPrice(), 2);
        }

        // 获取商品的原价（未经任何优惠的商品金额）
        public float getProOriginalPrice()
        {
            float total_price = 0;
            foreach (OrderPro pro in pro_list)
            {
                // Uses GetTotalOriginalPrice per line, before any reductions; getTotalPrice and
                // isPayup rely on this sum.
                total_price += pro.GetTotalOriginalPrice();
            }
            return DecimalUtils.Trim(total_price, 2);
        }
        public void discount(float discountRate, bool force = false, String discount_from = "整单打折")
        {
            // Unless force is set, a line changes only when it has no discount or only an earlier
            // whole-order one, has an empty PromotionId and is not exempt by IsUnDiscount, so a
            // line with a member discount or in a promotion keeps its price.
            foreach (OrderPro pro in pro_list)
            {
                // 如果是指定重置为的强制折扣，或者当前商品没有折扣(或为整单打折)并且没有参与任何优惠活动, 非不参与优惠的商品
                if (force || ((!pro.IsDiscounted() || pro.DiscountFrom == "整单打折") && String.IsNullOrEmpty(pro.PromotionId) && !pro.IsUnDiscount()))
                {
                    // 如果是重设折扣的时候，由于商品折扣时将原始价格已经更改了，所以应该取获得原始价格，再计算折扣
                    if (discountRate > 1)
                    {
                        // For a rate above 1, the unit price is rebuilt from OriginalPrice, e.g.
                        // OriginalPrice 10.00 at rate 1.2 becomes 12.00, before SetDiscountRate
                        // records the rate; rates of 1 or below only go through SetDiscountRate.
                        pro.Price = pro.OriginalPrice;
                        pro.Price = DecimalUtils.Trim(discountRate * pro.Price, 2);
                    }
                    pro.SetDiscountRate(discountRate, discount_from);
                }
            }
            // Line prices changed, so the 优惠 entries derived from them must be rebuilt.
            recountDiscountPrice();

        }

        // 重新计算下单后的折扣商品差价
        public void recountDiscountPrice()
        {
            // 折扣的金额
            float pro_discount = 0;
            // 赠送商品
            float pro_gift = 0;
            // 会员价格
            float pro_vip_price = 0;
            // 促销方案节省的总价
            float pro_promotion_plan_diff_price = 0;
            // 阶梯促销节省的总价
            float pro_promotion_step_diff_price = 0;
            // 组合促销节省的总价
            float pro_promotion_combo_diff_price = 0;
            // 特价优惠组合促销节省的总价
            float pro_promotion_special_combo_diff_price = 0;
            // 获取积分换购价
            float trade_bonus_diff_price = 0;
            // 获取积分换购处理后的商品价格
            float trade_pro_price = 0;
            // 获取特价商品好友会员价的优惠总价
            float pro_friend_discount_price = 0;
            // 特价，没有好友会员价
            float pro_no_friend_discount_price = 0;
            // 获取优惠会员日商品折扣金额
            float pro_vip_discount_date_price = 0;

            // First pass, totals per category across all lines. Gift lines only add their gift
            // price. Other lines feed the discount total and then either the member price total or
            // the promotion and bonus trade totals, never both.
            foreach (OrderPro pro in pro_list)
            {
                if (pro.IsGift)
                {
                    pro_gift += pro.getGiftPrice();
                }
                else
                {
                    //折扣:减去特价优惠商品的好友会员价
                    if (pro.IsDiscounted())
                    {
                        pro_discount += pro.getDiscountedPrice();

                        // 计算特价优惠的好友会员价金额
                        if (pro.isFriendPrice && pro.DiscountFrom.Equals("特价促销"))
                        {
                            // A special-price line that also has friend price is counted both in
                            // pro_discount and here; it is subtracted from pro_discount later and
                            // moved into the friend price entry, so the amount is not taken off
                            // twice.
                            pro_friend_discount_price += pro.getDiscountedPrice();
                        }
                    }
                    // The member price difference per line is its original total minus its member
                    // price, e.g. an original total of 30.00 and a member price of 27.00 add 3.00;
                    // friend price lines are also tracked apart so they can be moved out later.
                    if (pro.UseVipPrice())
                    {
                        // 会员价的商品的差价计算
                        pro_vip_price += DecimalUtils.Trim(pro.GetTotalOriginalPrice() - pro.getVipPrice(), 2);
                        // 好友会员价商品
                        if (pro.isFriendPrice) pro_no_friend_discount_price += DecimalUtils.Trim(pro.GetTotalOriginalPrice() - pro.getVipPrice(), 2);
                    }
                    else
                    {
                        float num = pro.Num;
                        float price = pro.PromotionDiffPrice;
                        if (DecimalUtils.Diff(price, 0) > 0)
                        {
                            // The plan and staged differences are per unit and exclusive: the
                            // staged one is read only when the plan difference is not positive,
                            // e.g. PromotionDiffPrice 2.00 with Num 3 adds 6.00 to the plan total
                            // and PromotionStagedDiffPrice is ignored.
                            pro_promotion_plan_diff_price += DecimalUtils.Trim(price * num, 2);
                        }
                        else
                        {
                            float promotion_step_diff_price = pro.PromotionStagedDiffPrice;
                            if (promotion_step_diff_price > 0)
                            {
                                pro_promotion_step_diff_price += DecimalUtils.Trim(promotion_step_diff_price * num, 2);
                            }
                        }
                        // Combo and special combo differences are counted independently of the
                        // plan and staged totals, each multiplied by Num.
                        float promotion_combo_price = pro.PromotionComboDiffPrice;
                        if (promotion_combo_price > 0)
                        {
                            pro_promotion_combo_diff_price += DecimalUtils.Trim(promotion_combo_price * num, 2);
                        }
                        float promotion_special_combo_price = pro.PromotionSpecialComboDiffPrice;
                        if (promotion_special_combo_price > 0)
                        {
                            pro_promotion_special_combo_diff_price += DecimalUtils.Trim(promotion_special_combo_price * num, 2);
                        }
                        // 使用积分换购价
                        float trade_price = pro.trade_price;
                        // Only lines with a positive trade_price that still use bonus count, so
                        // lines cleared by CancelBonus drop out on the next recount; trade_bonus
                        // times Num is the bonus needed and trade_price times Num is the amount it
                        // covers.
                        if (trade_price > 0 && pro.UseBonus())
                        {
                            trade_bonus_diff_price += DecimalUtils.Trim(pro.trade_bonus * num, 2);
                            trade_pro_price += DecimalUtils.Trim(trade_price * num, 2);
                        }

                        // 优惠会员日商品快捷设置折扣
                        float vip_discount_price = 0;
                        if (vip_discount_price > 0)
                        {
                            pro_vip_discount_date_price += DecimalUtils.Trim(vip_discount_price * num, 2);
                        }

                    }
                }
            }
            // 减掉特价优惠商品好友会员价的优惠差价
            if (pro_friend_discount_price > 0)
            {
                // Friend price amounts leave the discount and member price totals here and are
                // gathered into special_pro_price for a single 好友会员价优惠 entry.
                pro_discount -= pro_friend_discount_price;
            }
            if (pro_no_friend_discount_price > 0)
            {
                pro_vip_price -= pro_no_friend_discount_price;
            }
            // Example: a friend special line of 5.00 adds 5.00 to pro_discount and to
            // pro_friend_discount_price, nets to 0 in pro_discount, and becomes a 5.00 friend
            // entry.
            float special_pro_price = pro_no_friend_discount_price + pro_friend_discount_price;
            // Each flag records that an existing entry of its category was updated in place, so
            // the append step after the loop does not add a second one.
            bool isSetDiscount = false;
            bool isSetGift = false;
            bool isVipPrice = false;
            bool isPromotion = false;
            bool isMeetCountPromotion = false;
            bool isComboPromotion = false;
            bool isSpecialComboPromotion = false;
            bool isBonusTrade = false;
            bool isProVipDiscountDate = false;

            // The friend entry is always rebuilt: the first one with that name is removed here,
            // and a fresh one is added after the loop when special_pro_price is positive.
            RemovePayByName("好友会员价优惠");
            //先计算优惠再处理按照会员优惠方式重新设置支付。
            for (int i = 0; i < pay_list.Count; i++)
            {

                // Second pass over pay_list: each recognised entry takes the new total of its
                // category, or is removed when that total is not positive; the i-- after RemoveAt
                // keeps the index on the entry that shifted into the freed slot. Entries matching
                // none of the checks are left as they are.
                PayMethod item = pay_list[i];
                if (item.isDiscount())
                {
                    if (pro_discount > 0)
                    {
                        item.price = pro_discount;
                        isSetDiscount = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isGift())
                {
                    if (pro_gift > 0)
                    {
                        item.price = pro_gift;
                        isSetGift = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isVipPriceDiscount())
                {
                    if (pro_vip_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_vip_price, 2);
                        isVipPrice = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isPromotionPay())
                {
                    if (pro_promotion_plan_diff_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_promotion_plan_diff_price, 2);
                        isPromotion = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isMeetCountReducePromotionPay())
                {
                    if (pro_promotion_step_diff_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_promotion_step_diff_price, 2);
                        isMeetCountPromotion = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isComboReducePromotionPay())
                {
                    if (pro_promotion_combo_diff_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_promotion_combo_diff_price, 2);
                        isComboPromotion = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isSpecialComboReducePromotionPay())
                {
                    if (pro_promotion_special_combo_diff_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_promotion_special_combo_diff_price, 2);
                        isSpecialComboPromotion = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isBonusTrade())
                {

                    // When the member's balance is too small, the existing entry is left untouched
                    // and isBonusTrade stays false. The partial redemption below then runs and
                    // overwrites this entry's amounts, or removes it when nothing fits. With no
                    // member logged in the entry is removed.
                    if (trade_pro_price > 0 && isLogined())
                    {
                        // 如果用户积分不够积分换购时 步骤-1、积分换购中匹配的积分换购商品价格与积分换购相差的价格相同, 
                        // 例如: 只有一个积分换购商品(直接移除积分换购), 若有其它组合促销优惠或者促销方案优惠运行
                        // 步骤-2、积分换购中匹配的积分换购商品如果是将相同的商品转换为两种优惠形式(积分换购和组合优惠或者促销方案等)
                        if (member.bonus >= trade_bonus_diff_price)
                        {
                            // Full redemption: the entry takes the total covered amount and the
                            // bonus to deduct, both trimmed to two decimals.
                            item.price = DecimalUtils.Trim(trade_pro_price, 2);
                            item.deduct_bonus = DecimalUtils.Trim(trade_bonus_diff_price, 2);
                            isBonusTrade = true;
                        }
                    }
                    else
                    {
                        // Reached when there is nothing to redeem or no member is logged in.
                        pay_list.RemoveAt(i--);
                    }
                }
                else if (item.isVipDiscountQuotaReduce())
                {
                    // Entries of this kind are always removed here, and this method never adds
                    // them back.
                    pay_list.RemoveAt(i--);
                }
                else if (item.isProVipDiscountDatePay())
                {
                    if (pro_vip_discount_date_price > 0)
                    {
                        item.price = DecimalUtils.Trim(pro_vip_discount_date_price, 2);
                        isProVipDiscountDate = true;
                    }
                    else
                    {
                        pay_list.RemoveAt(i--);
                    }
                }

            }
            // After the loop, each category with a total but no updated entry gets a new entry.
            if (special_pro_price > 0) pay_list.Add(PayMethod.newFriendVipPricePaymethod(special_pro_price));
            if (!isSetDiscount && pro_discount > 0) pay_list.Add(PayMethod.newDiscountPaymethod(pro_discount));
            if (!isSetGift && pro_gift > 0) pay_list.Add(PayMethod.newGiftPaymethod(pro_gift));
            if (!isVipPrice && pro_vip_price != 0) pay_list.Add(PayMethod.newVipPricePaymethod(DecimalUtils.Trim(pro_vip_price, 2)));
            if (!isPromotion && pro_promotion_plan_diff_price != 0) pay_list.Add(PayMethod.newPromotionPaymethod(DecimalUtils.Trim(pro_promotion_plan_diff_price, 2)));
            // Bonus trade is appended only when no entry was updated above and a member is
            // present; when the bonus balance suffices, one entry covers everything and carries
            // the order number from getNo, which generates it if it is still empty.
            if (!isBonusTrade && trade_pro_price > 0 && isLogined())
            {
                float user_bonus = member.bonus;
                if (user_bonus >= trade_bonus_diff_price)
                {
                    pay_list.Add(PayMethod.newBonusTradePayMethod(DecimalUtils.Trim(trade_pro_price, 2), DecimalUtils.Trim(trade_bonus_diff_price, 2), getNo()));
                }
                else
                {
                    // 步骤-1 获取积分换购商品
                    List<OrderPro> bonusTradePro = new List<OrderPro>();
                    // Partial redemption starts from every line still flagged to use bonus.
                    foreach (OrderPro Pro in pro_list)
                    {
                        if (Pro.UseBonus()) bonusTradePro.Add(Pro);
                    }

                    List<OrderPro> greatPro = new List<OrderPro>();
                    List<OrderPro> lessPro = new List<OrderPro>();
                    if (bonusTradePro != null && bonusTradePro.Count > 0)
                    {
                        bool flag = true;
                        // Greedy pass, largest Trade_bonus first. A product is fully redeemed only
                        // while the remaining balance is at least its Trade_bonus. A
                        // product that does not fit is kept for a partial split when Num is above
                        // 1; otherwise its redemption is cancelled. Each pass removes one product,
                        // so the loop ends.
                        while (flag)
                        {
                            // GetMaxBonus keeps the first of equal values, so ties follow pro_list
                            // order. Example: with a balance of 100, line A (Trade_bonus 80, Num
                            // 1) fits and leaves 20; line B (Trade_bonus 50, Num 2) does not fit
                            // and, having Num 2, goes to lessPro for splitting.
                            OrderPro pMax = GetMaxBonus(bonusTradePro);
                            if (user_bonus >= pMax.Trade_bonus)
                            {
                                greatPro.Add(pMax);
                                bonusTradePro.Remove(pMax);
                                user_bonus -= pMax.Trade_bonus;
                            }
                            else
                            {
                                if (pMax.Num > 1)
                                {
                                    lessPro.Add(pMax);
                                    bonusTradePro.Remove(pMax);
                                }
                                else
                                {
                                    CancelBonus(pMax);
                                    bonusTradePro.Remove(pMax);
                                }
                            }
                            if (bonusTradePro.Count < 1)
                            {
                                flag = false;
                            }
                        }
                    }
                    float total_bonus = 0;
                    float total_price = 0;

                    if (greatPro.Count > 0)
                    {
                        // Fully redeemed lines add their Trade_bonus and their trade_price times
                        // Num.
                        foreach (OrderPro pro in greatPro)
                        {
                            total_bonus += pro.Trade_bonus;
                            total_price += pro.trade_price * pro.Num;
                        }
                    }
                    if (lessPro.Count > 0)
                    {
                        bool flag = true;
                        while (flag)
                        {
                            // Cheapest line first: as many units as the remaining balance covers
                            // keep the bonus, and the rest move to a copy with its bonus
                            // cancelled, inserted right after the line. Example: balance 25,
                            // trade_bonus 10, trade_price 3.00 and Num 4 give num 2, add 20 bonus
                            // and 6.00, leave a balance of 5, and split the line into 2 and 2. A
                            // line whose single unit does not fit loses its bonus entirely.
                            OrderPro pMin = GetMinBonus(lessPro);
                            if (user_bonus >= pMin.trade_bonus)
                            {
                                int num = (int)Math.Floor(user_bonus / pMin.trade_bonus);
                                total_bonus += pMin.trade_bonus * num;
                                total_price += pMin.trade_price * num;
                                user_bonus -= pMin.trade_bonus * num;
                                OrderPro newPro = pMin.Copy();
                                newPro.Num = pMin.Num - num;
                                pMin.Num = num;
                                CancelBonus(newPro);
                                pro_list.Insert(pro_list.IndexOf(pMin) + 1, newPro);
                                lessPro.Remove(pMin);
                            }
                            else
                            {
                                lessPro.Remove(pMin);
                                CancelBonus(pMin);
                            }
                            if (lessPro.Count < 1)
                            {
                                flag = false;
                            }
                        }
                    }
                    // The fitted totals overwrite an existing bonus trade entry; a new one is
                    // added only when none exists, and an existing one goes when nothing fits.
                    if (total_price > 0)
                    {
                        bool IsSet = false;
                        foreach (PayMethod pay in pay_list)
                        {
                            if (pay.isBonusTrade())
                            {
                                // Every bonus trade entry found is overwritten, not only the
                                // first.
                                pay.price = DecimalUtils.Trim(total_price, 2);
                                pay.deduct_bonus = DecimalUtils.Trim(total_bonus, 2);
                                IsSet = true;
                            }
                        }
                        if (!IsSet) pay_list.Add(PayMethod.newBonusTradePayMethod(DecimalUtils.Trim(total_price, 2), DecimalUtils.Trim(total_bonus, 2), getNo()));
                    }
                    else pay_list.RemoveAll(pay => pay.isBonusTrade());

                }
            }

            // These four categories are appended after the bonus trade handling, so new entries of
            // these kinds come after it in pay_list.
            if (!isMeetCountPromotion && pro_promotion_step_diff_price > 0) pay_list.Add(PayMethod.newMeetCountReducePayMethod(DecimalUtils.Trim(pro_promotion_step_diff_price, 2)));
            if (!isComboPromotion && pro_promotion_combo_diff_price > 0) pay_list.Add(PayMethod.newComboReducePayMethod(DecimalUtils.Trim(pro_promotion_combo_diff_price, 2)));
            if (!isSpecialComboPromotion && pro_promotion_special_combo_diff_price > 0) pay_list.Add(PayMethod.newSpecialComboReducePayMethod(DecimalUtils.Trim(pro_promotion_special_combo_diff_price, 2)));
            if (!isProVipDiscountDate && pro_vip_discount_date_price > 0) pay_list.Add(PayMethod.NewProVipDiscountDatePayMethod(DecimalUtils.Trim(pro_vip_discount_date_price, 2)));
        }
        //获取当前订单商品的最大bonus积分
        private OrderPro GetMaxBonus(List<OrderPro> list)
        {
            // Expects a non-empty list because list[0] is read unconditionally; on equal
            // Trade_bonus values the earliest element wins.
            OrderPro pMax = list[0];
            for (int i = 0; i < list.Count; i++)
            {
                if (pMax.Trade_bonus < list[i].Trade_bonus)
                {
                    pMax = list[i];
                }
            }
            return pMax;
        }
        //获取当前订单商品的最小bonus积分
        private OrderPro GetMinBonus(List<OrderPro> list)
        {
            // Same contract as GetMaxBonus but on trade_bonus: a non-empty list, and the earliest
            // of equal minimums is returned.
            OrderPro pMin = list[0];
            for (int i = 0; i < list.Count; i++)
            {
                if (pMin.trade_bonus > list[i].trade_bonus)
                {
                    pMin = list[i];
                }
            }
            return pMin;
        }

        //取消某个商品的bonus兑换
        private void CancelBonus(OrderPro pro)
        {
            // Clears the trade amounts, the use-bonus flag, the promotion id and the tip
            // attachment, so recountDiscountPrice no longer counts the line toward bonus trade.
            pro.trade_bonus = 0;
            pro.trade_price = 0;
            pro.SetUseBonus(false);
            pro.PromotionId = "";
            pro.RemoveAttachValue("tip");
        }

        // 是否已登录会员
        public bool isLogined()
        {
            // A member counts as logged in whenever one is set, whether by loginMember or by copy.
            return member != null;
        }

        // 商品条目数
        public int getProNumberOfCases()
        {
            return pro_list.Count;
        }

        // 商品总数量
        public float getProSum()
        {
            float sum = 0;
            foreach (OrderPro pro in pro_list)
            {
                sum += pro.Num;
            }
            // Quantities keep three decimal places, unlike the two used for money.
            return DecimalUtils.Trim(sum, 3);
        }

        // 清空订单
        public void clear()
        {
            // Returns the order to an empty state; serial_no goes back to -1 and no to empty, so
            // the next getters draw fresh numbers.
            pro_list.Clear();
            pay_list.Clear();
            member = null;
            sale_staff = null;
            no = "";
            change_price = 0;
            save_price = 0;
            isFriendPrice = false;
            isSetOrderBargain = false;
            remark = "";
            serial_no = -1;
            create_time = finish_time = "";
            shoppe_code = "";
            coupon_bundle = null;
            orderRealityPrice = 0;
        }

        // 获取积分换购扣除的积分
        public float getBonusTrade()
        {
            // Bonus deducted by the first entry named 积分换购 with type 优惠, or 0 when there is none.
            PayMethod pay = getBonusTradePay();
            return pay != null ? pay.deduct_bonus : 0;
        }

        // 获取积分换购的支付方式
        public PayMethod getBonusTradePay()
        {
            foreach (PayMethod item in pay_list)
            {
                if (item.name.Equals("积分换购") && item.type.Equals("优惠"))
                {
                    return item;
                }
            }
            return null;
        }

        // 登录会员
        // bool IsMemberPay 会员到门店支付时，需要修改优惠活动价格
        public void loginMember(Member m, bool IsMemberPay = false)
        {
            // A null member is ignored and the order stays unchanged.
            if (m == null) return;
            // The member is stored and the login event is raised before the config check, so both
            // happen even when GetIsOnlyMemberPayApplyVipPrice makes the method return without
            // repricing, which it does unless IsMemberPay is true. The rest runs under lock(this):
            // cancel active promotions, apply the member discount, then the member price, set
            // promotions up again and recount, so member pricing is applied to base prices and not
            // stacked on promotion prices.
            this.member = m;
            // 通知成功登陆会员
            OrderEventBus.Get().NotifyForMemberLogin(m);

            // 会员到门店支付时的优惠活动修改为会员价格
            if (ShopConfigUtils.@get().GetIsOnlyMemberPayApplyVipPrice() && !IsMemberPay) return;

            // 避免会员的会员折扣影响到单价优惠的计算
            // 主要操作是先取消会员折扣应用到商品上，再设置到商品上，避免重复计算
            lock (this)
            {
                // 判断是否存是活动，先撤销
                bool isPromotional = PromotionManager.@get().promotional(this);
                if (isPromotional)
                {
                    // 特价优惠、赠品优惠、会员折扣和促销都会改变的当前订单商品的价格
                    // 去取消这类优惠， 恢复到原始状态，便于做运算
                    PromotionManager.@get().cancelAllPromotion();
                }

                float memberDiscountRate = m.getDiscountRate();

                // 特价处理的时候要加上会员折扣以后在计算
                // 如果 会员没有设置折扣或者设置折扣不正确的时候，
                // 商品特价优惠设置的数量不计算在会员折扣上
                bool isEnableVipPrice = ShopConfigUtils.@get().IsEnableVipPrice();

                // Member discount needs a rate strictly between 0 and 1 plus the shop setting,
                // e.g. 0.9 qualifies, while 0 or 1 disable it.
                bool IsEnableDiscount = memberDiscountRate > 0 && memberDiscountRate < 1 && ShopConfigUtils.@get().IsEnableDiscount();

                // Member price is applied to already discounted lines only when member price and
                // member discount are both enabled.
                bool shouldRefreshVipPrice = isEnableVipPrice && IsEnableDiscount;

                // 如果会员有设置折扣，设置会员信息的时候
                if (IsEnableDiscount)
                {
                    // 获取商品订单列表，如果是特价优惠的商品，首先取消特价优惠,
                    foreach (OrderPro pro in pro_list)
                    {
                        // 排除参与特价优惠的情况, 赠送商品不参与折扣, 但是重设折扣适用, 不参与会员折扣的不参与, 已有更低折扣的不参与
                        if (pro.IsGift || pro.IsUnDiscount() || (pro.IsDiscounted() && !pro.DiscountFrom.Equals("会员折扣")) || pro.getDiscountRate() < memberDiscountRate)
                        {
                            // Skipped: gifts, exempt lines, lines discounted from another source,
                            // and lines whose own rate is already lower, e.g. a line at 0.8 keeps
                            // it when the member rate is 0.9.
                            continue;
                        }
                        // A line in a promotion takes the member discount only when its activity
                        // is found and reports SharedVipDiscount.
                        if (!TextUtils.isEmpty(pro.PromotionId)) {

                            PromotionActivity promotionActivity = PromotionManager.@get().getPromotionById(pro.PromotionId);
                            bool isHasSharedVipDiscount = promotionActivity != null && promotionActivity.SharedVipDiscount();
                            if (!isHasSharedVipDiscount) {
                                continue;
                            }
                        }
                        pro.SetDiscountRate(memberDiscountRate, "会员折扣");
                    }
                }

                // 支持会员价的开启
                // 到这里主要解决优惠的商品再按照会员优惠的情况设置折扣， 重新计算是没有问题的
                if (isEnableVipPrice)
                {
                    // 先判断要取哪个会员价
                    int pos = member.getVipPriceIndex();// “1-4”
                    // A pos of 0 or below leaves every line's member price untouched.
                    if (pos > 0)
                    {
                        // 设置商品订单的会员价
                        foreach (OrderPro pro in pro_list)
                        {
                            if (!TextUtils.isEmpty(pro.PromotionId)) {
                                PromotionActivity promotionActivity = PromotionManager.@get().getPromotionById(pro.PromotionId);
                                bool isHasSharedVipDiscount = promotionActivity != null && promotionActivity.SharedVipDiscount();
                                if (!isHasSharedVipDiscount) {
                                    continue;
                                }
                            }
                            // Lines already discounted keep their price unless
                            // shouldRefreshVipPrice is true.
                            if (pro.IsDiscounted() && !shouldRefreshVipPrice)
                            {
                                continue;
                            }
                            // Once the index is set on the remaining lines, promotions are set up
                            // again if they were active before or apply now, and the recount
                            // rebuilds pay_list from the new prices.
                            pro.SetVipPriceIndex(pos, false);
                        }
                    }
                }

                // 重新计算活动
                if (isPromotional || PromotionManager.@get().promotional(this))
                {
                    // 开启活动
                    PromotionManager.@get().setupOrder(this);
                }

                // 重新计算商品差价和各种优惠的金额
                recountDiscountPrice();
            }
        }

        // 设置好友会员价
        public void SetFriendPrice(int index = 0)
        {
            // Same cancel, reprice, reapply and recount sequence as loginMember, but every line
            // gets index with the flag true, with no promotion, discount or gift filtering and no
            // member required.
            lock (this)
            {
                // 判断是否存是活动
                bool isPromotional = PromotionManager.@get().promotional(this);
                if (isPromotional)
                {
                    // 特价优惠、赠品优惠、会员折扣和促销都会改变的当前订单商品的价格
                    // 去取消这类优惠， 恢复到原始状态，便于做运算
                    PromotionManager.@get().cancelAllPromotion();
                }

                // 设置商品订单的会员价
                foreach (OrderPro pro in pro_list)
                {
                    pro.SetVipPriceIndex(index, true);
                }
                if (isPromotional || PromotionManager.@get().promotional(this))
                {
                    // 开启活动
                    PromotionManager.@get().setupOrder(this);
                }

                // 重新计算优惠
                recountDiscountPrice();
            }
        }

        // 取消会员登录设置
        public void LogoutMember()
        {
            // 通知成功登出会员
            OrderEventBus.Get().NotifyForMemberLogout(member);

            // 避免等会员的会员折扣影响到单价优惠的计算
            lock (this)
            {
                // The logout event is raised with the member before it is cleared; then member
                // price tiers and member discounts are stripped from every line.
                member = null;
                bool needRecount = false;
                foreach (OrderPro pro in pro_list)
                {
                    if (pro.VipPriceIndex != 0)
                    {
                        pro.VipPriceIndex = 0;
                        needRecount = true;
                    }
                    if (pro.IsDiscounted() && !string.IsNullOrEmpty(pro.DiscountFrom) && pro.DiscountFrom.Equals("会员折扣"))
                    {
                        pro.cancelDiscount();
                        needRecount = true;
                    }
                }

                foreach (OrderPro pro in pro_list)
                {
                    // Only the first line that PromotionManager reports as promotional is set up,
                    // and the scan stops there.
                    if (PromotionManager.@get().promotional(pro))
                    {
                        PromotionManager.@get().setup(pro);
                        needRecount = true;
                        break;
                    }
                }

                // 开启活动
                if (needRecount)
                {
                    // The recount runs only when a line changed or a promotion was set up, so
                    // logging out an order without member pricing leaves pay_list as it is.
                    recountDiscountPrice();
                }
            }
        }
        // 是否支付完结束
        public bool isPayup()
        {
            // An order with no lines or no pay entries is never paid up; otherwise the formatted
            // paid and total amounts must match exactly, e.g. 100.00 of lines against a 10.00
            // member price entry and 90.00 cash is paid up.
            if (pro_list.Count == 0 || pay_list.Count == 0) return false;
            return DecimalUtils.Format(getPaidPrice()).Equals(DecimalUtils.Format(getTotalPrice()));
        }

        // 获取流水号
        public string getSerialNoStr()
        {
            if (serial_no == -1)
            {
                serial_no = ShopConfigUtils.@get().createSerialNo();
            }
            // The number is prefixed with the locally stored BRAND_TITLE value.
            return LocalData.Get("BRAND_TITLE", "") + serial_no.ToString();
        }

        public string getHangUpNoStr()
        {
            if (serial_no == -1)
            {
                serial_no = ShopConfigUtils.@get().createHangUpNo();
            }
            // Formats the shared serial_no as a hang-up label, e.g. 5 gives 第5笔挂单.
            return "第" + serial_no.ToString() + "笔挂单";
        }

        public int getSerialNoInt()
        {
            if (serial_no == -1)
            {
                serial_no = ShopConfigUtils.@get().createSerialNo();
            }
            return serial_no;
        }


        // 生成订单号
        public string getNo()
        {
            // Generated once and cached, so repeated calls, including the one inside
            // recountDiscountPrice, return the same number until regenNo, setNo or clear runs.
            if (string.IsNullOrEmpty(no))
            {
                no = genOrderNo();
            }
            return no;
        }
        // 重新生成一次订单号
        public void regenNo()
        {
            no = genOrderNo();
        }
        // 设置订单号
        public void setNo(string no)
        {
            this.no = no;
        }
        // 生成新的订单号
        public static string genOrderNo()
        {
            Random r = new Random();
            int random = r.Next(10000, 99999);
            // The number is B1, a 14-digit local timestamp (yyyyMMddHHmmss) and a five-digit
            // random value from 10000 to 99998, 21 characters in all; two calls in the same second
            // collide only when their random values match.
            return "B1" + string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + random.ToString();
        }

        // 订单复制
        public Order copy()
        {
            // Lines, pay entries and the member are copied through their own copy methods; staff,
            // coupon_bundle and the other fields are assigned directly, and no and serial_no carry
            // over, so the copy keeps the same numbers.
            Order order = new Order();
            order.no = no;
            order.serial_no = serial_no;
            foreach (OrderPro pro in pro_list)
            {
                order.pro_list.Add(pro.Copy());
            }
            foreach (PayMethod method in pay_list)
            {
                order.pay_list.Add(method.copy());
            }
            order.sale_staff = sale_staff;
            order.remark = remark;
            if (member != null) order.member = member.copy();

            order.create_time = create_time;
            order.finish_time = finish_time;
            order.sale_staff = sale_staff;
            order.staff = staff;
            order.change_price = change_price;
            order.save_price = save_price;
            order.isFriendPrice = isFriendPrice;
            order.isSetOrderBargain = isSetOrderBargain;
            order.shoppe_code = shoppe_code;
            order.coupon_bundle = coupon_bundle;
            order.orderRealityPrice = orderRealityPrice;
            return order;
        }
        // 获取付款方式里面属于支付类型的PayMethod
        public List<PayMethod> GetPayTypePayMethod()
        {
            lock (this)
            {
                // Returns a new list holding the same 支付 entry objects, so changing an entry
                // through it changes this order.
                List<PayMethod> payList = new List<PayMethod>();
                foreach (PayMethod item in pay_list)
                {
                    if (item.type.Equals("支付")) payList.Add(item);
                }
                return payList;
            }
        }

        #region 其它方法

        // 取消折扣
        public void cancelDiscount()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    // Every line loses its discount, whatever its source, before the entries are
                    // recounted.
                    pro.cancelDiscount();
                }
                recountDiscountPrice();
            }
        }
        // 取消赠送
        public void cancelGift()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    //恢复赠送变成折扣不参加优惠
                    if (pro.IsGift)
                    {
                        // Gift lines are turned back into normal lines, so the gift total drops to
                        // 0 and the recount removes the gift entry.
                        pro.SetGift(false,"普通赠送");
                    }
                }
                recountDiscountPrice();
            }
        }
        // 取消会员价
        public void cancelVipPrice()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    // Every line's member price tier is reset to 0, and the recount then brings
                    // the member price entry in line with the lines.
                    pro.VipPriceIndex = 0;
                }
                recountDiscountPrice();
            }
        }
        // 取消促销方案差价
        public void cancelPromotionPlanDiffPrice()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    // Clears the plan difference and the plan number on all lines.
                    pro.PromotionDiffPrice = 0;
                    pro.PromotionPlanNo = "";
                }
                recountDiscountPrice();
            }
        }
        // 取消阶梯促销差价
        public void cancelStagePromotionDiffPrice()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    // 避免将组合优惠移除了
                    if (pro.PromotionStagedDiffPrice > 0) {
                        // Only lines with a positive staged difference are touched; clearing
                        // PromotionId also makes them eligible again for the whole-order discount,
                        // which requires an empty PromotionId.
                        pro.PromotionStagedDiffPrice = 0;
                        pro.PromotionId = "";
                    }
                }
                recountDiscountPrice();
            }
        }
        // 取消组合优惠差价
        public void cancelComboPromotionDiffPrice()
        {
            lock (this)
            {
                foreach (OrderPro pro in pro_list)
                {
                    if (pro.PromotionComboDiffPrice > 0)
                    {
                        pro.PromotionComboDiffPrice = 0;
                        pro.PromotionId = "";
                        // Combo lines also get their unit price restored from OriginalPrice, which
                        // undoes the combo price.
                        pro.Price = pro.OriginalPrice;
                    }
                }
                recountDiscountPrice();
            }
        }
        // 判断支付方式中是否包含xxx支付方式
        public bool ContainPay(string name)
        {
            lock (this)
            {
                // Matches by name only, whatever the type; the lock covers the whole scan.
                foreach (PayMethod method in pay_list)
                {
                    if (method.name.Equals(name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // 获取pay_list中为name的支付类型的payMethod 
        public PayMethod GetPayByName(string name)
        {
            lock (this)
            {
                foreach (PayMethod payMethod in pay_list)
                {
                    // Returns the first entry with this name whatever its type, or null when none
                    // matches.
                    if (payMethod.name.Equals(name)) return payMethod;
                }
            }
            return null;
        }
        // 从pay_list中移除payMethod(old)
        public void RemovePay(PayMethod old)
        {
            lock (this)
            {
                pay_list.Remove(old);
            }
        }
        public void RemovePayByName(string name)
        {
            // Removes only the first entry with that name; returning right away ends the foreach
            // before the changed list is enumerated again, and the lock is taken only inside
            // RemovePay.
            foreach (PayMethod item in pay_list)
            {
                if (item.Name.Equals(name))
                {
                    RemovePay(item);
                    return;
                }
            }
        }
        // 移除所有的优惠方式
        public void RemoveDiscount()
        {
            lock (this)
            {
                // Removes every entry of type 优惠, including any 抹零 or 积分换购 entries of that type,
                // and keeps the 支付 entries.
                pay_list.RemoveAll((method) =>
                {
                    return method.type.Equals("优惠");
                });
            }
        }

        #endregion
    }
}
