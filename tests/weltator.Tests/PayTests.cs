/*
 * Each test starts with Cart, which logs in to a local test server, loads its product list and
 * builds a fresh order. The tests then pay that order with scanned or face-pay codes, coupons,
 * member wallets and points trades. They also run final payment, finishing, offline upload and
 * order numbering, all through the program's own tasks. The asserts read back what the server
 * recorded: payments, calls, members, vouchers, bonus changes and orders. Work the program does in
 * the background after a task returns is awaited with Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using weltator.dorvovik;
using weltator.@global;
using weltator.module.database.dbhelper;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.product;
using weltator.module.promotion.promotionactivity;
using weltator.module.runnable.pay;
using weltator.module.runnable.task;
using weltator.module.runnable.task.pay;
using weltator.module.runnable.task.result;
using weltator.module.setting;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.net;
using weltator.net.Result;
using weltator.server;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    /// <summary>
    /// Paying an order as the pay dialogs do, through the program's own tasks against the stand-in.
    /// </summary>
    public class PayTests
    {
        private const string COLA = "6901234500011";   // 3.00
        private const string OIL = "6901234500103";    // 59.90, 积分换购 107: 49.90 off for 500 points

        /// <summary>
        /// The server the current test talks to. Cart sets it, and it is replaced when a test
        /// restarts the server.
        /// </summary>
        private Server mServer;

        /// <summary>
        /// Logs in (which loads the stand-in's activities), loads its products and scans the given
        /// products into a new order.
        /// </summary>
        private Order Cart(params string[] barCodes)
        {
            mServer = ServerEnv.Login();
            Assert.True(new LoadProListTask().Exec().IsSucceed);
            // Emptied before scanning, so no lines from an earlier test reach this order.
            OrderManager.SetEmpty();
            foreach (var code in barCodes) OrderManager.Get().addPro(new OrderPro(ProPool.Get().GetProduct(code)));
            return OrderManager.Get().GetOrder();
        }

        /// <summary>
        /// MicroPayDialog's payment of what is left by a scanned code (no face-pay buyer), added to
        /// the order as ShowPayMethodDialog's listener does.
        /// </summary>
        private static TaskResult<PayMethod> CodePay(Order order, string authCode)
        {
            // Charges exactly what is still unpaid, under the order's own number, so one
            // successful code payment pays the order up.
            var payTask = new MicroPayTask(order.getUnpaidPrice(), authCode, order.getNo());
            var result = new MicroPayWrapperTask(order, "", payTask).Exec();
            // Only a successful payment is added, so a refused one leaves the pay list untouched.
            if (result.IsSucceed) OrderManager.Get().addPay(result.Data);
            return result;
        }

        /// <summary>
        /// BaseKeyboardInputDialog.QueryCoupon: the coupon looked up by its number, checked by
        /// CouponUtils.isEnable and added as a voucher payment. The request goes through the
        /// program's HttpRequester, which is internal to it.
        /// </summary>
        private static void UseCoupon(Order order, string no)
        {
            var param = new ParamsMap().Put("no", no).Put("pay_price", order.getUnpaidPrice())
                .Put("order_no", order.getNo()).Put("appid", "YOUR_APP_ID");
            // PostSync is reached by reflection and closed over QueryCouponResult before it is
            // invoked statically.
            var post = typeof(ApiClient).Assembly.GetType("weltator.net.RestSharp.HttpRequester")
                .GetMethod("PostSync").MakeGenericMethod(typeof(QueryCouponResult));
            var data = (QueryCouponResult)post.Invoke(null, new object[] { ApiClient.QUERY_COUPON_BY_NO_CPT, param, 30 });
            Assert.True(data.IsSucceed(), data.getErrMsg());
            // isEnable's return value is not used. A coupon it refuses makes it throw, which
            // VoucherRefusedOnOtherWeekdays expects.
            CouponUtils.isEnable(data.result, order);
            OrderManager.Get().addPay(PayMethod.newVoucherPaymethod(data.result, order.getNo()));
        }

        /// <summary>Waits up to 10 s for what the program does after a task has returned.</summary>
        private static void Until(Func<bool> done)
        {
            // Tries 100 times, 100 ms apart, so 10 s at most. The assert then checks once more, so
            // a timeout fails the test.
            for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>Today as vouchers number it: 1 = Monday .. 7 = Sunday.</summary>
        private static int Today()
        {
            // DayOfWeek counts Sunday as 0, so Sunday gives (0 + 6) % 7 + 1 = 7, Monday (1 + 6) %
            // 7 + 1 = 1 and Saturday 6.
            return ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;
        }

        [Fact]
        public void CodePayPaidAtOnce()
        {
            var order = Cart(COLA);
            // The code has a leading space and a trailing line break, as a scanner sends it, and
            // still pays by WeChat at once.
            var result = CodePay(order, " 134567890123456789\r\n");
            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal("微信支付", result.Data.name);
            Assert.Equal(3f, result.Data.price);
            Assert.Equal(0.02f, result.Data.fee);
            Assert.Equal("oWx13buyer0000000001", result.Data.openid);
            Assert.True(order.isPayup());
            // The server recorded the payment under the returned pay_no, against this order's
            // number.
            Assert.Equal(order.getNo(), (string)mServer.Payments[result.Data.pay_no]["order_no"]);
        }

        [Fact]
        public void CodePayPendingIsPolledUntilPaid()
        {
            var order = Cart(COLA);
            // This code is answered as pending, and the wrapper keeps querying off_line_query
            // until it is paid, three calls here.
            var result = CodePay(order, "284567890123456789");
            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal("支付宝支付", result.Data.name);
            Assert.Equal("284567890123456789", result.Data.auth_code);
            Assert.Equal("2088000000000028", result.Data.openid);
            Assert.Equal(3, mServer.Calls.Count(call => call.Api == "off_line_query"));
            Assert.True(order.isPayup());
        }

        [Fact]
        public void FacePayTakesThePresentedBuyersCodeAndPaysWithIt()
        {
            var order = Cart(COLA);
            // The face-pay SDK starts in the background, and Until waits for it to report itself
            // ready.
            QtUtils.Get().Init();
            Until(() => QtUtils.Enable());
            try
            {
                FacePay(order);
            }
            finally
            {
                // The SDK is started once per process; forget it here, so later tests start it themselves.
                typeof(QtUtils).GetField("mIsInitOk", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                typeof(QtUtils).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        private static void FacePay(Order order)
        {
            string[] answer = null;
            // The listener records only the latest answer, as strings, so the waits and asserts
            // can compare whole arrays.
            Action<bool, string, string, string> listener = (suc, msg, code, buyerId) => answer = new[] { suc.ToString(), msg, code, buyerId };

            // Nobody at the camera: the customer cancels.
            File.Delete("face.txt");
            QtUtils.Get().callFacePay("3.00", false, listener);
            Until(() => answer != null);
            Assert.Equal(new[] { "False", "用户取消刷脸", "", "" }, answer);

            // Reset so that the next wait is for the second call's answer, not the first.
            answer = null;
            // The file holds the buyer id, then the pay code, separated by a space. They come back
            // as the listener's last two arguments.
            File.WriteAllText("face.txt", "2088000000000013 134567890123456789");
            QtUtils.Get().callFacePay("3.00", false, listener);
            Until(() => answer != null);
            Assert.Equal(new[] { "True", "", "134567890123456789", "2088000000000013" }, answer);
            // MicroPayDialog.OnGetCode with the buyer id.
            var result = new MicroPayWrapperTask(order, answer[3], new MicroPayTask(order.getUnpaidPrice(), answer[2], order.getNo())).Exec();
            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal("134567890123456789", result.Data.auth_code);
            Assert.Equal(3f, result.Data.price);
        }

        [Fact]
        public void CodePayRefusedGivesTheServersMessage()
        {
            var order = Cart(COLA);
            var result = CodePay(order, "104567890123456789");
            Assert.False(result.IsSucceed);
            // The server's refusal text is passed through unchanged as the error message.
            Assert.Equal("余额不足", result.ErrMsg);
            Assert.Empty(order.pay_list);
        }

        [Fact]
        public void WalletPaysWhenItHoldsEnoughElseRefuses()
        {
            var order = Cart(OIL);
            // Member 80000001 held 200.00, so 59.90 leaves 140.10.
            var enough = new MemberPayTask("80000001", order.getNo(), 59.9f).Exec();
            Assert.True(enough.IsSucceed, enough.ErrMsg);
            Assert.Equal("余额支付", (string)mServer.Payments[enough.Data.pay_no]["pay_method"]);
            Assert.Equal("140.10", (string)mServer.FindMember("80000001")["wallet"]);

            // 80000002 holds only 5.00, short of 59.90. The message quotes that balance, and the
            // wallet is left as it was.
            var notEnough = new MemberPayTask("80000002", order.getNo(), 59.9f).Exec();
            Assert.False(notEnough.IsSucceed);
            Assert.Equal("会员余额不足，当前余额5.00", notEnough.ErrMsg);
            Assert.Equal("5.00", (string)mServer.FindMember("80000002")["wallet"]);
        }

        [Fact]
        public void VoucherValidTodayIsConsumedAtFinalPay()
        {
            var order = Cart(COLA, COLA);
            // The voucher is made valid only on today's weekday, so the test passes whatever day
            // it runs.
            mServer.FindVoucher("910002")["week_days"] = Today().ToString();
            UseCoupon(order, "910002");
            // Two colas make 6.00, and the voucher takes 5, leaving 1.00 to pay by code.
            Assert.Equal(1f, order.getUnpaidPrice(), 2);
            Assert.True(CodePay(order, "134567890123456789").IsSucceed);

            // Final payment is what consumes the voucher. It marks the coupon entry paid, and the
            // server records it as used by this order.
            var final = new FinalPayTask(order).Exec();
            Assert.True(final.IsSucceed, final.ErrMsg);
            Assert.True(order.pay_list.Single(pay => pay.is_coupon).paid);
            var voucher = mServer.FindVoucher("910002");
            Assert.Equal("已使用", (string)voucher["status"]);
            Assert.Equal(order.getNo(), (string)voucher["used_order"]);
        }

        [Fact]
        public void VoucherRefusedOnOtherWeekdays()
        {
            var order = Cart(COLA, COLA);
            // Every weekday but today, for example 1,2,4,5,6,7 on a Wednesday.
            mServer.FindVoucher("910002")["week_days"] = string.Join(",", Enumerable.Range(1, 7).Where(day => day != Today()));
            var e = Assert.Throws<Exception>(() => UseCoupon(order, "910002"));
            Assert.Equal("该券在当前时间不可用", e.Message);
        }

        [Fact]
        public void VoucherIsCappedAtWhatItsExcludedCategoriesLeave()
        {
            var order = Cart(COLA, OIL);   // categories 11 and 13
            mServer.FindVoucher("910002")["except_cate_id"] = "13";
            UseCoupon(order, "910002");
            // Excluding 13 takes the oil out, so the voucher is capped at the cola's 3.00.
            Assert.Equal(3f, order.pay_list.Single(pay => pay.is_coupon).price, 2);

            // Ids 113 and 2 are neither 11 nor 13.
            order = Cart(COLA, OIL);
            mServer.FindVoucher("910002")["except_cate_id"] = "113,2";
            UseCoupon(order, "910002");
            // Category ids are compared whole, not as substrings, so nothing is excluded and the
            // full 5 applies.
            Assert.Equal(5f, order.pay_list.Single(pay => pay.is_coupon).price, 2);
        }

        [Fact]
        public void PointsTradeIsDeductedAtFinalPay()
        {
            var order = Cart(OIL);
            // 80000001's member discount would take the line out of the trade; 80000002 has none.
            mServer.FindMember("80000002")["bonus"] = 800;
            var member = new QueryMemberTask("13900000002").Exec();
            Assert.True(member.IsSucceed, member.ErrMsg);
            order.loginMember(member.Data);
            var trade = order.getBonusTradePay();
            // Trade 107 takes 49.90 off 59.90 for 500 points, leaving 10.00.
            Assert.Equal(500f, trade.deduct_bonus);
            Assert.Equal(10f, trade.price, 2);
            Assert.True(CodePay(order, "134567890123456789").IsSucceed);

            var final = new FinalPayTask(order).Exec();
            Assert.True(final.IsSucceed, final.ErrMsg);
            Assert.True(trade.paid);
            // The server recorded a deduction of 500 for this order, so 800 − 500 = 300 remain.
            Assert.Equal(-500, (double)mServer.BonusUpdates[order.getNo()]["bonus_num"]);
            Assert.Equal(300, (double)mServer.FindMember("80000002")["bonus"]);
        }

        [Fact]
        public void FinishingStoresSyncsAwardsPointsAndPrintsTheIssuedCoupon()
        {
            var order = Cart(OIL);   // 56.91 for 80000001, over the 30 of 满额返券 111
            order.loginMember(new QueryMemberTask("80000001").Exec().Data);
            // Beside the template coupon, cash coupons of 8 and of 120 at the same threshold.
            PromotionManager.get().getPromotionById("111").getCoupon().Add(new PromotionCoupon { full = 30, price = 8 });
            PromotionManager.get().getPromotionById("111").getCoupon().Add(new PromotionCoupon { full = 30, price = 120 });
            // Turns on the shoppe code with prefix 2000001 and saves it to the shop config.
            var conf = JsonUtils.fromJson<ShopConfigList>(LocalData.Get("SHOP_CONF_LIST", ""));
            conf.shoppe_code_switch = "是";
            conf.shoppe_code_value = "2000001";
            ShopConfigUtils.get().SaveShopConfigList(conf);
            // Rebuilds the settings so the printer name set next is used. The receipt is then read
            // back from POS58.prn.
            GlobalSetting.SetEmpty();
            GlobalSetting.Get().DeviceSetting.UsbPrinterName = "POS58";
            File.Delete("POS58.prn");
            Assert.True(CodePay(order, "134567890123456789").IsSucceed);
            Assert.True(new FinalPayTask(order).Exec().IsSucceed);
            var no = order.getNo();

            // The stand-in answers nothing while its lock is held, so the sync waits for it.
            lock (mServer.Lock)
            {
                // Finishing stores the order locally first. While the lock is held its upload
                // cannot complete, so the order is still in the offline table.
                Assert.True(new FinishOrderTask(order).Exec().IsSucceed);
                Assert.Equal(no, DaoManager.Get().OfflineOrderDao().QueryAll().Single().no);
            }
            // Once the lock is released, the upload completes and the offline table empties.
            Until(() => DaoManager.Get().OfflineOrderDao().QueryAll().Count == 0);
            // 2000001, 05691 fen and the EAN-13 check digit.
            Assert.Equal("2000001056912", (string)mServer.Orders[no]["order_info"]["shoppe_code"]);

            // The receipt is printed last, once the points and the coupon are back; it ends with a cut.
            var ticket = "";
            // GS V A is an ESC/POS paper cut, so the wait ends only when the whole receipt is in
            // the file.
            Until(() => (ticket = File.Exists("POS58.prn") ? Global.TICKET_ENCODING.GetString(File.ReadAllBytes("POS58.prn")) : "").Contains("\x1DVA"));
            // 1000 before, plus the 56 points this order earned.
            Assert.Equal(1056, (double)mServer.FindMember("80000001")["bonus"]);
            var coupons = mServer.Seed["vouchers"].Where(v => (string)v["vip_no"] == "80000001").ToList();
            // The template 满30减5券 comes first, then the two cash coupons added above.
            Assert.Equal(new[] { "满30减5券", "现金券", "现金券" }, coupons.Select(v => (string)v["name"]));
            Assert.Equal(new[] { "8.00", "120.00" }, coupons.Skip(1).Select(v => (string)v["price"]));
            // Both cash coupons are issued numbers of the same length.
            Assert.Equal(((string)coupons[1]["no"]).Length, ((string)coupons[2]["no"]).Length);
            foreach (var text in new[] { "会员积分：1056.00", "本次消费获取积分:56", "满30减5券", "下次购物满30元可用", "满0减8.00" })
                Assert.Contains(text, ticket);
        }

        [Fact]
        public void AnOrderFinishedWhileTheServerIsDownIsSyncedAtTheNextOnlineLogin()
        {
            var order = Cart(COLA);
            OrderManager.Get().addPay(new PayMethod("现金支付", 3));
            var no = order.getNo();
            // With the server stopped, the finish task's own upload fails.
            mServer.Stop();
            // Finishing still succeeds and keeps the order in the offline table.
            Assert.True(new FinishOrderTask(order).Exec().IsSucceed);
            // Let its own sync fail first.
            Thread.Sleep(500);
            Assert.Equal(no, DaoManager.Get().OfflineOrderDao().QueryAll().Single().no);

            mServer = ServerEnv.Start();
            // Logging in online uploads the stored order; both its arrival on the server and the
            // offline table emptying are awaited.
            Assert.True(new LoginTask(ServerEnv.SHOP_ID, "001", "123456").Exec().IsSucceed);
            Until(() => mServer.Orders.ContainsKey(no));
            Until(() => DaoManager.Get().OfflineOrderDao().QueryAll().Count == 0);
        }

        [Fact]
        public void OrdersFinishedOnOneDayAreNumberedInTurn()
        {
            var order = Cart(COLA);
            var nos = new string[2];
            for (var i = 0; i < 2; i++)
            {
                // The first pass pays the cola Cart put in, and the second adds a new cola after
                // clear.
                if (i > 0) OrderManager.Get().addPro(new OrderPro(ProPool.Get().GetProduct(COLA)));
                OrderManager.Get().addPay(new PayMethod("现金支付", 3));
                nos[i] = order.getNo();
                Assert.True(new FinishOrderTask(order).Exec().IsSucceed);
                OrderManager.Get().clear();
            }
            Until(() => nos.All(mServer.Orders.ContainsKey));
            var serials = nos.Select(no => (int)mServer.Orders[no]["order_info"]["serial_no"]).ToList();
            // Two orders finished on the same day get consecutive serial numbers.
            Assert.Equal(serials[0] + 1, serials[1]);
        }
    }
}
