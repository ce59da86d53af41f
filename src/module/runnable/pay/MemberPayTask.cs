/*
 * Charges a member card for an order with one blocking request to the offline pay endpoint,
 * sending the price as a 2-decimal string with the card and order numbers, and returns the server
 * result after CheckResult has inspected it.
 */
using weltator.net;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.module.runnable.task;
using weltator.util;

namespace weltator.module.runnable.pay
{
    public class MemberPayTask : BaseTask<VipPayResult>
    {
        private string VipNo;
        private string OrderNo;
        private float Price;

        public MemberPayTask(string vipNo, string orderNo, float price)
        {
            VipNo = vipNo;
            OrderNo = orderNo;
            Price = price;
        }
        protected override VipPayResult Go()
        {
            ParamsMap param = Map("price", DecimalUtils.Trim2Str(Price, 2));
            param.Put("card_no", VipNo);
            param.Put("order_no", OrderNo);

            string url = ApiClient.OFF_LINE_PAY;
            VipPayResult result = HttpRequester.PostSync<VipPayResult>(url, param);
            CheckResult(result);
            return result;
        }
    }
}
