/*
 * Carries a list of Voucher objects in result.
 */
using weltator.module.coupon;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class QueryCouponListResult : BaseResult        
    {
        public List<Voucher> result { get; set; }
    }
}
