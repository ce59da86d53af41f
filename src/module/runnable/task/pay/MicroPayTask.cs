/*
 * Charges a customer's scanned payment code for an order and returns the resulting PayMethod. Go
 * keeps posting the pay request once a second while no reply comes back, up to 300 tries, until it
 * succeeds, fails outright, or the server asks for a status query, at which point LoopQuery hands
 * off to a QueryMicroPayTask. Release stops both loops, and the listener gets the attempt count
 * and a hint for display.
 */
using System;

using weltator.net;
using weltator.net.RestSharp;
using weltator.module.order.model;
using weltator.module.runnable.task.result;
using weltator.util;

namespace weltator.module.runnable.task.pay
{
    public class MicroPayTask : BaseTask<PayMethod>
    {
        /// <summary>
        /// At about one second per failed try, 300 tries wait roughly five minutes before the task
        /// reports cancellation.
        /// </summary>
        private const int MAX_TRY_COUNT = 300;

        private readonly string mOrderNo;
        private bool mReleased;

        private Action<int, string> mActionQuery;

        /// <summary>
        /// Public so MicroPayWrapperTask can lower it after redeeming a coupon before this task
        /// runs.
        /// </summary>
        public float mPrice;

        private string mAuthCode;

        private net.result.QueryMicroPayTask mTaskQuery;

        private int mTryCount = 0;

        public void setListener(Action<int, string> action)
        {
            mActionQuery = action;
        }

        public MicroPayTask(float price, string authCode, string orderNo)
        {
            mPrice = price;
            mAuthCode = authCode.Trim();
            mOrderNo = orderNo;
        }

        protected override PayMethod Go()
        {
            string authCode = mAuthCode;
            //刷码结果轮询查询
            
            if (IsEmpty(authCode)) Error("付款码不能为空");
            if (mPrice <= 0) Error("错误的金额:" + DecimalUtils.Format(mPrice));

            LogHelper.Info(string.Format("开始刷码支付，单号{0}，金额：{1} ，付款码：{2}", mOrderNo, mPrice, authCode));
            

            ParamsMap param = Map();
            param.Put("auth_code", authCode);
            param.Put("no", mOrderNo);
            param.Put("price", DecimalUtils.Trim2Str(mPrice, 2));


            mTryCount = 0;
            while (!mReleased && mTryCount < MAX_TRY_COUNT)
            {
                net.result.MicroPayResult payResult = null;
                try
                {
                    payResult = HttpRequester.PostSync<net.result.MicroPayResult>(ApiClient.OFF_LINE_PAY, param);
                }
                catch (Exception e)
                {
                    LogHelper.Warn("发起支付失败，走查单：" + mOrderNo, e);
                }
                // A null result covers both a thrown exception and an empty response; the same
                // request is sent again after a one-second pause.
                if (payResult == null)
                {
                    LogHelper.Info(string.Format("刷码支付轮询({0})，单号{1}，金额：{2} ，付款码：{3}", "网络异常情况", mOrderNo, mPrice, authCode));
                    mActionQuery?.Invoke(mTryCount, "请不要关闭窗口，检查网络并在该界面等待支付结果");
                    Sleep(1000);
                    mTryCount += 1;
                    continue;
                }
                if (!payResult.IsSucceed())
                {
                    // The server has started the payment but not finished it; the pause is 400 ms
                    // for tries 2 to 5 and 1000 ms otherwise, then the outcome comes from
                    // LoopQuery.
                    if (payResult.NeedQuery())
                    {
                        mActionQuery?.Invoke(mTryCount, "用户正在支付...");
                        Sleep(mTryCount > 1 && mTryCount < 6 ? 400 : 1000);
                        return LoopQuery(payResult.pay_no);
                    }

                    string hint = payResult.errmsg;
                    if (IsEmpty(hint)) hint = "支付失败，未知的异常";
                    LogHelper.Info(string.Format("刷码支付失败：{0}，单号{1}，金额：{2} ，付款码：{3}", hint, mOrderNo, mPrice, authCode));
                    Error(hint);
                }

                PayMethod pay = new PayMethod { auth_code = authCode };

                net.result.FeeInfo feeInfo = payResult.fee_info;
                if (feeInfo != null)
                {
                    pay.fee = pay.fee_back_price = DecimalUtils.Parse(feeInfo.fee);
                }
                // pay.price is set only when the server returns a price.
                if (!string.IsNullOrEmpty(payResult.price)) pay.price = DecimalUtils.Trim(payResult.price, 2);

                pay.name = payResult.pay_method;
                pay.pay_no = payResult.pay_no;
                pay.openid = payResult.openid;

                pay.paid = true;

                LogHelper.Info(string.Format("刷码支付成功{0}，单号{1}，金额：{2} ，付款码：{3}", pay.name, mOrderNo, mPrice, authCode));

                return pay;
            }

            // Reached when Release has set the flag or all tries passed without a reply.
            LogHelper.Info(string.Format("刷码支付取消，单号{0}，金额：{1} ，付款码：{2}", mOrderNo, mPrice, authCode));
            Error("取消支付");
            return null;
        }

        private PayMethod LoopQuery(string payNo)
        {
            // An earlier query task is released first so an older query does not keep running
            // alongside the new one.
            mTaskQuery?.Release();

            mTaskQuery = new net.result.QueryMicroPayTask(payNo);

            // Query progress continues the pay attempt count: query step i is reported as i +
            // mTryCount + 1, e.g. step 0 after three tries is reported as 4.
            mTaskQuery.setListener((int i, string s) => mActionQuery?.Invoke(i + mTryCount + 1, s));

            TaskResult<PayMethod> taskResult = mTaskQuery.Exec();
            if (!taskResult.IsSucceed)
            {
                Error(taskResult.ErrMsg);
            }
            PayMethod payMethod = taskResult.Data;
            // The auth code is copied onto the queried result so it matches what a direct success
            // returns.
            payMethod.auth_code = mAuthCode;
            return payMethod;
        }

        /// <summary>
        /// Sets the flag and releases a running query. A request already in progress is not
        /// interrupted; each loop stops at its next check.
        /// </summary>
        public void Release()
        {
            mReleased = true;
            mTaskQuery?.Release();
        }
    }
}
