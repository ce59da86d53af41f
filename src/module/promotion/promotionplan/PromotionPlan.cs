/*
 * Data shapes for promotion plans: a plan has a number, a start and end time and a list of product
 * entries, each with its plan number, a product key and prices.
 */
using weltator.module.database.dbhelper;
using weltator.module.database.tablemodel;
using weltator.module.order.model;
using weltator.module.product.model;
using weltator.util;
using System.Collections.Generic;

namespace weltator.module.promotion.promotionplan
{
    public class PromotionPlan
    {
        public int id { get; set; }

        public string no { get; set; }

        public long start_time { get; set; }

        public long end_time { get; set; }

        public List<PromotionPlanPro> product_list { get; set; }
    }

    public class PromotionPlanPro
    {
        public int id { get; set; }

        public string promotion_no { get; set; }

        /// <summary>
        /// PromotionUtils matches this against the product id plus "|" plus the SKU or style when
        /// set and not "0", e.g. "123|" or "123|7".
        /// </summary>
        public string product_id { get; set; }

        public double original_price { get; set; }

        public double price { get; set; }

        public double discount { get; set; }

        public string create_time { get; set; }

        public string return_rate { get; set; }

    }
}
