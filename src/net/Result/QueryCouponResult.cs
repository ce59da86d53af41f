/*
 * Carries a single Voucher in result.
 */
using weltator.module.coupon;

namespace weltator.net.Result
{
    public class QueryCouponResult : BaseResult
    {
            public Voucher result { get; set; }
    }
}
