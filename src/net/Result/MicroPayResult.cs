/*
 * Holds the fields QueryMicroPayTask reads to build a paid PayMethod; the task copies FeeInfo.fee
 * into both fee amounts and does not read FeeInfo.fee_back_price.
 */
using weltator.net.Result;

namespace weltator.net.result
{
    public class MicroPayResult : BaseResult
    {
        public FeeInfo fee_info { get; set; }
        public string pay_no { get; set; }
        public string pay_method { get; set; }
        public string price { get; set; }
        public string openid { get; set; }
        public string discount_price { get; set; }
    }
    public class FeeInfo
    {
        public string fee { get; set; }
        public string fee_back_price { get; set; }
    }
}
