/*
 * Drives the catalogue tasks against the test server from ServerEnv.Login and checks what lands in
 * ProPool, PromotionManager, LocalData and the product DAO. Each test logs in first, then changes
 * the server's seed data between task runs to stage full and incremental product loads, version
 * queries, promotion refreshes and member lookups. Saves and reports happen in the background, so
 * those checks poll with ServerEnv.WaitFor instead of asserting at once.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using weltator.module.database.dbhelper;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.promotion.promotionplan;
using weltator.module.runnable.task;
using weltator.server;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Counts the requests the server has logged for one API, reading Calls under server.Lock
        /// because the server adds to the list while handling requests.
        /// </summary>
        private static int CallCount(Server server, string api)
        {
            lock (server.Lock) return server.Calls.Count(c => c.Api == api);
        }

        [Fact]
        public void ProductsLoadPageByPageThenOnlyWhatChanged()
        {
            var server = ServerEnv.Login();
            // With 18 products and 5 per page, the full load takes pages of 5, 5, 5 and 3, hence
            // the 4 calls.
            server.MaxPageSize = 5;
            var full = new LoadProListTask().Exec();
            Assert.True(full.IsSucceed, full.ErrMsg);
            Assert.Equal(4, CallCount(server, "get_product_list"));
            Assert.Equal(18, ProPool.Get().MapPro.Count);
            Assert.Equal("1", ProPool.Get().GetProduct("6901234599916").proid);
            // The DAO holds 4 rows, matching the 4 pages; the later check reads each row as a JSON
            // list of products.
            Assert.True(ServerEnv.WaitFor(() => DaoManager.Get().ProductDao().QueryAll().Count == 4));

            server.UpdateProductPrice("1", "3.50");
            // Product 4 gets a new bar code and product 3 is withdrawn.
            server.ChangeProduct("4", p => p["bar_code"] = "6909999999999");
            server.ChangeProduct("3", p => p["deprecated"] = true);
            // The call count staying at 4 shows that the incremental load does not request
            // get_product_list again.
            var incr = new LoadProListTask().Exec();
            Assert.True(incr.Data.is_incr_loaded);
            // The three changes staged after the full load bring the reported version to 4.
            Assert.Equal("4", incr.Data.latest_pro_ver_id);
            Assert.Equal(4, CallCount(server, "get_product_list"));
            Assert.Equal("3.50", ProPool.Get().GetProduct("6901234500011").price);
            // Product 4's old bar code no longer finds anything, while its new code maps back to
            // proid 4.
            Assert.Null(ProPool.Get().GetProduct("6901234500042"));
            Assert.Equal("4", ProPool.Get().GetProduct("6909999999999").proid);
            Assert.Null(ProPool.Get().GetProduct("6901234500035"));
            // Withdrawing product 3 takes the pool from 18 to 17.
            Assert.Equal(17, ProPool.Get().MapPro.Count);
            // What is kept for the next start holds each product once.
            Assert.True(ServerEnv.WaitFor(() => DaoManager.Get().ProductDao().QueryAll().SelectMany(row => JsonUtils.fromJson<List<Product>>(row)).Count() == 17));
        }

        [Fact]
        public void AVersionQueryDropsADeprecatedProductAndRefreshesThePromotions()
        {
            var server = ServerEnv.Login();
            new LoadProListTask().Exec();
            server.ChangeProduct("3", p => p["deprecated"] = true);
            // Removing the first seeded activity is what makes activity 101 disappear after the
            // query.
            server.ChangePromotions(seed => ((JArray)seed["activities"]).RemoveAt(0));

            var result = new QueryAndReportVerIdTask().Exec();
            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Null(ProPool.Get().GetProduct("6901234500035"));
            Assert.NotNull(ProPool.Get().GetProduct("6901234500042"));
            Assert.Null(PromotionManager.get().getPromotionById("101"));
            Assert.Equal("2", LocalData.Get("PRO_VER_ID_TEMP"));
            Assert.Equal("2", LocalData.Get("PROMOTION_VER_ID"));
            Assert.True(ServerEnv.WaitFor(() =>
            {
                // The version id sent on a later product_ver_query is expected to match the
                // promotion version that was just stored.
                lock (server.Lock) return server.Calls.Any(c => c.Api == "product_ver_query" && c.Form.ContainsKey("promotion_version_id") && c.Form["promotion_version_id"] == "2");
            }));

            // A change whose products can't be fetched leaves the product as it was, until the next query.
            server.UpdateProductPrice("1", "3.50");
            // Refusing fetch_diff_pro_list makes the fetch of changed products fail, so the price
            // stays at 3.00 and the stored version stays at 2.
            lock (server.Lock) server.Refused.Add("fetch_diff_pro_list");
            Assert.True(new QueryAndReportVerIdTask().Exec().IsSucceed);
            Assert.Equal("3.00", ProPool.Get().GetProduct("6901234500011")?.price);
            Assert.Equal("2", LocalData.Get("PRO_VER_ID_TEMP"));
            lock (server.Lock) server.Refused.Clear();
            Assert.True(new QueryAndReportVerIdTask().Exec().IsSucceed);
            Assert.Equal("3.50", ProPool.Get().GetProduct("6901234500011")?.price);
            Assert.Equal("3", LocalData.Get("PRO_VER_ID_TEMP"));
        }

        [Fact]
        public void APromotionRefreshTakesTheActivitiesAndPlansAndReportsBothFailures()
        {
            var server = ServerEnv.Login();
            // Renaming the plan lets the test confirm that the refreshed plan list came from the
            // server and that success_callback reported that same plan number.
            server.ChangePromotions(seed => seed["plans"][0]["no"] = "PP0002");
            Assert.True(new RefreshPromotionTask().Exec().IsSucceed);
            Assert.Equal("PP0002", PromotionUtils.get().getPromotionList().Single().no);
            Assert.Equal(11, PromotionManager.get().getAllPromotion().Count);
            Assert.True(ServerEnv.WaitFor(() =>
            {
                lock (server.Lock) return server.Calls.Any(c => c.Api == "success_callback" && c.Form["no"] == "PP0002");
            }));

            server.Stop();
            // With the server stopped, both loads fail and their messages are joined in order:
            // activities first, then plans.
            Assert.Equal("加载营销活动失败加载促销计划失败", new RefreshPromotionTask().Exec().ErrMsg);
        }

        [Fact]
        public void AMemberIsFoundByPhoneAndAnUnknownOneIsNot()
        {
            ServerEnv.Login();
            var member = new QueryMemberTask("13900000001").Exec().Data;
            Assert.Equal("80000001", member.card_no);
            Assert.Equal("200.00", member.wallet);
            // An unknown phone gives an error message instead of a member.
            Assert.Equal("找不到该会员", new QueryMemberTask("13900000009").Exec().ErrMsg);
        }
    }
}
