/*
 * Holds one product entry of a promotion activity as plain settable properties, plus three
 * helpers. The promotion handlers build lookup keys from proid + getSkuNo(), so the "0" that
 * getSkuNo writes into an empty spec number decides which order lines an entry matches. equals
 * compares an entry with an order line, and enable reads the status text.
 */
using weltator.module.order.model;
using System;

namespace weltator.module.promotion.promotionactivity
{
    public class PromotionPro
    {  
        //商品id
        public string proid
        {
            get;set;
        }

        //规格
        public string sku_no
        {
            get;set;
        }

        public string bar_code
        {
            get;set;
        }
        //商品名称
        public string name
        {
            get;set;
        }  
        //折扣
        public string discount
        {
            get;set;
        }
        //价格
        public string price
        {
            get;set;
        }
        public string bonus
        {
            get;set;
        }
        public string status
        {
            get;set;
        }
        //买满数量
        public float num
        {
            get;set;
        }
        public float need_num
        {
            get;set;
        }
        //指定组团
        public string team
        {
            get;set;
        }
        //特价
        public float special_price
        {
            get;set;
        }
            
        public string activity_id
        {
            get;set;
        }

        public string specification
        {
            get;set;
        }

        public string product_name
        {
            get;set;
        }

        public string create_time
        {
            get;set;
        }
        public string unit_name
        {
            get;set;
        }
        public string id
        {
            get;set;
        }

        public string group_id
        {
            get;set;
        }
        public float per_order_limit
        {
            get; set;
        }
        public int is_fixed
        {
            get;set;
        }

        /// <summary>
        /// Matches when proid equals the line's ProId and the spec number equals its StyleId. proid
        /// must be set, because Equals is called on it.
        /// </summary>
        public bool equals(OrderPro pro)
        {
            string skuNo = this.getSkuNo();
            return this.proid.Equals(pro.ProId) && skuNo.Equals(pro.StyleId);
        }

        /// <summary>
        /// Reading the spec number also changes the object: an empty or null sku_no is stored back
        /// as "0". An entry with no spec therefore matches an order line whose StyleId is "0".
        /// </summary>
        public string getSkuNo()
        {
            if (String.IsNullOrEmpty(this.sku_no))
            {
                this.sku_no = "0";
            }
            return this.sku_no;
        }

        public bool enable()
        {
            // Only the exact status text counts as enabled. A null or empty status returns false.
            return !String.IsNullOrEmpty(this.status) && this.status.Equals("启用");
        }
    }
}
