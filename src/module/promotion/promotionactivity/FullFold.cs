/*
 * Holds a count, an amount and a rate as floats; the setters store values as given, while the
 * getters pass count and amount through DecimalUtils.Trim with 2 places and the rate with 4.
 */
using weltator.util;

namespace weltator.module.promotion.promotionactivity
{
    public class FullFold
    {
        public float count { get; set; }

        public float amount { get; set; }

        public float rate { get; set; }

        public void setCount(float count)
        {
            this.count = count;
        }

        public float getCount()
        {
            return DecimalUtils.Trim(count, 2);
        }

        public float getAmount()
        {
            return DecimalUtils.Trim(amount, 2);
        }

        public void setDiscountRate(float discountRate)
        {
            rate = discountRate;
        }

        public float getValue()
        {
            return DecimalUtils.Trim(rate, 4);
        }
    }
}
