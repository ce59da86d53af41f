/*
 * Builds a cart of A at 10, B at 20 (or priceB) and G at 3, then applies one promotion activity or
 * price plan to it. Lines are scanned, changed and deleted through the OrderManager. After each
 * step the test compares the amount CartEnv.Pay reports for the activity's entry and the unpaid
 * total. A promotion that splits, merges, adds or drops lines is thus checked both before and
 * after the change. Member logins drive the points trades the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.promotion.promotionactivity;
using weltator.module.promotion.promotionactivity.handler;
using weltator.module.promotion.promotionplan;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    /// <summary>
    /// Each promotion the cart handles, applied through OrderManager as items are scanned, changed
    /// and deleted, with the "优惠" entries and the amount left to pay.
    /// </summary>
    public class PromotionTests
    {
        /// <summary>
        /// G is the gift product for 搭赠促销, and priceB lets the combo tests make B cost 10.
        /// </summary>
        private static OrderManager Open(PromotionActivity activity, string priceB = "20")
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", priceB), CartEnv.Pro("G", "3"));
            CartEnv.Promote(activity);
            return manager;
        }

        /// <summary>
        /// What is still to pay after every 优惠 entry.
        /// </summary>
        private static float Unpaid()
        {
            return OrderManager.Get().GetOrder().getUnpaidPrice();
        }

        [Fact]
        public void DiscountPromotion()
        {
            var activity = CartEnv.Activity("打折促销");
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", discount = "0.8" } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 2);
            CartEnv.Scan("69B");
            // 2 units × (10 × 0.2) = 4 off, so 20 + 20 − 4 = 36.
            Assert.Equal(4, CartEnv.Pay("打折"), 2);
            Assert.Equal(36, Unpaid(), 2);

            // With A gone, the discount entry drops to 0 and only B's 20 is left.
            manager.DelPro(a);
            Assert.Equal(0, CartEnv.Pay("打折"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }

        [Fact]
        public void DiscountPreviewGivesTheUnitPriceTheRoundingRuleSets()
        {
            var activity = CartEnv.Activity("打折促销");
            activity.active_price_set = "去掉分";
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", discount = "0.8" } };
            CartEnv.Open(CartEnv.Pro("A", "12.35"));
            CartEnv.Promote(activity);
            var a = CartEnv.Scan("69A", 2);
            // 9.88 rounded up to 9.90, as the line itself is priced.
            Assert.Equal(9.9, new DiscountPromotionHandler(activity).TrialDiscount(a), 2);
            // The line total is 2 × 9.90 = 19.80, matching the preview's unit price rather than 2
            // × 9.88.
            Assert.Equal(19.8, a.GetRealPrice(), 2);
        }

        [Fact]
        public void APastParticipationBarsAMemberOnlyWithinTheActivitysWindow()
        {
            var activity = CartEnv.Activity("打折促销");
            // Limits joining to once per week, judged by each record's finish_time.
            activity.set_activity_join_count = "week";
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", discount = "0.8" } };
            var order = Open(activity).GetOrder();
            CartEnv.Scan("69A");
            // A record from months ago and one with no date leave the member free to join.
            order.loginMember(new Member { name = "张三", join_activity_data = new List<JoinActivityData> {
                new JoinActivityData { activity_id = activity.id, finish_time = DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd HH:mm:ss") },
                new JoinActivityData { activity_id = activity.id, finish_time = "" } } });
            // Neither record falls within the week, so the discount applies: 10 × 0.2 = 2.
            Assert.Equal(2, CartEnv.Pay("打折"), 2);

            order.loginMember(new Member { name = "李四", join_activity_data = new List<JoinActivityData> {
                new JoinActivityData { activity_id = activity.id, finish_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") } } });
            // A record finished today bars 李四, so the entry is 0.
            Assert.Equal(0, CartEnv.Pay("打折"), 2);
        }

        [Fact]
        public void AProductsPromotionIsFoundPastActivitiesItCannotMatch()
        {
            // First in the index: a supplier activity (this item has no supplier) and one with no template.
            var supplier = CartEnv.Activity("打折促销", "supplier");
            supplier.id = "S";
            supplier.condition_list = new List<PromotionCondition> { new PromotionCondition { id = "S9", discount_rate = "0.5" } };
            var untyped = CartEnv.Activity(null);
            untyped.id = "X";
            var discount = CartEnv.Activity("打折促销");
            discount.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", discount = "0.8" } };
            var a = CartEnv.Pro("A", "10");
            // A has no supplier, so the supplier activity cannot match it.
            a.supplier_id = "";
            CartEnv.Open(a);
            CartEnv.Promote(supplier, untyped, discount);
            CartEnv.Scan("69A");
            // Neither earlier activity stops the search, and the 80% discount gives 2 on one A.
            Assert.Equal(2, CartEnv.Pay("打折"), 2);
        }

        [Fact]
        public void SpecialPriceUpToItsLimitSplitsTheLineAndTheLimitIsSharedByTheProductsLines()
        {
            var activity = CartEnv.Activity("特价活动");
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", special_price = 7, per_order_limit = 2 } };
            var manager = Open(activity);
            // Three units against a limit of 2 split into a line of 2 at 7 and a line of 1 at 10.
            var a = CartEnv.Scan("69A", 3);
            Assert.Equal(new[] { 2f, 1f }, manager.GetPros().Select(pro => pro.Num));
            Assert.Equal(6, CartEnv.Pay("打折"), 2);
            CartEnv.Scan("69A");
            // The fourth unit finds the limit already used, so the saving stays 2 × (10 − 7) = 6,
            // and 4 × 10 − 6 = 34.
            Assert.Equal(6, CartEnv.Pay("打折"), 2);
            Assert.Equal(34, Unpaid(), 2);

            // Deleting the special-priced line frees the limit for the other two units.
            manager.DelPro(a);
            Assert.Equal(6, CartEnv.Pay("打折"), 2);
            // The two remaining units now take the special price: 2 × 10 − 6 = 14.
            Assert.Equal(14, Unpaid(), 2);
        }

        [Fact]
        public void SecondUnitDiscount()
        {
            var activity = CartEnv.Activity("第二件打折");
            activity.second_pro_discount = "0.5";
            activity.pro_condition = new List<PromotionPro> { CartEnv.Entry("A") };
            var manager = Open(activity);
            CartEnv.Scan("69A", 3);
            // The discounted pair sits on one line of 2, and the third unit is on its own.
            Assert.Equal(new[] { 2f, 1f }, manager.GetPros().Select(pro => pro.Num));
            // One unit at half price saves 10 × 0.5 = 5, so 30 − 5 = 25.
            Assert.Equal(5, CartEnv.Pay("打折"), 2);
            Assert.Equal(25, Unpaid(), 2);

            // Setting the pair's line to 1 still leaves two A units across two lines, so the 5
            // stays.
            manager.SetNum(manager.GetPros()[0], 1);
            Assert.Equal(5, CartEnv.Pay("打折"), 2);
            manager.DelPro(manager.GetPros()[1]);
            // A single unit has no second one, so nothing comes off.
            Assert.Equal(0, CartEnv.Pay("打折"), 2);
            Assert.Equal(10, Unpaid(), 2);
        }

        [Fact]
        public void CountDiscount()
        {
            var activity = CartEnv.Activity("满折促销");
            activity.pro_condition = new List<PromotionPro> { CartEnv.Entry("A") };
            activity.full_fold = new List<FullFold> { new FullFold { count = 3, rate = 0.8f } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 3);
            // 3 × 10 × 0.2 = 6, so 30 − 6 = 24.
            Assert.Equal(6, CartEnv.Pay("打折"), 2);
            Assert.Equal(24, Unpaid(), 2);

            manager.SetNum(a, 2);
            // Two units miss the count of 3.
            Assert.Equal(0, CartEnv.Pay("打折"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }

        [Fact]
        public void CountDiscountOverSeveralSkusOfOneProductCountsEachLineOnce()
        {
            var activity = CartEnv.Activity("满折促销");
            activity.combination = "1";
            activity.pro_condition = new List<PromotionPro> { CartEnv.Entry("A") };
            // A is listed twice in the result, plain and with sku 1, so one line can match two
            // entries.
            activity.pro_result = new List<PromotionPro> { CartEnv.Entry("A"), new PromotionPro { proid = "A", sku_no = "1" } };
            activity.full_fold = new List<FullFold> { new FullFold { count = 3, rate = 0.8f } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 2);
            // Counted once per entry, the 2 units would count as 4 and reach 3; the 0 shows each
            // line counts once.
            Assert.Equal(0, CartEnv.Pay("打折"), 2);

            manager.SetNum(a, 3);
            Assert.Equal(6, CartEnv.Pay("打折"), 2);
        }

        [Fact]
        public void CountPriceOnWholeMultiplesOnly()
        {
            var activity = CartEnv.Activity("满件活动");
            // A costs 8 each in whole groups of 2.
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", price = "8", per_order_limit = 2 } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 3);
            Assert.Equal(3, manager.GetPros().Sum(pro => pro.Num));
            // There is one whole group of 2, so 2 × (10 − 8) = 4 comes off. The third unit stays
            // at 10, and 30 − 4 = 26.
            Assert.Equal(4, CartEnv.Pay("满件优惠"), 2);
            Assert.Equal(26, Unpaid(), 2);

            // a holds the grouped units. With it deleted one unit is left, which makes no whole
            // group.
            manager.DelPro(a);
            Assert.Equal(0, CartEnv.Pay("满件优惠"), 2);
            Assert.Equal(10, Unpaid(), 2);
        }

        [Fact]
        public void SpendReductionTakesTheHighestTierReached()
        {
            var activity = CartEnv.Activity("满减活动", "all");
            activity.full_fold = new List<FullFold> { new FullFold { count = 100, rate = 10 }, new FullFold { count = 200, rate = 30 } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 25);
            // 25 × 10 = 250 reaches both tiers, and only the higher one applies: 250 − 30 = 220.
            Assert.Equal(30, CartEnv.Pay("满额优惠"), 2);
            Assert.Equal(220, Unpaid(), 2);

            manager.SetNum(a, 15);
            // 150 reaches only the first tier.
            Assert.Equal(10, CartEnv.Pay("满额优惠"), 2);
            manager.SetNum(a, 5);
            // 50 reaches neither tier.
            Assert.Equal(0, CartEnv.Pay("满额优惠"), 2);
            Assert.Equal(50, Unpaid(), 2);
        }

        [Fact]
        public void BonusTradeForALoggedInMember()
        {
            var manager = Open(BonusTrade());
            var order = manager.GetOrder();
            CartEnv.Scan("69A", 2);
            // Nobody is logged in, and the trade is for members only.
            Assert.Equal(0, CartEnv.Pay("积分换购"), 2);

            order.loginMember(new Member { name = "张三", bonus = 1000 });
            // 2 × (10 − 6) = 8 comes off for 2 × 100 = 200 points, so 20 − 8 = 12.
            Assert.Equal(8, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(200, order.getBonusTrade(), 2);
            Assert.Equal(12, Unpaid(), 2);

            order.LogoutMember();
            Assert.Equal(0, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }

        [Fact]
        public void BonusTradeSplitsTheLineToWhatTheMembersPointsCover()
        {
            var manager = Open(BonusTrade());
            CartEnv.Scan("69A", 5);
            manager.GetOrder().loginMember(new Member { name = "张三", bonus = 250 });
            // 250 points cover 2 units at 100 each. The other 3 units are split onto a line that
            // pays full price.
            Assert.Equal(new[] { 2f, 3f }, manager.GetPros().Select(pro => pro.Num));
            Assert.Equal(new[] { true, false }, manager.GetPros().Select(pro => pro.UseBonus()));
            Assert.Equal(8, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(200, manager.GetOrder().getBonusTrade(), 2);
            // 50 − 8 = 42.
            Assert.Equal(42, Unpaid(), 2);
        }

        [Fact]
        public void BonusTradeEntryGoesWhenTheMembersPointsCoverNothingOrTheMemberLogsOut()
        {
            var activity = BonusTrade();
            // The trade is not members-only here, yet the entry still depends on the logged-in
            // member's points.
            activity.only_vip = "N";
            var manager = Open(activity);
            var order = manager.GetOrder();
            CartEnv.Scan("69A", 2);
            order.loginMember(new Member { name = "张三", bonus = 1000 });
            Assert.Equal(8, CartEnv.Pay("积分换购"), 2);

            order.loginMember(new Member { name = "李四", bonus = 50 });
            // 50 points cover no unit at 100, so the entry goes and the full 20 is due.
            Assert.Equal(0, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(20, Unpaid(), 2);

            order.loginMember(new Member { name = "张三", bonus = 1000 });
            // Logging in again brings the trade back, and logging out removes it.
            order.LogoutMember();
            Assert.Equal(0, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }

        [Fact]
        public void BonusTradeThatThePointsCoverExactlyIsRedeemed()
        {
            var activity = BonusTrade();
            // B can be bought at 12 for 300 points a unit.
            activity.pro_result.Add(new PromotionPro { proid = "B", price = "12", bonus = "300" });
            var manager = Open(activity);
            CartEnv.Scan("69A", 2);
            CartEnv.Scan("69B");
            // B's 300 points don't fit; 200 cover both units of A, 100 one of them.
            manager.GetOrder().loginMember(new Member { name = "张三", bonus = 200 });
            Assert.Equal(new[] { 2f, 1f }, manager.GetPros().Select(pro => pro.Num));
            Assert.Equal(8, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(200, manager.GetOrder().getBonusTrade(), 2);

            manager.GetOrder().loginMember(new Member { name = "李四", bonus = 100 });
            // 100 points cover one unit of A, so A is split into two lines of 1 beside B.
            Assert.Equal(new[] { 1f, 1f, 1f }, manager.GetPros().Select(pro => pro.Num));
            // 10 − 6 = 4.
            Assert.Equal(4, CartEnv.Pay("积分换购"), 2);
        }

        [Fact]
        public void BonusTradeOnAllProductsCostsItsPointsPerYuanTakenOff()
        {
            var activity = CartEnv.Activity("积分换购", "all");
            activity.only_vip = "Y";
            // 20% comes off every product, costing 10 points per yuan taken off.
            activity.discount_rate = 0.2f;
            activity.per_yuan_need_bonus = 10;
            var manager = Open(activity);
            CartEnv.Scan("69A", 2);
            manager.GetOrder().loginMember(new Member { name = "张三", bonus = 1000 });
            // 20 × 0.2 = 4 comes off, costing 4 × 10 = 40 points.
            Assert.Equal(4, CartEnv.Pay("积分换购"), 2);
            Assert.Equal(40, manager.GetOrder().getBonusTrade(), 2);
        }

        private static PromotionActivity BonusTrade()
        {
            var activity = CartEnv.Activity("积分换购");
            activity.only_vip = "Y";
            // A at 6 instead of 10 for 100 points a unit, members only.
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", price = "6", bonus = "100" } };
            return activity;
        }

        [Fact]
        public void GiftWithPurchase()
        {
            var activity = CartEnv.Activity("搭赠促销");
            // Every 2 A in group g bring 1 G free.
            activity.pro_condition = new List<PromotionPro> { new PromotionPro { proid = "A", bar_code = "69A", num = 2, group_id = "g" } };
            activity.pro_result = new List<PromotionPro> { new PromotionPro { proid = "G", bar_code = "69G", num = 1, group_id = "g" } };
            var manager = Open(activity);
            var a = CartEnv.Scan("69A", 2);
            // The gift line is added by the promotion itself, not by a scan.
            var gift = manager.GetPros().Single(pro => pro.IsGift);
            Assert.Equal("G", gift.ProId);
            // G's price, 3, is the saving, and the unpaid total stays 2 × 10 = 20.
            Assert.Equal(3, CartEnv.Pay("赠送"), 2);
            Assert.Equal(20, Unpaid(), 2);

            manager.SetNum(a, 1);
            // Below 2 units of A the gift line is removed and only a remains.
            Assert.Same(a, manager.GetPros().Single());
            Assert.Equal(0, CartEnv.Pay("赠送"), 2);

            // Deleting one of two lines that trigger the gift takes the gift and its saving away.
            CartEnv.Scan("69A");
            // Two A lines of 1 together meet the condition again.
            Assert.Equal(3, CartEnv.Pay("赠送"), 2);
            manager.DelPro(a);
            Assert.Equal("A", manager.GetPros().Single().ProId);
            // The gift goes with a, leaving one A, nothing off and 10 to pay.
            Assert.Equal(0, CartEnv.Pay("赠送"), 2);
            Assert.Equal(10, Unpaid(), 2);
        }

        private static PromotionActivity Combo(bool fixedB)
        {
            var activity = CartEnv.Activity("组合活动");
            var b = CartEnv.Entry("B");
            // With is_fixed set to 1, B must be in the combo.
            b.is_fixed = fixedB ? 1 : 0;
            activity.combinate_list = new List<PromotionCombo> { new PromotionCombo { combination_id = "c1", combination_name = "早餐",
                combination_count = "2", combination_price = "15", product_list = new List<PromotionPro> { CartEnv.Entry("A"), b } } };
            return activity;
        }

        [Fact]
        public void ComboTakesOneUnitPerSlotAndMergesItBackWhenTakenBack()
        {
            // Any 2 of A and B for 15, B always in it.
            var manager = Open(Combo(true), "10");
            CartEnv.Scan("69A", 3);
            // Without B the combo cannot form.
            Assert.Equal(0, CartEnv.Pay("组合优惠"), 2);
            var b = CartEnv.Scan("69B");
            // One unit of A is split off to join B, giving lines of 2 A, 1 A and 1 B.
            Assert.Equal(3, manager.GetPros().Count);
            // A at 10 and B at 10 make 20, sold for 15, which saves 5; 40 − 5 = 35.
            Assert.Equal(5, CartEnv.Pay("组合优惠"), 2);
            Assert.Equal(35, Unpaid(), 2);

            manager.DelPro(b);
            var a = Assert.Single(manager.GetPros());
            // The split-off unit merges back into one line of 3.
            Assert.Equal(3, a.Num);
            Assert.Equal(0, CartEnv.Pay("组合优惠"), 2);
            Assert.Equal(30, Unpaid(), 2);
        }

        [Fact]
        public void ComboTakingTwoUnitsFromOneLineKeepsEveryUnit()
        {
            var manager = Open(Combo(false), "10");
            CartEnv.Scan("69A", 3);
            // With B optional, two A units form the combo, and each of the three units ends up on
            // its own line.
            Assert.Equal(new[] { 1f, 1f, 1f }, manager.GetPros().Select(pro => pro.Num));
            // 20 − 15 = 5, so 30 − 5 = 25.
            Assert.Equal(5, CartEnv.Pay("组合优惠"), 2);
            Assert.Equal(25, Unpaid(), 2);
        }

        [Fact]
        public void ComboFillsTheOtherSlotsFirstWhenTheFixedProductIsOnTwoLines()
        {
            // Any 3 of A (10) and B (20) for 30, B always in it: A, A and B, not B, B and A.
            var activity = Combo(true);
            activity.combinate_list[0].combination_count = "3";
            activity.combinate_list[0].combination_price = "30";
            Open(activity);
            CartEnv.Scan("69A", 2);
            CartEnv.Scan("69B").Remark = "少冰";
            CartEnv.Scan("69B", 2);
            // A + A + B = 40, sold for 30, which saves 10, and 20 + 20 + 40 − 10 = 70. B, B and A
            // would have saved 20.
            Assert.Equal(10, CartEnv.Pay("组合优惠"), 2);
            Assert.Equal(70, Unpaid(), 2);
        }

        [Fact]
        public void ComboSpecialPrice()
        {
            var activity = CartEnv.Activity("组合特价活动");
            // A costs 8 and B costs 12 when bought together.
            activity.product_list = new List<PromotionPro> { new PromotionPro { proid = "A", special_price = 8 }, new PromotionPro { proid = "B", special_price = 12 } };
            var manager = Open(activity);
            CartEnv.Scan("69A", 2);
            var b = CartEnv.Scan("69B");
            // Only one A goes with B, so every line holds one unit.
            Assert.Equal(new[] { 1f, 1f, 1f }, manager.GetPros().Select(pro => pro.Num));
            // (10 − 8) + (20 − 12) = 10. The second A stays at 10, so 40 − 10 = 30.
            Assert.Equal(10, CartEnv.Pay("组合特价优惠"), 2);
            Assert.Equal(30, Unpaid(), 2);

            manager.DelPro(b);
            // Without B the pairing is gone.
            Assert.Equal(0, CartEnv.Pay("组合特价优惠"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }

        [Fact]
        public void PricePlan()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "20"));
            var now = DateUtils.getTimeStampSeconds();
            // The plan is valid from a minute ago to a minute from now and prices A at 8;
            // product_id is "A|" as written.
            PromotionUtils.get().replace(new List<PromotionPlan> { new PromotionPlan { no = "P1", start_time = now - 60, end_time = now + 60,
                product_list = new List<PromotionPlanPro> { new PromotionPlanPro { product_id = "A|", price = 8 } } } });
            var a = CartEnv.Scan("69A", 2);
            CartEnv.Scan("69B");
            // The scanned line records the plan that priced it.
            Assert.Equal("P1", a.PromotionPlanNo);
            // 2 × (10 − 8) = 4, so 40 − 4 = 36.
            Assert.Equal(4, CartEnv.Pay("促销优惠"), 2);
            Assert.Equal(36, Unpaid(), 2);

            manager.DelPro(a);
            // Only B remains, and the plan does not cover it.
            Assert.Equal(0, CartEnv.Pay("促销优惠"), 2);
            Assert.Equal(20, Unpaid(), 2);
        }
    }
}
