/*
 * The ShopConfigList sits two levels down, at result.current, so both levels can be null.
 */
using weltator.module.shop.model;

namespace weltator.net.Result
{
    public class GetShopConfigListResult : BaseResult
    {
        public class Result
        {
            public ShopConfigList current { get; set; }
        }

        public Result result { get; set; }
    }
}
