/*
 * Carries the shop and its ShopConf, the two objects ShopConfigUtils saves with saveShop and
 * saveShopConfig.
 */
using weltator.module.shop.model;

namespace weltator.net.Result
{
    public class GetShopInfoResult : BaseResult
    {
        public Shop shop { get; set; }
        public ShopConf shop_conf { get; set; }
    }
}
