using System.Collections.Generic;
using System.Linq;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.promotion.promotionplan;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.net.Result;
using weltator.util;

namespace weltator.Tests
{
    /// <summary>
    /// A shop of its own (TestEnv.NewShop) with cashier 001, member prices and member discounts
    /// on, the given products in the pool and no promotions.
    /// </summary>
    public static class CartEnv
    {
        public static OrderManager Open(params Product[] products)
        {
            // The last test's cart is saved in the background; let those saves land in its own shop.
            OrderManager.SetEmpty();
            TestEnv.LetCartSavesLand();
            TestEnv.NewShop();
            ShopConfigUtils.get().saveStaffInfo(new Staff { id = "1", no = "001", name = "收银员" });
            ShopConfigUtils.get().saveShopConfig(new ShopConf { vip_discount = new List<string> { "discount", "vip_price" } });
            ShopConfigUtils.get().SaveShopConfigList(new ShopConfigList());
            HangupOrderManager.SetEmpty();
            ProPool.SetEmpty();
            PromotionUtils.get().replace(new List<PromotionPlan>());
            Promote();
            foreach (var pro in products) ProPool.Get().Put(pro);
            return OrderManager.Get();
        }

        /// <summary>
        /// Product "A" has barcode 69A, item no NA, category C1 and supplier S1.
        /// </summary>
        public static Product Pro(string id, string price, string type = "普通", string unit = "件")
        {
            return new Product { proid = id, bar_code = "69" + id, no = "N" + id, name = "商品" + id, price = price, type = type,
                unit_name = unit, cate_id = "C1", supplier_id = "S1" };
        }

        /// <summary>
        /// Scans a code into the cart as the basket does: look it up, make a line, add it.
        /// </summary>
        public static OrderPro Scan(string code, float num = 1)
        {
            var product = ProPool.Get().GetProduct(code);
            if (num != 1) product.num = num.ToString();
            var pro = new OrderPro(product);
            OrderManager.Get().addPro(pro);
            return pro;
        }

        /// <summary>
        /// Hands the activities to the cart as a refresh from the backend does.
        /// </summary>
        public static void Promote(params PromotionActivity[] activities)
        {
            PromotionManager.get().set(new PromotionListResult { result = new PromotionListResult.Result { activity = activities.ToList() } });
        }

        /// <summary>
        /// A current activity of the given template for products (or "all", "category").
        /// </summary>
        public static PromotionActivity Activity(string template, string conditionType = "product")
        {
            var now = DateUtils.getTimeStampSeconds();
            return new PromotionActivity { id = template, activity_name = template, template_type = template, condition_type = conditionType,
                timelimit = new TimeLimit { start_time = now - 3600, end_time = now + 3600 } };
        }

        public static PromotionPro Entry(string id, float num = 0)
        {
            return new PromotionPro { proid = id, bar_code = "69" + id, num = num };
        }

        /// <summary>
        /// The amount of the order's pay entry with this name, 0 when there is none.
        /// </summary>
        public static float Pay(string name)
        {
            return OrderManager.Get().GetOrder().pay_list.Where(pay => pay.name == name).Sum(pay => pay.price);
        }
    }
}
