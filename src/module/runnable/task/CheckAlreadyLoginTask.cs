/*
 * Asks the server whether a staff member is already logged in at a shop. It posts the staff
 * number, shop id and device serial number with a timeout of 10. Empty inputs fail the task,
 * because those checks run before the try. Any failure of the request or of CheckResult is caught
 * instead and turned into a result whose login_status is 2.
 */
using System;
using weltator.module.runnable.task.result;
using weltator.net;
using weltator.net.RestSharp;
using weltator.net.result;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class CheckAlreadyLoginTask : BaseTask<CheckAlreadyLoginResult>
    {
        private string mShopId;
        private string mStaffNo;

        public CheckAlreadyLoginTask(string shopId, string staffNo)
        {
            mShopId = shopId;
            mStaffNo = staffNo;
        }

        protected override CheckAlreadyLoginResult Go()
        {
            if (this.IsEmpty(mShopId)) Error("店铺编号不能为空");
            if (this.IsEmpty(mStaffNo)) Error("手机或员工编号不能为空");
            var param = this.Map("staff_no", mStaffNo)
                .Put("shop_id", mShopId)
                .Put("cash_sn", DeviceUtils.getSN())
                ;
            try
            {
                CheckAlreadyLoginResult result = HttpRequester.PostSync<CheckAlreadyLoginResult>(ApiClient.CHECK_ALREADY_LOGIN, param, 10);
                this.CheckResult(result);
                return result;
            }
            catch (Exception e)
            {
                // A failed server check also lands here, so callers see login_status 2 rather than
                // a failed TaskResult.
                return new CheckAlreadyLoginResult()
                {
                    return_data = new CheckAlreadyLoginResult.Result()
                    {
                        login_status = 2
                    }
                };
            }
        }
    }
}
