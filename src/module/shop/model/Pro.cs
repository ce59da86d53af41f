using weltator.module.order.model;
using weltator.util;
using System;

namespace weltator.module.shop.model
{
    public class Pro
    {
        public string proid;
        public string cate_id;
        public string style_id;
        public string type;//类型
        public string name;
        public string price;//销售价格
        public string num;
        public string unit_name;
        public string bar_code;//商品条码
        public string is_present;//是否赠送（Y是/N否）
        public float discount_percent;
        public string sale_staff_id;//推荐员工ID
        public string original_price;
        public string return_rate;
        public string remark = "";
        public string activity_id = "";
        public string promotion_no = "";

        public Pro(OrderPro orderPro)
        {
            this.proid = orderPro.ProId;
            this.cate_id = orderPro.CateId;
            this.style_id = orderPro.StyleId;
            this.type = orderPro.Type;
            this.name = orderPro.Name;
            this.bar_code = orderPro.Barcode;
            if (orderPro.IsLoose)
            {
                if (!string.IsNullOrEmpty(orderPro.loose_bar_code)) this.bar_code = orderPro.loose_bar_code;
            }
            this.is_present = orderPro.IsGift ? "Y" : "N";
            if (orderPro.getDiscountRate() > 1) orderPro.cancelDiscount();
            this.price = orderPro.GetSingleRealPrice().ToString() ?? "";//销售价格
            this.discount_percent = orderPro.getDiscountRate()*10;
            this.num = DecimalUtils.Trim2Str(orderPro.Num, 6);
            this.unit_name = orderPro.UnitName;
            this.original_price = DecimalUtils.Trim2Str(orderPro.GetSingleOriginalPrice(), 2);
            if (orderPro.SaleStaff != null)
            {
                this.sale_staff_id = orderPro.SaleStaff.id;
            }
            if(!string.IsNullOrEmpty(orderPro.Remark))
            {
                this.remark = orderPro.Remark;
            }
            if (orderPro.SaleStaff != null)
            {
                this.sale_staff_id = orderPro.SaleStaff.id;
            }
            if (!TextUtils.isEmpty(orderPro.PromotionId))
            {
                this.activity_id = orderPro.PromotionId;
            }
            if (!TextUtils.isEmpty(orderPro.PromotionPlanNo))
            {
                this.promotion_no = orderPro.PromotionPlanNo;
            }
        }
    }
}
