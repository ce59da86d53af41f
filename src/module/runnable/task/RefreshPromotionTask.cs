/*
 * Downloads the marketing activity list and the promotion plan list from the server, installs each
 * into its local holder, then confirms the received plan numbers back to the server. The two
 * fetches are independent: a failure in one does not skip the other, and their messages are joined
 * into one hint that is reported through Error at the end.
 */
using System.Collections.Generic;

using weltator.net;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.module.order.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.promotion.promotionplan;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class RefreshPromotionTask : BaseTask<bool>
    {
        /// <summary>
        /// 是否刷新促销计划
        /// </summary>
        private bool mRefreshPromotionPlan = true;

        /// <summary>
        /// 是否刷新营销活动列表
        /// </summary>
        private bool mRefreshPromotion = true;

        protected override bool Go()
        {
            bool succeed = true;
            string hint = "";

            // The same empty map serves both requests and is cleared again before the plan
            // request.
            util.Map<string, string> paramsMap = new util.Map<string, string>();
            if (mRefreshPromotion)
            {
                PromotionListResult promotionListResult = HttpRequester.PostSync<PromotionListResult>(ApiClient.GET_ACTIVITY_LIST, paramsMap);
                if (promotionListResult == null)
                {
                    hint = "加载营销活动失败";
                    succeed = false;
                }
                else if (!promotionListResult.IsSucceed())
                {
                    succeed = false;
                    hint = promotionListResult.errmsg;
                }
                else
                {
                    PromotionManager.get().set(promotionListResult);
                }
            }


            if (mRefreshPromotionPlan)
            {
                paramsMap.Clear();
                PromotionPlanListResult promotionPlanListResult = HttpRequester.PostSync<PromotionPlanListResult>(ApiClient.GET_PROMOTION_PLAN, paramsMap);
                if (promotionPlanListResult == null)
                {
                    // The hint is appended to, so two failures give both messages run together
                    // with no separator.
                    hint += "加载促销计划失败";
                    succeed = false;
                }
                else if (!promotionPlanListResult.IsSucceed())
                {
                    succeed = false;
                    hint += promotionPlanListResult.errmsg;
                }
                else
                {
                    List<PromotionPlan> promotionList = promotionPlanListResult.list;
                    if (promotionList != null)
                    {
                        // replace updates both the cache and the stored copy before the
                        // acknowledgement is sent.
                        PromotionUtils.get().replace(promotionList);
                        Map<string, string> paramMap = new Map<string, string>();
                        paramMap.Put("type", "salePromotion", KeyAlreadyExistAction.REPLACE);
                        string nos = "";
                        foreach (PromotionPlan promotion in promotionList)
                        {
                            // Each number gets a leading comma that is cut off below, e.g. plans A
                            // and B give ",A,B" and then "A,B"; with no plans the no key is not
                            // sent at all.
                            nos += "," + promotion.no;
                        }
                        if (nos.Length > 1) paramMap.Put("no", nos.Substring(1), KeyAlreadyExistAction.REPLACE);
                        // The acknowledgement goes through Post rather than PostSync and its
                        // result is not read.
                        HttpRequester.Post<BaseResult>(ApiClient.SUCCESS_CALLBACK, paramMap);
                    }
                    else
                    {
                        ErrorRecorder.Get().Commit("促销计划更新 promotion_list is null");
                    }
                }
            }

            if (!succeed) Error(hint, "1");
            return false;
        }
    }
}
