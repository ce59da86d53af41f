/*
 * Finishes the non-cash parts of an order's payment: first deducts member bonus points through the
 * bonus API, then redeems each unpaid coupon on the order through the coupon API. Both steps mark
 * their PayMethod entries paid on success, so a later run skips what already went through.
 * Failures are reported via Error with the server's or a local message.
 */
using System.Collections.Generic;
using System.Linq;

using weltator.module.member.model;
using weltator.module.order.model;
using weltator.module.runnable.task;
using weltator.net;
using weltator.net.result;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.util;

namespace weltator.module.runnable.pay
{
    public class FinalPayTask : BaseTask<bool>
    {
        /// <summary>
        /// 订单
        /// </summary>
        private Order mOrder;
        /// <summary>
        /// 订单号
        /// </summary>
        private string mOrderNo;

        public System.Action<PayMethod> ActionOnAddPay { get; set; }

        /// <summary>
        /// The order number is read once here and sent with both the bonus and the coupon requests.
        /// </summary>
        public FinalPayTask(Order order)
        {
            mOrder = order;
            mOrderNo = mOrder.getNo();
        }

        protected override bool Go()
        {
            Order order = mOrder;

            // Bonus deduction runs first, then coupons are gathered and redeemed.
            deductBonus();
            List<PayMethod> listCoupon = new List<PayMethod>();
            // Only entries that are coupons, carry the coupon Type label and are not yet paid are
            // collected, so ones paid in an earlier run are left alone.
            foreach (PayMethod coupon in order.pay_list.Where(c =>
                    c.is_coupon && c.Type.Equals("优惠") && !c.paid))
            {
                if (IsEmpty(coupon.card_no)) Error("错误的优惠券号:" + coupon.name);
                //待核销优惠券
                listCoupon.Add(coupon);
            }

            if (listCoupon.Count > 0)
            {
                ConsumeCoupon(listCoupon);
            }

            return true;
        }

        /// <summary>
        /// 扣除会员积分（必须等待支付，出票之后扣除）
        /// </summary>
        private void deductBonus()
        {
            Order order = mOrder;
            PayMethod bonusPay = order.getBonusTradePay();
            // No bonus payment, or one already paid, means there is nothing to deduct.
            if (bonusPay == null || bonusPay.paid) return;
            Member member = order.member;
            if (member == null)
            {
                Error("抵抗积分需先登录会员");
            }
            string vipCard = member.getCardNo();
            float bonusNumber = bonusPay.deduct_bonus;
            float discountPrice = bonusPay.price;
            if (TextUtils.isEmpty(vipCard))
            {
                Error("会员号为空");
            }

            // The point count is sent negated, so deducting 200 points sends -200, together with
            // the money value those points cover.
            ParamsMap bonusParam = new ParamsMap()
            .Put("card_no", vipCard)
            .Put("bonus_price", discountPrice)
            .Put("bonus_num", -bonusNumber)
            .Put("order_no", mOrderNo);

            UpdateBonusResult bonusResult = HttpRequester.PostSync<UpdateBonusResult>(ApiClient.UPDATE_BONUS, bonusParam);
            if (bonusResult == null)
            {
                Error("会员积分抵扣失败");
            }

            if (bonusResult.IsSucceed())
            {
                bonusPay.paid = true;
                bonusPay.card_no = vipCard;
                // Marking the payment paid and storing the card number before recounting lets the
                // order's discount total include this bonus payment.
                order.recountDiscountPrice();
            }
            else
            {
                Error(bonusResult.getErrMsg());
            }
        }

        /// <summary>
        /// 核销优惠券
        /// </summary>
        private void ConsumeCoupon(List<PayMethod> listCoupon)
        {
            Map<string, string> paramMap = new Map<string, string>();
            // One map is reused: order_no stays fixed while no is replaced for each coupon, so
            // each request carries only the current coupon.
            paramMap.Put("order_no", mOrderNo, KeyAlreadyExistAction.REPLACE);
            foreach (var payMethod in listCoupon)
            {
                paramMap.Put("no", payMethod.card_no, KeyAlreadyExistAction.REPLACE);
                VerifyCouponResult result = HttpRequester.PostSync<VerifyCouponResult>(ApiClient.VERIFY_COUPON_BY_NO_CPT, paramMap);
                if (result == null || result.result == null)
                {
                    Error("优惠券核销失败：" + payMethod.name);
                }
                // Each coupon is redeemed by its own request, one after another in list order.
                if (!result.IsSucceed()) Error(result.getErrMsg());
                //修改为已支付
                payMethod.paid = true;
            }
        }
    }
}
