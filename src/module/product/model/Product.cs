/*
 * Holds one product, mostly as string fields, and derives display and amount values from them.
 * UIPrice and UIType format the price, unit and weighing mark for display.
 * TotalRealPriceForOrderDetail gives the line amount. Copy builds a new object with new VipPrice
 * entries, and SearchProByKeywordTask uses it on products taken from ProPool.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using weltator.util;

namespace weltator.module.product.model
{
    public class Product
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// proid is the id that SearchProByKeywordTask uses to skip duplicates. The int id is a
        /// separate value.
        /// </summary>
        public String proid { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public String num { get; set; }
        public String name { get; set; }
        /// <summary>
        /// 散装条码
        /// </summary>
        public String loose_bar_code { get; set; }
        public String price { get; set; }
        public String cate_id { get; set; }
        public String unit_name { get; set; }
        public String stock_sum { get; set; }
        public String curr_stock { get; set; }
        public String curr_price { get; set; }
        public String sku_no { get; set; }
        /// <summary>
        ///货号
        /// </summary>
        public String no { get; set; }
        public String bar_code { get; set; }
        public String serial_num { get; set; }
        /// <summary>
        /// 拼音简码
        /// </summary>
        public String cn_py { get; set; }
        public String type { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public String category_name { get; set; }

        public String expire_date { get; set; }
        /// <summary>
        /// 是否允许调价
        /// </summary>
        public String allow_fluctuation_price { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public String origin { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public String supplier_name { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public String supplier_id { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public List<VipPrice> vip_price { get; set; }

        public bool is_loose { get; set; }
        /// <summary>
        /// 是否禁用商品
        /// </summary>
        public bool deprecated { get; set; }
        /// <summary>
        /// 是否参与促销活动
        /// </summary>
        public bool intercept_promotion { get; set; }
        /// <summary>
        /// 实际卖价
        /// </summary>
        public String total_receivable_amount { get; set; }

        /// <summary>
        /// Joins price and unit, so price "3.5" with unit_name "kg" gives "3.5 元/kg". A null part
        /// becomes empty text in the join.
        /// </summary>
        public String UIPrice { get { return price + " 元/" + unit_name; } }


        /// <summary>
        ///称重标识  显示“称”的才是称重的
        /// </summary>
        public String UIType {
            get
            {
                // Gives "称" when ProductUtils treats unit_name as a weight unit, and empty text
                // otherwise.
                return ProductUtils.isUnitOfWeight(unit_name) ? "称" : "";
            }
        }

        public float TotalRealPriceForOrderDetail
        {
            get
            {
                // A non-empty total_receivable_amount wins. Otherwise num and price, each passed
                // through Trim(2), are multiplied, and the result is trimmed the same way.
                if (!string.IsNullOrEmpty(total_receivable_amount))
                {
                    return total_receivable_amount.Trim(2);
                }
                return ((double)(num.Trim(2) * price.Trim(2))).Trim(2);
            }
        }

        /// <summary>
        /// Passes num through Trim(4), then formats the result with Format4.
        /// </summary>
        public string RefundNum { get { return num.Trim(4).Format4(); } }

        public String remark { get; set; }
        /// <summary>
        /// 是否在退款的商品中被选中,对应红笔刷
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 复制对象
        /// </summary>
        /// <returns></returns>
        public Product Copy()
        {
            // id, remark, IsSelected, category_name and total_receivable_amount are not copied and
            // keep their defaults. On a copy, TotalRealPriceForOrderDetail therefore falls back to
            // num times price.
            Product product = new Product();
            product.proid = this.proid;
            product.num = this.num;
            product.name = this.name;
            product.price = this.price;
            product.cate_id = this.cate_id;
            product.unit_name = this.unit_name;
            product.stock_sum = this.stock_sum;
            product.sku_no = this.sku_no;
            product.type = this.type;
            product.no = this.no;
            product.serial_num = this.serial_num;
            product.cn_py = this.cn_py;
            product.bar_code = this.bar_code;
            product.loose_bar_code = this.loose_bar_code;
            product.allow_fluctuation_price = this.allow_fluctuation_price;
            product.is_loose = this.is_loose;
            product.deprecated = this.deprecated;
            product.intercept_promotion = this.intercept_promotion;
            product.supplier_id = this.supplier_id;
            product.expire_date = this.expire_date;
            product.origin = this.origin;
            product.supplier_name = this.supplier_name;
            product.curr_stock = this.curr_stock;
            product.curr_price = this.curr_price;
            // Each entry is copied with VipPrice.Copy, so editing the copy's prices leaves the
            // source unchanged. A null list stays null.
            if (this.vip_price != null)
            {
                product.vip_price = new List<VipPrice>();
                foreach (VipPrice price in this.vip_price)
                {
                    product.vip_price.Add(price.Copy());
                }
            }
            return product;
        }

    }
}
