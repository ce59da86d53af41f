/*
 * Runs a scanned-code payment, first trying to redeem the buyer's best coupon when a buyer id is
 * given. The best voucher is looked up, redeemed against the order, shown on screen and passed to
 * ActionVerifyCoupon, and its value is subtracted from the wrapped MicroPayTask's price before
 * that task runs. Any problem in the coupon step is logged and the payment goes ahead at the price
 * left unchanged.
 */
using System;
using weltator.dorvovik;
using weltator.net;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.module.order.model;
using weltator.module.runnable.task.result;
using weltator.view;
using weltator.util;

namespace weltator.module.runnable.task.pay
{
    public class MicroPayWrapperTask : BaseTask<PayMethod>
    {
        private readonly MicroPayTask mMicroPayTask;
        private Order mOrder;
        private string mBuyerId;
        public Action<PayMethod> ActionVerifyCoupon;
        public MicroPayWrapperTask(Order order, string buyerId, MicroPayTask payTask)
        {
            mMicroPayTask = payTask;
            mBuyerId = buyerId;
            mOrder = order;
        }

        protected override PayMethod Go()
        {
            string aliUserId = mBuyerId;
            string orderNo = mOrder.getNo();
            // Read before the coupon step; any new price is computed from this value.
            float price = mMicroPayTask.mPrice;
            if (!string.IsNullOrEmpty(aliUserId))
            {
                try
                {
                    //优惠券
                    ParamsMap paramCoupon = Map("ali_user_id", aliUserId).Put("order_no", orderNo);
                    var listCoupon = HttpRequester.PostSync<QueryCouponListResult>(ApiClient.QUERY_COUPON, paramCoupon);
                    if (!listCoupon.IsSucceed()) Error(listCoupon.getErrMsg());

                    if (listCoupon.result?.Count > 0)
                    {
                        var voucher = CouponUtils.GetBestOne(listCoupon.result, mOrder);
                        PayMethod payMethod = PayMethod.newVoucherPaymethod(voucher, orderNo);

                        //是否支付过这个支付
                        var hasPayCoupon = false;
                        foreach (var pay in mOrder.pay_list)
                        {
                            // A voucher already on the order as a coupon payment is not redeemed
                            // again; the throw lands in the catch below and payment continues.
                            if (pay.is_coupon && pay.card_no.Equals(voucher.no))
                            {
                                hasPayCoupon = true;
                                break;
                            };

                        }
                        if (hasPayCoupon)
                        {
                            throw new Exception("优惠券已事先扫码：" + payMethod.name);
                        }

                        var discountValue = payMethod.price;

                        // Redemption happens only when the amount due is at least the voucher
                        // value, both cut to 2 decimals; e.g. 20 due with a 25 voucher skips
                        // redemption and charges 20.
                        if (DecimalUtils.Trim2decimal(price, 2) >= DecimalUtils.Trim2decimal(discountValue, 2))  //门槛不够无法核销，但是还要继续支付
                        {
                            // total_fee is the order total converted to fen, not the amount being
                            // charged now.
                            paramCoupon.Put("no", payMethod.card_no)
                                .Put("total_fee", DecimalUtils.parse2fen(mOrder.getTotalPrice())) //不同步后台会员卡降级
                                .Put("pay_method", "支付宝支付")
                                .Put("trade_no", orderNo)
                                ;

                            var verifyResult = HttpRequester.PostSync<VerifyCouponResult>(ApiClient.VERIFY_COUPON_BY_NO_CPT, paramCoupon);
                            if (verifyResult.IsSucceed())
                            {
                                payMethod.paid = true;
                                // If the order is now fully paid, the face-pay flow is cancelled.
                                if (mOrder.isPayup())
                                {
                                    QtUtils.Get().cancelFacePay();
                                }
                                TaskManager.RunOnUiThread(() =>
                                {
                                    Toast.Success("已为顾客自动核销一张优惠券：" + payMethod.name);
                                    QtUtils.Get().toast("已核销惠券：" + payMethod.name + ",优惠：" + DecimalUtils.Format(payMethod.price));
                                });

                                ActionVerifyCoupon?.Invoke(payMethod);
                                // E.g. 50 due with a 10 voucher leaves 40 for the code payment.
                                mMicroPayTask.mPrice = DecimalUtils.Trim(price - discountValue, 2);
                            }
                            else
                            {
                                throw new Exception(verifyResult.getErrMsg());
                            }
                        }
                        // A voucher equal to the amount due brings the price to 0, and the task
                        // returns null without charging the code.
                        if (mMicroPayTask.mPrice == 0)
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Warn("自动核销优惠券失败", e);
                }

            }

            // The wrapped task's data and error message are passed through.
            var task = mMicroPayTask.Exec();
            if (!task.IsSucceed)
            {
                Error(task.ErrMsg);
            }
            return task.Data;
        }


        /// <summary>
        /// Only the wrapped task is released; a coupon request already running is not stopped.
        /// </summary>
        public void Release()
        {
            mMicroPayTask.Release();
        }
    }
}
