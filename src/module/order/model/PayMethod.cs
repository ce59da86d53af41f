/*
 * Represents one payment or discount entry on an order: its amount, state, and the payment, card
 * or bonus identifiers involved. The static factories set the name, set the type to "支付" (payment)
 * or "优惠" (discount), and stamp create_time with the local current time. Some factories also
 * generate a pay number through genPayNo. The is-predicates classify an entry only by comparing
 * name and type against exact literal strings, so the names set by the factories are what later
 * checks depend on. overlap and IsOnlinePay group entries by name into wider sets. copy makes a
 * new instance carrying a subset of the fields.
 */
using System;
using weltator.module.coupon;
using weltator.util;

namespace weltator.module.order.model
{

    /// <summary>
    /// 支付方式
    /// </summary>
    public class PayMethod
    {
        public bool is_face_pay = false;
        public bool is_barcode_pay = false;
        public string openid { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Default for instances built with the parameterless constructor; the factories overwrite
        /// it.
        /// </summary>
        public string type { get; set; } = "支付";
        public float price { get; set; }
        public float inputPrice { get; set; }
        /// <summary>
        /// True by default; newVoucherPaymethod and newBonusTradePayMethod set it to false, which
        /// keeps those entries out of IsOnlinePay.
        /// </summary>
        public bool paid { get; set; } = true;
        /// <summary>
        /// 收款（支付）时: NOTPAY:未支付, SUCCESS:已支付, FAIL:支付失败, CANCEL:已撤销
        /// 退款时: NOTPAY:未退款, SUCCESS:退款成功, FAIL:退款失败, ACCEPT:退款中, CLOSED:关闭退款
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 支付授权码，条码支付时有效
        /// </summary>
        public string auth_code { get; set; }
        /// <summary>
        /// 本地订单号
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 支付订单号，条码支付成功时有效
        /// </summary>
        public string pay_no { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string create_time { get; set; }
        /// <summary>
        /// 手续费退回多少
        /// </summary>
        public float fee_back_price { get; set; }
        /// <summary>
        /// 手续费比例
        /// </summary>
        public float fee { get; set; }
        public float deduct_bonus { get; set; }
        public int deduct_unit_num { get; set; }
        public string card_no { get; set; }
        public string code { get; set; }
        public string sn { get; set; }
        public string balance { get; set; }
        /// <summary>
        /// 优惠券折扣
        /// </summary>
        public string discount { get; set; }
        public bool is_coupon { get; set; }
        public bool is_auto { get; set; }

        /// <summary>
        /// The setter ignores the value, so Name always mirrors name and writes through Name are
        /// discarded; Type and UIPrice behave the same way.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { }
        }
        public string Type
        {
            get { return type; }
            set { }
        }

        public string UIPrice
        {
            // Formats the float price through DecimalUtils.Format for display.
            get { return DecimalUtils.Format(price); }
            set { }
        }

        /// <summary>
        /// Public field rather than a property; among the factories here, only
        /// newMeetPriceReducePayMethod sets it.
        /// </summary>
        public string promotion_id;

        /// <summary>
        /// Builds an entry of type "支付" with create_time taken from DateTime.Now.ToString(), which
        /// follows the current culture's date format.
        /// </summary>
        public PayMethod(string name, float price, float inputPrice = 0)
        {
            this.name = name;
            this.type = "支付";
            this.create_time = DateTime.Now.ToString();
            this.price = price;
            // An inputPrice of 0 means "same as price": PayMethod("现金支付", 20) gives inputPrice 20,
            // while PayMethod("现金支付", 20, 50) keeps 50.
            this.inputPrice = inputPrice == 0 ? price : inputPrice;
        }

        public PayMethod() { }

        /// <summary>
        /// 创建抹零支付
        /// </summary>
        public static PayMethod newCleanFractionPaymethod(float price,bool isAuto=false)
        {
            var paymethod = new PayMethod();
            paymethod.name = "抹零";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            paymethod.is_auto = isAuto;
            return paymethod;
        }

        /// <summary>
        /// 创建议价优惠支付方式
        /// </summary>
        public static PayMethod newNegotiatedPricePaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "议价优惠";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建优惠券支付方式
        /// </summary>
        public static PayMethod newCouponsPaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "优惠券";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// Builds a discount entry from a voucher: card_no holds the voucher number, and the price
        /// string is converted with DecimalUtils.Parse.
        /// </summary>
        public static PayMethod newVoucherPaymethod(Voucher voucher, string orderNo)
        {
            var paymethod = new PayMethod();
            paymethod.name = voucher.name;
            paymethod.type = "优惠";
            paymethod.card_no = voucher.no;
            // is_coupon makes overlap true for this entry, whatever its name; IsOnlinePay also
            // counts it, but only once paid is true.
            paymethod.is_coupon = true;
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = DecimalUtils.Parse(voucher.price);
            paymethod.order_no = orderNo;
            paymethod.paid = false;
            return paymethod;
        }

        /// <summary>
        /// 创建打折支付方式
        /// </summary>
        public static PayMethod newDiscountPaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "打折";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建好友会员价优惠支付方式
        /// </summary>
        public static PayMethod newFriendVipPricePaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "好友会员价优惠";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建赠送优惠支付方式
        /// </summary>
        public static PayMethod newGiftPaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "赠送";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建会员价优惠支付方式
        /// </summary>
        public static PayMethod newVipPricePaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "会员价优惠";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建积分换购支付
        /// </summary>
        public static PayMethod newBonusTradePayMethod(float trade_price, float trade_bonus, string no)
        {
            // pay_no is generated with an empty prefix, and the traded bonus is stored as a
            // positive deduct_bonus.
            return new PayMethod()
            {
                name = "积分换购",
                paid = false,
                type = "优惠",
                create_time = DateTime.Now.ToString(),
                price = trade_price,
                pay_no = genPayNo(""),
                order_no = no,
                deduct_bonus = trade_bonus,
            };
        }

        /// <summary>
        /// 创建促销支付
        /// </summary>
        public static PayMethod newPromotionPaymethod(float price)
        {
            // Routed through newDiscountPayMethod, so the price goes through DecimalUtils.Trim and
            // a pay_no is generated, as in the other promotion factories.
            return newDiscountPayMethod("促销优惠", price);
        }

        /// <summary>
        /// 创建会员挂账支付
        /// </summary>
        public static PayMethod newDebtPaymethod(float price)
        {
            var paymethod = new PayMethod();
            paymethod.name = "会员挂账";
            paymethod.type = "支付";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 创建积分支付
        /// </summary>
        public static PayMethod newBonusPayMethod(BonusPayOrder payOrder)
        {
            // Built through the public constructor with inputPrice 0, so inputPrice ends up equal
            // to the price after DecimalUtils.Trim.
            return new PayMethod("积分支付", DecimalUtils.Trim(payOrder.price, 2), 0)
            {
                card_no = payOrder.vip_no,
                pay_no = payOrder.no,
                paid = true,
                order_no = payOrder.biz_no,
                deduct_bonus = -DecimalUtils.Trim(payOrder.bonus, 2)
            };
        }

        /// <summary>
        /// 创建满件优惠
        /// </summary>
        public static PayMethod newMeetCountReducePayMethod(float price)
        {
            return newDiscountPayMethod("满件优惠", price);
        }

        /// <summary>
        /// 创建组合优惠
        /// </summary>
        public static PayMethod newComboReducePayMethod(float price)
        {
            return newDiscountPayMethod("组合优惠", price);
        }

        /// <summary>
        /// 创建特价组合优惠
        /// </summary>
        public static PayMethod newSpecialComboReducePayMethod(float price)
        {
            return newDiscountPayMethod("组合特价优惠", price);
        }

        /// <summary>
        /// 创建会员价优惠
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public static PayMethod NewProVipDiscountDatePayMethod(float price)
        {
            return newDiscountPayMethod("会员折扣优惠", price);
        }

        /// <summary>
        /// 创建满额优惠
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public static PayMethod newMeetPriceReducePayMethod(float price,string promotionId)
        {
            // Same as the other promotion factories, with the promotion id also recorded on the
            // entry.
            var paymethod= newDiscountPayMethod("满额优惠", price);
            paymethod.promotion_id = promotionId;
            return paymethod;
        }

        /// <summary>
        /// 创建积分抵扣
        /// </summary>
        public static PayMethod newBonusDeductPaymethod(float price,string card_no,float deduct_bonus,int deduct_unit_num)
        {
            var paymethod = new PayMethod();
            paymethod.name = "积分抵扣";
            paymethod.type = "优惠";
            paymethod.create_time = DateTime.Now.ToString();
            paymethod.card_no = card_no;
            // The card number becomes the pay-number prefix; a null card_no is treated as an empty
            // prefix by genPayNo.
            paymethod.pay_no = genPayNo(card_no);
            paymethod.deduct_bonus = deduct_bonus;
            paymethod.deduct_unit_num= deduct_unit_num;
            paymethod.price = price;
            return paymethod;
        }

        /// <summary>
        /// 是否为打折
        /// </summary>
        /// <returns></returns>
        public bool isDiscount()
        {
            // String.Equals(string) is an ordinal, case-sensitive comparison, so only the exact
            // literal name and type match; a null or empty name returns false before type is read.
            return !string.IsNullOrEmpty(name)
                && name.Equals("打折")
                && type.Equals("优惠");
        }
        public bool isGift()
        {
            return !string.IsNullOrEmpty(name)
                && name.Equals("赠送")
                && type.Equals("优惠");
        }

        /// <summary>
        /// 是否为会员价优惠
        /// </summary>
        /// <returns></returns>
        public bool isVipPriceDiscount()
        {
            return !string.IsNullOrEmpty(name)
                   && name.Equals("会员价优惠")
                   && type.Equals("优惠");
        }

        public bool isPromotionPay()
        {
            return !string.IsNullOrEmpty(name)
                   && name.Equals("促销优惠")
                   && type.Equals("优惠");
        }

        public bool isBonusTrade()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("积分换购")
                    && type.Equals("优惠");
        }
        public bool isBonusDeduct()
        {
            return !string.IsNullOrEmpty(name)
                  && name.Equals("积分抵扣")
                  && type.Equals("优惠");
        }

        /// <summary>
        /// 是否现金支付
        /// </summary>
        /// <returns></returns>
        public bool isCashPay()
        {
            // Payment-type predicates require type "支付", so an entry with the same name but type
            // "优惠" does not match.
            return !string.IsNullOrEmpty(name)
                    && name.Equals("现金支付")
                    && type.Equals("支付");
        }

        /// <summary>
        /// 是否余额支付
        /// </summary>
        /// <returns></returns>
        public bool isWallet()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("余额支付")
                    && type.Equals("支付");
        }

