/*
 * Chooses and validates vouchers against an order. GetBestOne sorts the candidates by face value,
 * highest first, and returns the first one that isEnable accepts. isEnable runs its checks in
 * order: status, weekday, sharing with other 优惠 payments, stack limit, combo product, and the
 * threshold through CheckPriceAllow. It signals any failure by throwing, through err, an Exception
 * whose message states the reason. When a voucher passes, isEnable may lower voucher.price in
 * place to the amount that can actually be applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.coupon;
using weltator.module.order.model;
using weltator.util;


namespace weltator.util
{
    public static class CouponUtils
    {
        public static Voucher GetBestOne(List<Voucher> coupon_list, Order order)
        {
            try
            {
                // Sorts the caller's list in place. If the sort throws, it is only logged and the
                // list is scanned in its existing order.
                coupon_list.Sort((v1, v2) => DecimalUtils.Trim(v2.price, 2).CompareTo(DecimalUtils.Trim(v1.price, 2)));
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "Sort异常");
            }

            Voucher enableVoucher = null;
            string errorMsg = null;

            // Each rejection overwrites errorMsg, so the thrown exception carries the reason of
            // the last rejected voucher. An empty list throws without a reason.
            foreach (var voucher in coupon_list)
            {
                try
                {
                    if (isEnable(voucher, order))
                    {
                        enableVoucher = voucher;
                        break;
                    }
                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                }
            }

            if (enableVoucher != null)
            {
                return enableVoucher;
            }
            else
            {
                throw new Exception(TextUtils.isEmpty(errorMsg) ? "优惠券不可用" : "优惠券不可用：" + errorMsg);
            }
        }


        public static bool isEnable(Voucher voucher, Order order)
        {
            string status = voucher.status;
            // An empty status passes. Any value other than 未使用 rejects the voucher, with the
            // status in the message.
            if (!string.IsNullOrEmpty(status) && !status.Equals("未使用"))
            {
                err("该券" + status);
            }

            string week_days = voucher.week_days;
            if (!string.IsNullOrEmpty(week_days))
            {
                // DayOfWeek numbers Sunday as 0, so it is remapped to 7, giving Monday=1 through
                // Sunday=7. week_days is then matched by substring, so "135" or "1,3,5" allows
                // Monday, Wednesday and Friday.
                int weekDay = (int)DateTime.Now.DayOfWeek;
                weekDay = weekDay == 0 ? 7 : weekDay;
                if (!week_days.Contains(weekDay.ToString()))
                {
                    err("该券在当前时间不可用");
                }
            }

            // A voucher marked 否 is refused as soon as the order already has any 优惠 payment.
            bool isNotShared =
                !TextUtils.isEmpty(voucher.allow_other_discount) && voucher.allow_other_discount.Equals("否");
            foreach (PayMethod payMethod in order.pay_list.Where(payMethod => payMethod.type.Equals("优惠")))
            {
                if (isNotShared)
                {
                    err("该券不与它优惠共享");
                }
            }

            // When stack_num is 0 this check is skipped. Otherwise, existing 优惠 payments whose
            // card_no starts with SV or sv are counted. With stack_num 2 and two such payments
            // already present, the voucher is refused.
            if (voucher.stack_num != 0)
            {
                int usedNum = 0;
                foreach (PayMethod payMethod in order.pay_list)
                {
                    if (payMethod.type.Equals("优惠")
                        && (payMethod.card_no.StartsWith("SV") || payMethod.card_no.StartsWith("sv")))
                    {
                        usedNum++;
                    }
                }

                if (voucher.stack_num <= usedNum)
                {
                    err("该类型券最多可用" + voucher.stack_num + "张");
                }
            }

            // price sums the real prices of lines outside except_cate_id. With no exclusions it
            // stays 0 and is replaced by the unpaid amount below.
            float price = 0;
            float couponPrice = DecimalUtils.Parse(voucher.price);
            String except_cate_id = voucher.except_cate_id;
            if (!string.IsNullOrEmpty(except_cate_id))
            {
                foreach (var pro in order.pro_list)
                {
                    // Wrapping both sides in commas matches whole ids, so category 1 does not
                    // match inside 12.
                    if (!("," + except_cate_id + ",").Contains("," + pro.CateId + ","))
                    {
                        price += pro.GetRealPrice();
                    }
                }
            }

            String type = voucher.type;
            // For a 套餐券, the voucher's value becomes the original single price of the first combo
            // line whose ProId equals package_proid. If no such line exists, the voucher is
            // rejected.
            if (!string.IsNullOrEmpty(type) && type.Equals("套餐券"))
            {
                OrderPro comboPro = null;
                foreach (var pro in order.pro_list.Where(pro => pro.ProId.Equals(voucher.package_proid) && pro.IsCombo()))
                {
                    comboPro = pro;
                    couponPrice = comboPro.GetSingleOriginalPrice();
                    break;
                }

                if (comboPro == null)
                {
                    err("未找到套餐商品:" + voucher.name);
                }
            }

            price = DecimalUtils.Trim(price);
            var unpaidPrice = order.getUnpaidPrice();
            // A zero total and any total above the unpaid amount both fall back to the unpaid
            // amount. With 30 unpaid and 50 eligible, the cap is 30.
            if (price == 0 || price > unpaidPrice)
            {
                price = unpaidPrice;
            }

            // The threshold check runs after the cap is computed and can still throw.
            CheckPriceAllow(voucher, order);
            // A voucher worth more than the cap is cut down in place. A 20 voucher with 15
            // applicable becomes "15".
            if (couponPrice > price)
            {
                voucher.price = DecimalUtils.Trim2Str(price);
            }

            return true;
        }

        /// <summary>
        /// Sums the real prices of the lines the voucher may apply to, and throws when that sum is
        /// below voucher.limit. An unparsable limit counts as 0.
        /// </summary>
        public static void CheckPriceAllow(Voucher voucher, Order order)
        {
            float totalPrice = 0;
            float minRange = DecimalUtils.Parse(voucher.limit);
            String allow_other_discount = voucher.allow_other_discount;
            // Here any set value other than 是 blocks sharing, which is broader than isEnable's
            // test for exactly 否. Such vouchers skip discounted, gift and promotion-reduced lines.
            bool isNotShared = !string.IsNullOrEmpty(allow_other_discount) && !allow_other_discount.Equals("是");
            var range_except_categorys = voucher.range_except_categorys;
            var range_except_pros = voucher.range_except_pros;
            if (!string.IsNullOrEmpty(range_except_categorys))
            {
                range_except_categorys = "," + range_except_categorys + ",";
            }

            if (!string.IsNullOrEmpty(range_except_pros))
            {
                range_except_pros = "," + range_except_pros + ",";
            }

            string permit_pro_ids = "";
            string permit_cate_ids = "";
            String range_type = voucher.range_type;
            String range_list = voucher.range_list;
            // A range_type containing 分类 limits the sum to the listed categories, and one
            // containing 商品 limits it to the listed products. If either field is empty, no
            // whitelist applies.
            if (!TextUtils.isEmpty(range_type) && !TextUtils.isEmpty(range_list))
            {
                range_list = "," + range_list + ",";
                if (range_type.Contains("分类"))
                {
                    permit_cate_ids = range_list;
                }
                else if (range_type.Contains("商品"))
                {
                    permit_pro_ids = range_list;
                }
            }

            // A line counts only if it passes every filter in turn: sharing, excluded categories,
            // excluded products, then the whitelist.
            foreach (OrderPro pro in order.pro_list)
            {
                if (isNotShared && (pro.IsDiscounted() || pro.IsGift || pro.HasReduceOfPromotion()))
                {
                    continue;
                }

                string cate_id_temp = "," + pro.CateId + ",";
                string pro_id_temp = "," + pro.ProId + ",";
                if (!TextUtils.isEmpty(range_except_categorys)
                    && range_except_categorys.Contains(cate_id_temp))
                {
                    continue;
                }

                if (!TextUtils.isEmpty(range_except_pros)
                    && range_except_pros.Contains(pro_id_temp))
                {
                    continue;
                }

                if (!TextUtils.isEmpty(permit_cate_ids)
                    && !permit_cate_ids.Contains(cate_id_temp))
                {
                    continue;
                }

                if (!TextUtils.isEmpty(permit_pro_ids)
                    && !permit_pro_ids.Contains(pro_id_temp))
                {
                    continue;
                }

                totalPrice += pro.GetRealPrice();
            }

            if (totalPrice < minRange)
            {
                err("不满足优惠门槛" + minRange + "元");
            }
        }

        /// <summary>
        /// Every rule failure goes through here, so callers read the reason from the exception
        /// message.
        /// </summary>
        private static void err(String errMsg)
        {
            throw new Exception(errMsg);
        }
    }
}
