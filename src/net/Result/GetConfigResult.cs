/*
 * Carries the ShopSetConfig that ShopConfigUtils stores through SaveShopSetConfig.
 */
using weltator.module.shop.model;

namespace weltator.net.Result
{
    public class GetConfigResult : BaseResult
    {
        public ShopSetConfig result { get; set; }
    }
}
