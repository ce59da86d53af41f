using System.Collections.Generic;
using weltator.module.coupon;

namespace weltator.module.order.model
{
    /// <summary>
    /// 满额返券: the coupons the server issued for a finished order, printed after the receipt.
    /// </summary>
    public class CouponBundle
    {
        public List<Coupon> couponList { get; set; } = new List<Coupon>();
    }
}
