/*
 * Reports the product and promotion version ids held by this device to the server and applies what
 * changed since. When the server's product version differs and it lists patched products, the diff
 * is fetched, the new id committed, old products removed from ProPool by bar code and the new ones
 * put in; a proid of "-100" also reloads the multi-barcode map. Promotions are refreshed through
 * RefreshPromotionTask whenever the server's promotion id differs from the stored one.
 */
using System;
using weltator.module.product;
using weltator.module.runnable.task.result;

namespace weltator.module.runnable.task {
    using util;
    using net;
    using net.Result;
    using net.RestSharp;
    using weltator.net.result;
    using product.model;
    using database.dbhelper;
    public class QueryAndReportVerIdTask : BaseTask<QueryVerIdResult> {
        /// <summary>
        /// When true, a failed promotion refresh goes to Error; when false it is left for the next
        /// query.
        /// </summary>
        private bool mIsActive;

        public QueryAndReportVerIdTask(bool active = false) {
            mIsActive = active;
        }

        protected override QueryVerIdResult Go() {
            var promotionVerId = LocalData.Get("PROMOTION_VER_ID", "");
            // PRO_VER_ID_TEMP is written by LoadProListTask and by CommitVersionId; this task
            // moves only it forward, never PRO_VER_ID_LOCAL.
            var curProVerId = LocalData.Get("PRO_VER_ID_TEMP","");
            var reportParams = Map();
            // Ids not yet known are left out of the report.
            if (!string.IsNullOrEmpty(curProVerId)) reportParams.Put("pro_version_id", curProVerId);
            if (!string.IsNullOrEmpty(promotionVerId)) reportParams.Put("promotion_version_id", promotionVerId);
            var httpResult = HttpRequester.PostSync<QueryVerIdResult>(ApiClient.PRODUCT_VER_QUERY, reportParams);
            CheckResult(httpResult);


            var newProVerId = httpResult.latest_version_id;
            var newPromotionVerId = httpResult.promotion_version_id;
            var proUpdateTime = httpResult.pro_update_time;
            if (curProVerId != null //内存中的商品数据有效
                && !curProVerId.Equals(newProVerId) //版本不重复
                && httpResult.prolist != null) //服务端返回了需要更新的商品
            {
                // The changed products are fetched first: if that fails, the pool and the version stay
                // as they are and the next query tries again.
                var newProResult = new FetchDiffProListTask(curProVerId,newProVerId).Exec();  //使用其返回的商品信息刷新内存中的商品
                if (newProResult.IsSucceed) {
                    // The version is committed as soon as the diff succeeds, before the pool is
                    // patched.
                    CommitVersionId(newProVerId, "");
                    #region MyRegion
                    var shouldReloadMultiCode = false;
                    // Every listed product's bar code is deprecated first, so the Put calls below
                    // add the new copies to a pool without the old ones.
                    foreach (PatchPro pro in httpResult.prolist) {
                        if (pro.proid.NotEmpty() && pro.proid.Equals("-100"))
                        {
                            shouldReloadMultiCode = true;
                        }
                        var barCode = pro.bar_code;
                        if(!string.IsNullOrEmpty(barCode))ProPool.Get().Deprecate(barCode); //先将旧的商品从内存中删除
                    } 
                    // A failed relation load is logged and the products are still updated.
                    if (shouldReloadMultiCode)
                    {
                        try
                        {
                            var multiBarcodeMap = new LoadProListTask().loadMultiBarcodeProRelation();
                            ProPool.Get().ReplaceMultiCode(multiBarcodeMap);
                            LogHelper.Info("实时更新多品码："+ multiBarcodeMap?.Count);
                        }
                        catch (Exception e)
                        {
                            LogHelper.Error(e, "多品码加载失败");
                        }
                    }
                    var newPros= newProResult.Data;
                    if (newPros.pro_list != null) {
                        LogHelper.Info($"实时增量更新商品，商品版本号跨度：{curProVerId}~{newProVerId}，数量：{newPros.pro_list.Count}");
                        foreach (Product pro in newPros.pro_list)
                        {
                            ProPool.Get().Put(pro);
                        }
                    }
                    #endregion
                }
            }
            var localPromoVerId = LocalData.Get("PROMOTION_VER_ID", "");
            // Equal promotion ids end the task without a refresh; the server's reply is returned
            // either way.
            if (localPromoVerId != null && localPromoVerId.Equals(newPromotionVerId))return httpResult;
            var promotionResult = new RefreshPromotionTask().Exec();
            if (promotionResult.IsSucceed)
            {
                CommitVersionId("", newPromotionVerId);
            }
            else
            {
                if(mIsActive) Error("更新促销数据失败:" + promotionResult.ErrMsg);
            }
            return httpResult;
        }

        /// <summary>
        /// Stores and reports only the non-empty ids, so a caller passes an empty string for the
        /// one it leaves unchanged; CommitVersionId("", "8") touches only the promotion id. The
        /// report goes out with Post and its reply is not read here.
        /// </summary>
        private static void CommitVersionId(string newProVerId, string newPromotionVerId) {
            var reportParams = new ParamsMap();
            if (!string.IsNullOrEmpty(newProVerId))
            {
                reportParams.Put("pro_version_id", newProVerId);
                LocalData.Put("PRO_VER_ID_TEMP", newProVerId);
            };
            if (!string.IsNullOrEmpty(newPromotionVerId))
            {
                reportParams.Put("promotion_version_id", newPromotionVerId);
                LocalData.Put("PROMOTION_VER_ID", newPromotionVerId);
            };

            if (reportParams.Count > 0) HttpRequester.Post<QueryVerIdResult>(ApiClient.PRODUCT_VER_QUERY, reportParams);
        }
    }
}
