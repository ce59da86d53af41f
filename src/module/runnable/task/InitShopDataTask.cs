/*
 * Fetches a shop's information, then refreshes promotions and caches the category list in
 * LocalData. The shop result is returned only when all three steps pass CheckResult. LoginTask
 * runs it right after login with the first shop's id.
 */
using weltator.module.runnable.task.result;

namespace weltator.module.runnable.task 
{
    public class InitShopDataTask : BaseTask<net.Result.GetShopInfoResult>
    {
        public string ShopId { get; }
        /// <summary>
        /// Leaves ShopId null, so Go stops at the empty-id check.
        /// </summary>
        public InitShopDataTask()
        {

        } 

        public InitShopDataTask(string shopId)
        {
            this.ShopId = shopId;
        }

        protected override net.Result.GetShopInfoResult Go()
        {
            if (IsEmpty(ShopId)) Error("店铺id不能为空", "1");
            var shopResult = net.RestSharp.HttpRequester.PostSync<net.Result.GetShopInfoResult>(net.ApiClient.GET_SHOP_INFO,
                Map("shop_id", ShopId), 10);
            CheckResult(shopResult);
            // Promotions are refreshed before the category list, so a promotion failure reaches
            // CheckResult before the category request is sent.
            var proResult = new RefreshPromotionTask().Exec();
            this.CheckResult(proResult);

            var catlist = net.RestSharp.HttpRequester.PostSync<net.Result.GetCateListResult>(net.ApiClient.GET_CATELIST_V2,
                null, 10);
            CheckResult(catlist);
            util.LocalData.PutObj("GET_CATELIST_V2", catlist.result);
            return shopResult;
        }
    }
}
