using weltator.module.order.model;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 特价活动: listed products sell at their special_price, or all products at
    /// all_pro_special_price. The price becomes a rate on the line, tagged "特价促销".
    /// </summary>
    public class SpecialPricePromotionHandler : DiscountBasePromotionHandler
    {
        public SpecialPricePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        protected override void setDiscount(OrderPro product, float discount_rate)
        {
            setDiscount(product, discount_rate, "特价促销");
        }

        /// <summary>
        /// Example: special price 8 at price 10 gives 0.8. A special price at or above the price
        /// gives a rate of 1 or more, and the base skips the line.
        /// </summary>
        protected override float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro)
        {
            if (pro.Price <= 0) return discount;
            PromotionPro promotionPro = map_result_pro.Get(pro.ProId + pro.StyleId);
            float special_price = promotionPro != null ? promotionPro.special_price : mPromotion.all_pro_special_price;
            return special_price > 0 ? DecimalUtils.Trim(special_price / pro.Price, 5) : discount;
        }
    }
}
