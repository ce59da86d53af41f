namespace weltator.module.coupon
{
    /// <summary>
    /// Voucher amounts and codes are held as strings. Only stack_num is numeric.
    /// </summary>
    public class Voucher
    {
         public string id { get; set; }//抵扣券id
        public string no { get; set; }//抵扣券编号
        public string type { get; set; }//抵扣券类型 1-满减券 2-礼品券 3-定额券
        public string name { get; set; }//抵扣券名称
        public string price { get; set; }//抵扣金额
        public string limit { get; set; }//满减金额限制
        public string status { get; set; }//抵扣券状态 1-正常 2-禁用
        public int stack_num { get; set; }//叠加数量,0不可叠加使用, 1, 2可叠加数量, 10为不限制组成抵扣券的数量
        public string except_cate_id { get; set; }//不可用分类,如: 1,2,3
        public string allow_other_discount { get; set; }//允许的其他优惠类型 1-手动改价 2-活动 3-促销价 4-会员价 5-查改价
        public string package_proid { get; set; }//赠礼品商品id
        public string week_days { get; set; }//周几可用, ,分割,1-7表示周一到周日
        public string range_type { get; set; }//使用范围类型 1-通用可用 2-分类可用 3-商品可用 4-分类除外 5商品除外
        public string range_list { get; set; }//使用范围(商品或分类id,逗号分割)
        public string range_except_categorys { get; set; }//限定范围外的可用分类
        public string range_except_pros { get; set; }//限定范围外的可用商品
        public string overlay { get; set; }//兼容券组成列表中，是否满足优惠叠加条件，0不可叠加,1可叠加
        /// <summary>
        /// Builds the label from limit and price. Example: limit "100" and price "10" give
        /// "满100减10".
        /// </summary>
        public string UICouponLimit { 
            get=>"满"+limit+"减"+price; 
        }
        /// <summary>
        /// Each new instance starts as "可用" until something sets it otherwise.
        /// </summary>
        public string isAbleUsed { get; set; } = "可用";
    }


}
