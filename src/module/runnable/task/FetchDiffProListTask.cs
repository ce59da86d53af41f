/*
 * Fetches the products changed between two version numbers for the current shop and wraps the list
 * in a FetchDiffProListResult. The start version is exclusive: the constructor adds one, so (5, 9)
 * requests versions 6 to 9, and (9, 9) fails Go's check because 9 < 10. A failed server response
 * throws through CheckResult.
 */
using System.Collections.Generic;
using weltator.module.product.model;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.net;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class FetchDiffProListTask : BaseTask<FetchDiffProListResult>
    {
        private readonly int mVerBegin;
        private readonly int mVerEnd;

        public FetchDiffProListTask(int verBegin, int verEnd)
        {
            this.mVerBegin = verBegin + 1;
            this.mVerEnd = verEnd;
        }

        /// <summary>
        /// Both strings are parsed with DecimalUtils.ParseInt before the integer constructor
        /// applies the +1.
        /// </summary>
        public FetchDiffProListTask(string verBegin, string verEnd) : this(DecimalUtils.ParseInt(verBegin),
            DecimalUtils.ParseInt(verEnd))
        {
        }

        protected override FetchDiffProListResult Go()
        {
            if (this.mVerEnd < this.mVerBegin)
            {
                Error("版本号异常");
            }

            var param = this.Map("shop_id", ShopConfigUtils.get().GetShop().id)
                .Put("version_begin", mVerBegin).Put("version_end", mVerEnd);
            var data = HttpRequester.PostSync<LorsaliaResult<List<Product>>>(ApiClient.FETCH_DIFF_PRO_LIST, param, 10);
            this.CheckResult(data);
            return new FetchDiffProListResult(data.data);
        }
    }
}