        /// <summary>
        /// 是否积分支付
        /// </summary>
        /// <returns></returns>
        public bool isBonusPay()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("积分支付")
                    && type.Equals("支付");
        }

        /// <summary>
        /// 是否刷脸支付
        /// </summary>
        /// <returns></returns>
        public bool isFacePay()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("刷脸支付")
                    && type.Equals("支付");
        }

        /// <summary>
        /// 是否微信支付
        /// </summary>
        /// <returns></returns>
        public bool isWeChatPay()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("微信支付")
                    && type.Equals("支付");
        }

        /// <summary>
        /// 是否支付宝支付
        /// </summary>
        /// <returns></returns>
        public bool isAlipayPay()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("支付宝支付")
                    && type.Equals("支付");
        }


        /// <summary>
        /// 是否购物卡
        /// </summary>
        /// <returns></returns>
        public bool isShoppingCard()
        {
            return !string.IsNullOrEmpty(name)
                    && name.Equals("购物卡")
                    && type.Equals("支付");
        }

        public bool isMeetCountReducePromotionPay()
        {
            // Same name-and-type test as the predicates above, with the empty check done by
            // TextUtils.isEmpty.
            return !TextUtils.isEmpty(name)
                && name.Equals("满件优惠")
                && type.Equals("优惠");
        }

        public bool isComboReducePromotionPay()
        {
            return !TextUtils.isEmpty(name)
                && name.Equals("组合优惠")
                && type.Equals("优惠");
        }

        public bool isSpecialComboReducePromotionPay()
        {
            return !TextUtils.isEmpty(name)
                && name.Equals("组合特价优惠")
                && type.Equals("优惠");
        }

        public bool isProVipDiscountDatePay()
        {
            return !TextUtils.isEmpty(name)
                && name.Equals("会员折扣优惠")
                && type.Equals("优惠");
        }

        public bool isMeetPriceReducePromotionPay()
        {
            return !TextUtils.isEmpty(name)
                && name.Equals("满额优惠")
                && type.Equals("优惠");
        }

        public bool isVipDiscountQuotaReduce()
        {
            return !TextUtils.isEmpty(name)
                && name.Equals("会员额度减免")
                && type.Equals("优惠");
        }

        /// <summary>
        /// Returns "P", then the prefix, then the local time as 18 digits (year through
        /// ten-thousandths of a second); prefix "123" gives "P123" plus those 18 digits. Two calls
        /// with the same prefix within the same ten-thousandth of a second return the same number.
        /// </summary>
        public static string genPayNo(string prefix = "")
        {
            if (prefix == null) prefix = "";
            return "P" + prefix + string.Format("{0:yyyyMMddHHmmssffff}", DateTime.Now);
        }

        /// <summary>
        /// Copies only the listed fields: openid, inputPrice, state, code, promotion_id,
        /// is_face_pay and is_barcode_pay keep their defaults in the copy, so inputPrice is 0 and
        /// promotion_id is null.
        /// </summary>
        public PayMethod copy()
        {
            return new PayMethod()
            {
                price = price,
                name = name,
                type = type,
                create_time = create_time,
                fee = fee,
                auth_code = auth_code,
                fee_back_price = fee_back_price,
                card_no = card_no,
                deduct_bonus = deduct_bonus,
                deduct_unit_num = deduct_unit_num,
                discount = discount,
                paid = paid,
                pay_no = pay_no,
                is_auto = is_auto,
                order_no = order_no,
                is_coupon = is_coupon,
                balance = balance,
                sn = sn,
            };
        }

        /// <summary>
        /// True for the listed payment names, or for any coupon entry regardless of its name; the
        /// type is not checked.
        /// </summary>
        public bool overlap()
        {
            return !string.IsNullOrEmpty(name)
                    && (name.Equals("微信支付")
                        || name.Equals("支付宝支付")
                        || name.Equals("余额支付")
                        || name.Equals("会员挂账")
                        || name.Equals("商米支付")
                        || name.Equals("购物卡")
                        || is_coupon);
        }

        /// <summary>
        /// Requires paid to be true first, so a voucher or bonus-trade entry created unpaid is not
        /// counted until paid is set; the type is not checked here either.
        /// </summary>
        public bool IsOnlinePay()
        {
            return !string.IsNullOrEmpty(name)
                && paid
                && (name.Equals("余额支付")
                    || name.Equals("会员挂账")
                    || name.Equals("存零")
                    || name.Equals("刷脸支付")
                    || name.Equals("购物卡")
                    || name.Equals("POS支付")
                    || name.Equals("银行POS支付")
                    || name.Equals("积分支付")
                    || is_coupon);
        }

        /// <summary>
        /// Shared builder for named discount entries. The price goes through DecimalUtils.Trim with
        /// 2, and each entry gets a pay_no without a prefix.
        /// </summary>
        public static PayMethod newDiscountPayMethod(string name, float price)
        {
            return new PayMethod()
            {
                name = name,
                type = "优惠",
                create_time = DateTime.Now.ToString(),
                price = DecimalUtils.Trim(price, 2),
                pay_no = genPayNo(),
            };
        }
    }
}
