using System;
using System.Threading;
using weltator.module.database.dbhelper;
using weltator.module.runnable;
using weltator.module.runnable.task.result;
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

        /// <summary>
        /// Waits for the cart saves already queued, so a late one can't land in the next test's store.
        /// </summary>
        public static void LetCartSavesLand()
        {
            var landed = new ManualResetEventSlim();
            TaskManager.Get().Add2Stack(new SimpleTask(landed.Set), "SAVE_CART");
            Assert.True(landed.Wait(5000));
        }
    }
}
