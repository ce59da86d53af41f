using System;
using weltator.module.database.dbhelper;
using weltator.module.shop;
using weltator.util;
using Xunit;

// The program keeps its state in singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace weltator.Tests
{
    /// <summary>
    /// Each test works in a shop of its own, so its database file starts empty.
    /// </summary>
    public static class TestEnv
    {
        public static string NewShop()
        {
            var shopId = "T" + DateTime.Now.Ticks;
            ShopConfigUtils.SetEmpty();
            DaoManager.SetEmpty();
            LocalData.Init(shopId);
            return shopId;
        }
    }
}
