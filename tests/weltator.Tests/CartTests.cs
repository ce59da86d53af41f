/*
 * Drives the cart end to end through CartEnv. Open stocks the product pool and returns the
 * OrderManager, Scan adds a line by code and returns it, and Pay reads the amount of a named "优惠"
 * entry. The tests cover how each kind of code is resolved, how quantity edits, deletes and
 * inserts change lines and totals, and how the cart is saved per cashier and reloaded. They also
 * cover how a member's prices apply and drop, how orders are hung up and restored, and how keyword
 * search orders its hits. Products built by CartEnv.Pro are found by "69" followed by their id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using weltator.module.database.dbhelper;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class CartTests
    {
        [Fact]
        public void EveryKindOfCodeFindsItsProductAndEachScanAddsALine()
        {
            // W and J are weighed goods ("散称"). W is priced per kg and J per 500 g unit, and that
            // unit decides how a scale label's weight becomes a quantity.
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), new Product { proid = "W", bar_code = "2212345", name = "苹果", price = "20",
                type = "散称", unit_name = "kg", cate_id = "C1", supplier_id = "S1" }, new Product { proid = "J", bar_code = "2254321",
                name = "大米", price = "3", type = "散称", unit_name = "500克", cate_id = "C1", supplier_id = "S1" });
            // In the multi-code table, 7701 stands for bar code 69A, so scanning 7701 adds A.
            ProPool.Get().ReplaceMultiCode(new Map<string, List<string>> { { "7701", new List<string> { "69A" } } });

            CartEnv.Scan("69A");
            // This is another of A's codes. Each of these three scans adds its own A line rather
            // than raising one line's quantity.
            CartEnv.Scan("NA");
            CartEnv.Scan("7701");
            // Scale label: prefix 22, PLU 12345, 1500 g, check digit.
            var weighed = CartEnv.Scan("2212345015006");
            // A label for a product sold by the 500 g unit: 1500 g is 3 units.
            Assert.Equal(3f, CartEnv.Scan("2254321015003").Num);

            Assert.Equal(new[] { "A", "A", "A", "W", "J" }, manager.GetPros().Select(pro => pro.ProId));
            Assert.True(weighed.IsLoose);
            // The label's 01500 is grams, so a per-kg product gets a quantity of 1.5, and the full
            // label is kept on the line.
            Assert.Equal(1.5f, weighed.Num);
            Assert.Equal("2212345015006", weighed.loose_bar_code);
            // A 3 × 10 = 30, W 1.5 × 20 = 30, J 3 × 3 = 9, together 69.
            Assert.Equal(69, manager.GetOrder().getTotalPrice(), 2);
            // No product has code 404, so the lookup task returns a failed result.
            Assert.False(new FindProByCodeTask("404").Exec().IsSucceed);
        }

        [Fact]
        public void QuantityChangeDeleteAndClearKeepTheTotal()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "2.5"));
            var a = CartEnv.Scan("69A");
            var b = CartEnv.Scan("69B");

            // A becomes 3 units, so 3 × 10 + 2.5 = 32.5 is unpaid.
            manager.SetNum(a, 3);
            Assert.Equal(32.5, manager.GetOrder().getUnpaidPrice(), 2);
            manager.DelPro(b);
            // Deleting B leaves the very object A was scanned as.
            Assert.Same(a, manager.GetPros().Single());
            Assert.Equal(30, manager.GetOrder().getUnpaidPrice(), 2);
            manager.clear();
            Assert.Empty(manager.GetPros());
            Assert.Equal(0, manager.GetOrder().getUnpaidPrice(), 2);
        }

        [Fact]
        public void TheCartIsSavedPerCashierAndRestoredAsItWasOnTheNextStart()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "20"));
            // A costs 8 instead of 10, for at most 2 units per order.
            var special = CartEnv.Activity("特价活动");
            special.pro_result = new List<PromotionPro> { new PromotionPro { proid = "A", special_price = 8, per_order_limit = 2 } };
            CartEnv.Promote(special);
            CartEnv.Scan("69A", 3);
            // The remark is part of the saved line and must survive the reload.
            CartEnv.Scan("69B").Remark = "少冰";
            // Copies are taken now, so the later comparison is against the cart as it was before
            // the save and reload.
            var before = manager.GetPros().Select(pro => pro.Copy()).ToList();
            var json = JsonUtils.toJson(before);
            // The cart is written in the background after each edit.
            Assert.True(SpinWait.SpinUntil(() => JsonUtils.toJson(JsonUtils.fromJson<List<OrderPro>>(
                DaoManager.Get().ShoppingCartProDao().QueryByStaffNo("001").LastOrDefault())) == json, 5000));
            // Reading every cart gives the same, decoded.
            TestEnv.LetCartSavesLand();
            // Only cashier 001 has a saved cart, so the query by staff number and the query of
            // everything return the same rows.
            Assert.Equal(DaoManager.Get().ShoppingCartProDao().QueryByStaffNo("001"), DaoManager.Get().ShoppingCartProDao().QueryAll());

            // After SetEmpty the next Get has to read the saved cart back, and the comparisons
            // below check that it did.
            OrderManager.SetEmpty();
            var after = OrderManager.Get().GetPros();
            Assert.Equal(json, JsonUtils.toJson(after));
            Assert.Equal(before, after);
            // The special price comes back with the lines: 2 units × (10 − 8) = 4, and 3 × 10 + 20
            // − 4 = 46 unpaid.
            Assert.Equal(4, CartEnv.Pay("打折"), 2);
            Assert.Equal(46, OrderManager.Get().GetOrder().getUnpaidPrice(), 2);

            // Another cashier on this till has a cart of their own.
            ShopConfigUtils.get().saveStaffInfo(new Staff { id = "2", no = "002" });
            OrderManager.SetEmpty();
            Assert.Empty(OrderManager.Get().GetPros());
        }

        [Fact]
        public void AMemberGetsTheMemberDiscountAndVipPriceUntilLogout()
        {
            var a = CartEnv.Pro("A", "10");
            // A's member price at index 1 is 8, and the member below picks index 1.
            a.vip_price = new List<VipPrice> { new VipPrice { index = 1, price = "8" } };
            var manager = CartEnv.Open(a, CartEnv.Pro("B", "20"));
            var order = manager.GetOrder();
            CartEnv.Scan("69A");
            CartEnv.Scan("69B");

            order.loginMember(new Member { name = "张三", discount_rate = 0.9f, vip_price_index = "1" });
            // The member price saves 10 − 8 = 2.
            Assert.Equal(2, CartEnv.Pay("会员价优惠"), 2);
            Assert.Equal(2.8, CartEnv.Pay("打折"), 2); // 10% of 8 and of 20
            // 30 − 2 − 2.8 = 25.2.
            Assert.Equal(25.2, order.getUnpaidPrice(), 2);
            // A line added while the member is logged in gets both at once.
            CartEnv.Scan("69A");
            // Two A lines now each save 2. The member discount is 10% of 8 + 8 + 20 = 3.6, so 40 −
            // 4 − 3.6 = 32.4.
            Assert.Equal(4, CartEnv.Pay("会员价优惠"), 2);
            Assert.Equal(32.4, order.getUnpaidPrice(), 2);

            order.LogoutMember();
            // Logging out removes the member's entries and goes back to full price: 2 × 10 + 20 =
            // 40.
            Assert.Empty(order.pay_list);
            Assert.Equal(40, order.getUnpaidPrice(), 2);
        }

        [Fact]
        public void AHungUpOrderComesBackWithItsLinesMemberNumberAndPromotions()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "20"));
            var spend = CartEnv.Activity("满减活动", "all");
            // Spend 20 on any products and 5 comes off.
            spend.full_fold = new List<FullFold> { new FullFold { count = 20, rate = 5 } };
            CartEnv.Promote(spend);
            var held = HangupOrderManager.Get();
            Assert.False(held.Hangup()); // nothing to hold
            CartEnv.Scan("69A", 2);
            manager.GetOrder().loginMember(new Member { name = "张三" });
            var no = manager.GetOrder().getNo();
            // Holding the order clears both the cart and the member.
            Assert.True(held.Hangup());
            Assert.Empty(manager.GetPros());
            Assert.Null(manager.GetOrder().member);
            // Makes the second hang-up happen later than the first.
            Thread.Sleep(2);
            CartEnv.Scan("69B");
            Assert.True(held.Hangup());

            // Held orders are read back from the database.
            HangupOrderManager.SetEmpty();
            var list = HangupOrderManager.Get().GetList();
            // Held orders come back in the order they were held, each named after its member, if
            // any, and its products.
            Assert.Equal(new[] { "会员:张三，商品A", "商品B" }, list.Select(order => order.name));
            Assert.Equal(new[] { "第1笔挂单", "第2笔挂单" }, list.Select(order => order.hangup_no));
            // The held price is the goods total, 2 × 10, before the 5 off.
            Assert.Equal("20.00", list[0].price);

            HangupOrderManager.Get().Delete(list[1].hang_up_id);
            // Restoring brings back the member and the original order number and reapplies the 满减
            // (20 − 5 = 15). It also removes the held order, so none is left once the other has
            // been deleted.
            HangupOrderManager.Get().Restore(list[0].hang_up_id);
            Assert.Equal(2, manager.GetPros().Single().Num);
            Assert.Equal(15, manager.GetOrder().getUnpaidPrice(), 2);
            Assert.Equal("张三", manager.GetOrder().member.name);
            Assert.Equal(no, manager.GetOrder().getNo());
            Assert.Equal(0, HangupOrderManager.Get().Count());
        }

        [Fact]
        public void KeywordSearchPutsTheExactCodeMatchFirst()
        {
            CartEnv.Open(CartEnv.Pro("AB", "5"), CartEnv.Pro("A", "10"), CartEnv.Pro("B", "20"));
            var result = new SearchProByKeywordTask("69A").Exec();
            // 69A matches A exactly and AB's code only partly, and the exact match is listed
            // first.
            Assert.Equal(new[] { "A", "AB" }, result.Data.ProList.Select(pro => pro.proid));
            // Every product name contains 商品, so all three are found.
            Assert.Equal(3, new SearchProByKeywordTask("商品").Exec().Data.ProList.Count);
        }

        [Fact]
        public void EqualLinesStaySeparateAndDeleteAndInsertTakeTheLineAndPlaceGiven()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "20"));
            var one = CartEnv.Scan("69A");
            var three = CartEnv.Scan("69A", 3);
            // The two A lines compare equal as values but stay separate lines; the next steps show
            // which object each delete and insert acts on.
            Assert.Equal(one, three);

            // DelPro removes the line it is given, not the first equal one, so the line scanned
            // first is the one left.
            manager.DelPro(three);
            Assert.Same(one, manager.GetPros().Single());
            // Index 0 puts B before A.
            manager.addPro(new OrderPro(ProPool.Get().GetProduct("69B")), 0);
            Assert.Equal(new[] { "B", "A" }, manager.GetPros().Select(pro => pro.ProId));
        }
    }
}
