using System.Collections.Generic;
using weltator.module.database.dbhelper;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class ShopStoreTests
    {
        [Fact]
        public void ShopAndConfigAreReadBackFromTheShopsOwnStore()
        {
            var shopId = TestEnv.NewShop();
            ShopConfigUtils.get().saveShop(new Shop { id = shopId, name = "一号店" });
            ShopConfigUtils.get().saveShopConfig(new ShopConf { pay_method_list = new List<string> { "现金支付" }, deductible_limit = 50 });
            // A row added through Insert has no expire time, so it never expires.
            DaoManager.Get().ShopConfigDao(shopId).Insert(new Pair<string, string> { First = "NOTE", Second = "留言" });

            // Another shop's store knows nothing of them.
            TestEnv.NewShop();
            Assert.Null(ShopConfigUtils.get().GetShop());

            // A second login to the first shop drops every cache and opens its store again.
            ShopConfigUtils.SetEmpty();
            DaoManager.SetEmpty();
            LocalData.Init(shopId);
            Assert.Equal("一号店", ShopConfigUtils.get().GetShop().name);
            Assert.Equal("留言", LocalData.Get("NOTE"));
            Assert.Equal(shopId, ShopConfigUtils.get().GetShopId());
            Assert.Equal(new List<string> { "现金支付" }, ShopConfigUtils.get().GetShopConfig().pay_method_list);
            Assert.Equal(50f, ShopConfigUtils.get().GetShopConfig().deductible_limit);
        }
    }
}
