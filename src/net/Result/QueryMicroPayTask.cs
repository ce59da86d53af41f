/*
 * Polls the offline query endpoint for a scanned-code payment until it succeeds, fails, runs out
 * of tries or is released. Each network failure or NEED_QUERY reply reports progress to the
 * listener, waits 3 seconds and counts as one try. A success becomes a paid PayMethod, and a
 * failure raises the server message through Error.
 */
using weltator.module.order.model;
using weltator.module.runnable.task;
using System;
using weltator.util;
using weltator.net.RestSharp;

namespace weltator.net.result
{
    public class QueryMicroPayTask : BaseTask<PayMethod>
    {
        String mPayNo;
        /// <summary>
        /// At 3 seconds per retry, 100 tries means a wait of at least 300 seconds, plus the time
        /// the requests take.
        /// </summary>
        const int MAX_TRY_COUNT = 100;
        /// <summary>
        /// Set by Release and checked only at the top of each loop, so a request or sleep already
        /// running finishes first.
        /// </summary>
        bool mReleased;
        System.Action<int, string> mActionQuery;
        /// <summary>
        /// The listener receives the current try count and a message to show, before each wait.
        /// </summary>
        public void setListener(System.Action<int, string> action)
        {
            mActionQuery = action;
        }
        public QueryMicroPayTask(String payNo)
        {
            mPayNo = payNo;
        }
        protected override PayMethod Go()
        {
            String payNo = mPayNo;
            if (IsEmpty(payNo)) Error("支付单号不能为空", "1");
            LogHelper.Info("开始查单，支付单号" + payNo);
            ParamsMap paramsMap = Map();
            paramsMap.Put("pay_no", payNo);
            int tryCount = 0;
            while (!mReleased && tryCount < MAX_TRY_COUNT)
            {
                MicroPayResult aliResult = null;
                try
                {
                    // An exception is logged and treated like a null response, so a network error
                    // costs one try instead of ending the query.
                    aliResult = HttpRequester.PostSync<MicroPayResult>(ApiClient.OFF_LINE_QUERY, paramsMap, 10);
                }
                catch (Exception e)
                {
                    LogHelper.Warn("查单异常，继续查单：" + payNo, e);
                }
                if (aliResult == null)
                {
                    String msg = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    LogHelper.Info("刷码支付查单(网络异常情况)，单号" + payNo);
                    mActionQuery?.Invoke(tryCount, msg);
                    Sleep(3000);
                    ++tryCount;
                }
                else if (!aliResult.IsSucceed())
                {
                    if (aliResult.NeedQuery())
                    {
                        mActionQuery?.Invoke(tryCount, "请不要关闭窗口，用户正在支付中...");
                        Sleep(3000);
                        ++tryCount;
                        continue;
                    }
                    else if (!aliResult.IsSucceed())
                    {
                        // Any code other than "0" or NEED_QUERY ends the query; an empty errmsg is
                        // replaced by a generic failure text.
                        String errorMsg = aliResult.errmsg;
                        if (IsEmpty(errorMsg)) errorMsg = "支付失败，未知的异常";
                        LogHelper.Info("查单失败：" + errorMsg + "，支付单号" + payNo);
                        Error(errorMsg, "1");
                    }
                }
                if (aliResult == null) continue;

                // 查单成功
                var pay_method = new weltator.module.order.model.PayMethod();
                var fee_info = aliResult.fee_info;
                if (fee_info != null)
                {
                    // The fee is parsed once and assigned to both fee and fee_back_price.
                    pay_method.fee = pay_method.fee_back_price = fee_info.fee.Parse();
                }
                // An empty price leaves PayMethod.price at its default.
                if (!string.IsNullOrEmpty(aliResult.price))
                    pay_method.price = aliResult.price.Trim(2);
                pay_method.name = aliResult.pay_method;
                pay_method.pay_no = aliResult.pay_no;
                pay_method.openid = aliResult.openid;
                pay_method.paid = true;
                LogHelper.Info(string.Format("刷码查单成功{0}，单号{1}，金额：{2} ", pay_method.name, payNo, pay_method.price));
                return pay_method;
            }
            // Reached both after Release and after MAX_TRY_COUNT tries, and both cases report the
            // same cancel message.
            LogHelper.Info("刷码查单取消，单号" + payNo);
            Error("取消查单", "1");
            return null;
        }
        public void Release()
        {
            mReleased = true;
        }
    }
}
