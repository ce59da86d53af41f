/*
 * Finishes a checkout. The order is stamped with the time and current staff, the day's serial
 * number is stored, and a shoppe barcode is added when a shoppe code is configured. The order is
 * then saved as an offline record and posted to the server asynchronously; the record is deleted
 * once the server accepts it. A copy of the order supplies the last-order summary, member pay info
 * and the finish event. A queued SimpleTask later updates the member's points and wallet,
 * registers promotion coupons, rebuilds the summary and prints the ticket. Go returns false
 * whenever it does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.dorvovik;
using weltator.@global;
using weltator.hardware.printer;
using weltator.hardware.printer.model;
using weltator.module.coupon;
using weltator.module.database.dbhelper;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.@event;
using weltator.module.order.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.net;
using weltator.net.Result;
using weltator.net.result;
using weltator.net.RestSharp;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class FinishOrderTask : BaseTask<bool>
    {
        private Order mOrder;

        public FinishOrderTask(Order order)
        {
            this.mOrder = order;
        }

        protected override bool Go()
        {
            // Creation and finish time share one seconds timestamp.
            mOrder.create_time = mOrder.finish_time = DateUtils.getTimeStampSeconds().ToString() ?? "";
            mOrder.staff = ShopConfigUtils.get().GetCurStaff();
            string no = mOrder.getNo();
            // createSerialNo leaves storing the day's counter to its caller.
            Config.Set("SERIAL_NO" + DateTime.Now.ToString("yyyy-MM-dd") + Config.Get("SHOP_ID"), mOrder.getSerialNoInt().ToString());
            // Error inside this try is caught below, so a bad shoppe code is only logged and the
            // order goes on without shoppe_code.
            try
            {
                var shoppeCode = ShopConfigUtils.get().getShoppeCode();
                if (shoppeCode.NotEmpty())
                {
                    var codeLen = shoppeCode.Length;
                    if (codeLen != 7)
                    {
                        Error("专柜码长度异常:" + codeLen);
                    }

                    var payTypePrice = mOrder.getPayTypePrice();
                    // Converts the amount to fen and pads it to five digits; for example, 12.34
                    // gives "01234". With the seven-digit shoppe code this makes 12 digits, and
                    // the check digit brings it to 13.
                    var price = DecimalUtils.parse2fen(payTypePrice).ToString().PadLeft(5, '0');
                    var code = shoppeCode + price;
                    mOrder.shoppe_code = code + EncryptUtils.GetEAN13CheckCode(code);
                }
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "生成专柜码异常");
            }

            var copy = mOrder.copy();
            //v2.3.1 订单里面的优惠字段DiscountPrice统计的是promotion数据
            var discount_price = copy.pay_list.Where(method => method.type.Equals("优惠"))
                .Sum(method => method.price);
            // The discount is the sum of pay_list entries with the discount type, and the change
            // is trimmed to two decimals; both are reused when the summary is rebuilt in the
            // queued task.
            var change_price = DecimalUtils.Trim(copy.change_price, 2);
            // Built now for the immediate summary, and again in the queued task once member and
            // coupon data are filled in.
            var format = TicketFormatV2.Format(copy, Printer.getInnerPrinter());
            var lastOrderModel = new LastOrderModel(copy.finish_time,
                DecimalUtils.Format(copy.getTotalPrice()),
                DecimalUtils.Format(change_price),
                DecimalUtils.Format(discount_price),
                copy.pro_list.Count + "", format);

            //v2.3.5 最近订单用于订单提示的功能,仅保存线上支付成功的订单数据
            Global.sLastOrderModel = lastOrderModel;
            //v2.4.0 增加积分及钱包数据
            VipPayInfoModel vipPayResultModel = null;
            // Pay info is built only for member orders; when it stays null, the queued task skips
            // the member update.
            if (copy.member != null)
            {
                var payTypePriceStr = copy.getPayTypePrice() + "";
                vipPayResultModel = new VipPayInfoModel(copy, ShopConfigUtils.get().GetShop().id,
                    payTypePriceStr);
            }

            //离线订单
            OrderEventBus.Get().NotifyForOrderPreFinish(mOrder);
            var syncModel = new SyncOrderModel(mOrder);
            syncModel.SetPrintData(JsonUtils.toJson(format));
            syncModel.setUpdateBonusInfo(vipPayResultModel);
            var syncModels = new List<SyncOrderModel>() { syncModel };
            // The JSON is a one-element list; the same string is stored offline and posted as
            // order_list.
            string toJson = JsonUtils.toJson(syncModels);
            var offlineOrder = new OffLineOrder(toJson, no);
            var dao = DaoManager.Get().OfflineOrderDao();
            try
            {
                // A failed insert is only logged, and the upload still runs.
                dao.Insert(offlineOrder);
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "离线订单插入失败");
            }

            //提交订单
            Map<string, string> paramsMap = new Map<string, string>();

            paramsMap.Put("order_list", toJson);
            // Post returns without waiting. On success the offline record is deleted by order
            // number; on a server error or network failure it stays stored.
            HttpRequester.Post<BaseResult>(ApiClient.SYNC_ORDER, paramsMap,
                (res) => { 
                    if (res.IsSucceed())
                    {
                        //提交订单成功
                        dao.DeleteByNo(no);
                    }
                    else
                    {
                        LogHelper.Warn("同步订单失败：单号" + no + "，返回数据：" + JsonUtils.toJson(res));
                    }
                }, (err) => {
                    LogHelper.Warn("同步订单失败：单号" + no + "，可能是网络原因");
                });

            try
            {
                OrderEventBus.Get().NotifyForOrderFinish(copy);
            }
            catch (System.Exception e)
            {
                LogHelper.Warn("NotifyForOrderFinish异常：" + e.Message);
            }

            // Runs later on the TaskManager queue, after Go has returned. paramsMap is the map
            // posted above, so it still carries order_list when the member fields are added.
            TaskManager.Get().Enqueue(new SimpleTask(() =>
            {
                QtUtils.Get().reportTradeSuc(copy);
                //会员处理
                var member = copy.member;
                if (member != null && vipPayResultModel != null)
                {
                    paramsMap.Put("pay_info_json", JsonUtils.toJson(vipPayResultModel));
                    paramsMap.Put("appid", "YOUR_APP_ID");
                    paramsMap.Put("vip_no", member.vip_no);
                    try
                    {
                        var vipPayResultBaseResult = HttpRequester.PostSync<VipPayInfoResult>(
                            ApiClient.VIP_PAY_RESULT,
                            paramsMap, 10);
                        // On success, the member on the copy is updated before the ticket is
                        // rebuilt, so the printout shows the new bonus and wallet; any failure
                        // leaves the old values and printing continues.
                        if (vipPayResultBaseResult != null && vipPayResultBaseResult.IsSucceed())
                        {
                            //更新会员数据
                            var vipPayResult = vipPayResultBaseResult.result;
                            member.update_bonus = vipPayResult.update_bonus;
                            member.bonus = vipPayResult.vip.bonus;
                            member.wallet = vipPayResult.vip.wallet;
                            // Sums the absolute deduct_bonus of points payments and points
                            // redemptions; a total of 0 leaves consume_bonus as an empty string.
                            var consume_bonus = copy.pay_list.Where(pay =>
                                    pay.name.Equals("积分支付") ||
                                    pay.name.Equals("积分换购"))
                                .Sum(pay => Math.Abs(pay.deduct_bonus));
                            member.consume_bonus =
                                consume_bonus != 0 ? DecimalUtils.Format(consume_bonus) : "";
                        }
                    }
                    catch (System.Exception e)
                    {
                    }
                }

                // Runs before the ticket is formatted again, so the coupon bundle it sets is part
                // of the printed ticket.
                CheckCouponPromotion(copy);
                format = TicketFormatV2.Format(copy, Printer.getInnerPrinter());
                lastOrderModel = new LastOrderModel(copy.finish_time,
                    DecimalUtils.Format(copy.getTotalPrice()),
                    DecimalUtils.Format(change_price),
                    DecimalUtils.Format(discount_price),
                    copy.pro_list.Count + "", format);

                //v2.3.5 最近订单用于订单提示的功能,仅保存线上支付成功的订单数据
                Global.sLastOrderModel = lastOrderModel;


                //打印
                PrintManager.Get().PrintOrderTicket(copy);
            }));
            return false;
        }

        /// <summary>
        /// Builds a barcode for each promotion coupon and registers them all in one request. It
        /// then sets copy.coupon_bundle to the coupons in the server's reply, or to null if the
        /// request fails. With no coupons it returns early and leaves coupon_bundle unchanged.
        /// </summary>
        private void CheckCouponPromotion(Order copy)
        {
            var coupons = PromotionManager.get().getCoupon(copy);
            string noList = "";
            var coupon_bundle = new CouponBundle();
            var timeStamp = DateUtils.getTimeStamp();
            if (coupons == null || coupons.Count == 0) return;
            foreach (var cp in coupons)
            {
                var dbCoupon = new Coupon()
                {
                    id = cp.coupon_id,
                    price = cp.price,
                    name = cp.name
                };
                string s = "";
                if (!string.IsNullOrEmpty(dbCoupon.id))
                {
                    // A coupon with an id is a discount coupon, and its code is "1" followed by
                    // the id.
                    s = "1" + dbCoupon.id;
                    dbCoupon.type = "Discount coupon";
                }
                else
                {
                    // The cash amount is capped at 999 before converting it to fen.
                    if (dbCoupon.price > 999)
                    {
                        dbCoupon.price = 999;
                    }

                    dbCoupon.type = "现金券";
                    dbCoupon.price = DecimalUtils.parse2fen(dbCoupon.price);
                    // The amount in fen: for example, price 8 gives 800, formatted as "000800". The
                    // 999 cap keeps it to six digits.
                    s = "0" + string.Format("{0:D6}", DecimalUtils.ParseLong(dbCoupon.price + ""));
                }

                if (string.IsNullOrEmpty(dbCoupon.name))
                {
                    dbCoupon.name = dbCoupon.type;
                }

                // The timestamp goes up by one per coupon, so coupons in one order never share a
                // code. For example, a cash coupon of 8 becomes "0000800", then the timestamp,
                // then the check code.
                s += (timeStamp++) + "";
                var genCouponCheckCode = EncryptUtils.GenCouponCheckCode(s);
                s += genCouponCheckCode;
                dbCoupon.bar_code = s;
                noList += s + ",";
            }

            if (noList.Length > 0)
            {
                // Drops the trailing comma, leaving ids separated by commas.
                noList = noList.Substring(0, noList.Length - 1);
            }

            var paramsMap = new Map<string, string>()
            {
                {"noList", noList},
                {"appid", "YOUR_APP_ID"}
            };
            if (copy.member != null)
            {
                paramsMap.Put("vip_no", copy.member.vip_no);
            }

            ReportCouponResultV2 reportCouponNew =
                HttpRequester.PostSync<ReportCouponResultV2>(ApiClient.REGISTER_COUPON_V2, paramsMap, 10);
            // A null or failed response leaves copy.coupon_bundle null.
            if (reportCouponNew is null || reportCouponNew.result is null || !reportCouponNew.IsSucceed())
            {
                coupon_bundle = null;
            }
            else if (reportCouponNew.IsSucceed())
            {
                // The bundle holds only coupons from the server's reply; empty text fields in the
                // reply keep the new Coupon's defaults.
                var coupon_new_list = reportCouponNew.result.couponList;
                if (coupon_new_list != null)
                {
                    foreach (var coupon in coupon_new_list)
                    {
                        Coupon coup = new Coupon();
                        if (!string.IsNullOrEmpty(coupon.bottom_text))
                            coup.bottom_text = coupon.bottom_text;
                        if (!string.IsNullOrEmpty(coupon.no)) coup.bar_code = coupon.no;
                        if (!string.IsNullOrEmpty(coupon.name)) coup.name = coupon.name;
                        coup.qr_code_url = coupon.url;
                        coup.remark = coupon.remark;
                        coupon_bundle.couponList.Add(coup);
                    }
                }
            }

            copy.coupon_bundle = coupon_bundle;
        }
    }
}
