/*
 * Flattens an Order into its number, a shop id, a price, its product lines and its payment lines.
 * The constructor does all the work: each order product becomes a Pro with its id, single real
 * price, quantity and promotion id. Each payment becomes a Pay whose price is formatted as text
 * through DecimalUtils.Trim2Str with 2 decimals.
 */
using weltator.module.order.model;
using weltator.util;
using System.Collections.Generic;

namespace weltator.module.member.model
{
    public class VipPayInfoModel
    {
        public class Pro
        {
            public string proid { set; get; }
            public float num { set; get; }
            public float price { set; get; }
            public string activity_id { set; get; }

        }
        public class Pay
        {
            public string name { set; get; }
            public string price { set; get; }
            public string type { set; get; }
            public string pay_no { set; get; }

        }

        public string no { set; get; }
        public string shop_id { set; get; }
        public string price { set; get; }
        public List<Pro> pro { set; get; }
        public List<Pay> pay_list { set; get; }

        /// <summary>
        /// shop_id and price are stored as given. no and the two lists come from order, with one
        /// Pro per product and one Pay per payment, in the same order.
        /// </summary>
        public VipPayInfoModel(Order order, string shop_id, string price)
        {
            this.no = order.getNo();
            this.shop_id = shop_id;
            this.price = price;
            this.pro = new List<Pro>();
            foreach (var p in order.pro_list)
            {
                var item = new Pro
                {
                    proid = p.ProId,
                    price = p.GetSingleRealPrice(),
                    num = p.Num,
                    activity_id = p.PromotionId
                };
                this.pro.Add(item);
            }

            this.pay_list = new List<Pay>();
            foreach (var p in order.pay_list)
            {
                var pay = new Pay
                {
                    name = p.name,
                    price = DecimalUtils.Trim2Str(p.price, 2),
                    type = p.type,
                    pay_no = p.pay_no
                };
                this.pay_list.Add(pay);
            }
        }
    }
}
