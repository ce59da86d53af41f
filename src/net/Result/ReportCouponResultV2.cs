/*
 * Returned coupons sit at result.couponList; each Coup holds display text, a link, its ticket
 * footer text and a number.
 */
using weltator.net.Result;
using System.Collections.Generic;

namespace weltator.net.result
{
    public class ReportCouponResultV2:BaseResult
    {
        public Result result { get; set; }
        public class Result
        {
            public List<Coup> couponList { get; set; }
        }
        public class Coup
        {
            public string remark { get; set; }
            public string name { get; set; }
            public string url { get; set; }
            /// <summary>
            /// 小票打印字段
            /// </summary>
            public string bottom_text { get; set; }
            /// <summary>
            /// 编号
            /// </summary>
            public string no { get; set; }
        }
    }
}
