/*
 * The shop record returned in login and shop-info responses; ShopConfigUtils stores it under
 * SHOP_DATA, and its id is what GetShopId returns.
 */
namespace weltator.module.shop.model
{
    public class Shop
    {
        public string id { get; set; }
        public string company_id { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
        public string tel { get; set; }
        public string shop_tel { get; set; }
        /// <summary>
        /// 行业类别
        /// </summary>
        public string industry { get; set; }

    }
}
