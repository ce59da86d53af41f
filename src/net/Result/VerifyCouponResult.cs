/*
 * Result here resolves to the paged Result class declared with ProListResult in the same
 * namespace.
 */
using weltator.module.coupon;

namespace weltator.net.Result
{
    public class VerifyCouponResult : BaseResult
    {
        public Result result { get; set; }
    }
}
