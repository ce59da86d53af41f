/*
 * Carries the member's Voucher list in result.
 */
using weltator.module.coupon;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class QueryMemberCouponResult:BaseResult
    {
        public List<Voucher> result { get; set; }
    }
}
