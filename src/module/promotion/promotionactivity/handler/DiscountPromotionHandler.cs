/*
 * Concrete discount promotion that tags each discounted line with the 打折促销 source and this
 * promotion's id. A product entry's own discount, or a promotion-wide special price, can override
 * the rate. For a logged-in member, the discount is blocked while an earlier participation is
 * still inside the promotion's repeat window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    public class DiscountPromotionHandler : DiscountBasePromotionHandler
    {

        public DiscountPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        protected override void setDiscount(OrderPro product, float discount_rate)
        {
            // Guests are never checked. A logged-in member who may not join gets rate 1 and no
            // promotion id, yet setup still counts the line as done and reduces its limit.
            if (OrderManager.Get().GetOrder().isLogined())
            {
                Member member = OrderManager.Get().GetOrder().member;
                if (!IsAllowJoinActivity(member))
                {
                    product.SetDiscountRate(1f);
                    product.PromotionId = "";
                    return;
                }
            }
            product.SetDiscountRate(discount_rate, "打折促销");
            product.PromotionId = mPromotion.id;
        }

        protected override float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro)
        {
            //计算折扣率
            float all_pro_special_price = mPromotion.all_pro_special_price;
            string proNo = pro.ProId + pro.StyleId;
            // A product entry takes precedence, but its discount string is used only when it is
            // not empty; otherwise the incoming rate stays.
            if (map_result_pro.ContainsKey(proNo))
            {
                PromotionPro promotionPro = map_result_pro.Get(proNo);
                if (!string.IsNullOrEmpty(promotionPro.discount))
                {
                    discount = DecimalUtils.Trim(DecimalUtils.Trim(promotionPro.discount, 4), 5);
                }
            }
            else if (all_pro_special_price > 0 && pro.Price > 0)
            {
                // A special price becomes a rate against the line price, so 8 on a price of 10
                // gives 0.8; the price check above rules out division by zero.
                discount = DecimalUtils.Trim(all_pro_special_price / pro.Price, 5);
            }
            return discount;
        }

        //判断是否允许参加活动
        public bool IsAllowJoinActivity(Member member)
        {
            // Returns false when any record for this promotion has a window end of today or later.
            // The window is the finish date plus 10000 days for one, plus 7 for week and plus 30
            // for month; day and any other value use the finish date itself. An empty setting or
            // zero always allows joining.
            bool result = true;
            List<JoinActivityData> join_activity_data = member.join_activity_data;
            string set_activity_join_count = mPromotion.set_activity_join_count;
            if (!StringExtensions.IsEmpty(set_activity_join_count)
                    && !set_activity_join_count.Equals("zero") && join_activity_data.Count > 0)
            {
                DateTime current_date = DateTime.Today;
                foreach (JoinActivityData activityData in join_activity_data.Where(data => StringExtensions.NotEmpty(data.activity_id) && data.activity_id.Equals(mPromotion.id)))
                {
                    // Records without a parseable yyyy-MM-dd prefix are ignored.
                    if (activityData.finish_time == null || activityData.finish_time.Length < 10) continue;
                    string finishTime = activityData.finish_time.Substring(0, 10);
                    DateTime expireDate;
                    if (DateTime.TryParseExact(finishTime, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expireDate))
                    {
                        switch (set_activity_join_count)
                        {
                            case "one":
                                expireDate = expireDate.AddDays(10000);
                                break;
                            case "day":
                                break;
                            case "week":
                                expireDate = expireDate.AddDays(7);
                                break;
                            case "month":
                                expireDate = expireDate.AddDays(30);
                                break;
                        }
                        if (expireDate >= current_date)
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
    }
}
