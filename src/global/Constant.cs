/*
 * Groups compile-time string constants for app keys, messages, discount and gift labels, condition
 * types and printer options.
 */
namespace weltator.@global
{
    public static class Constant
    {
        /// <summary>
        /// These are const, so other assemblies copy the values in at build time and must be
        /// rebuilt after a change.
        /// </summary>
        public const string WWJ_KEY = "YOUR_WWJ_KEY";
        public const string TP5_KEY = "YOUR_TP5_KEY";
        public const string APP_ID = "YOUR_APP_ID";
        public const string NET_ERROR_MSG = "网络不给力";
        public const string PAY_NET_ERROR_MSG = "请不要关闭窗口，检查网络并在该界面等待支付结果";

        /// <summary>
        /// Condition type values are lowercase English words, unlike the Chinese text of the labels
        /// in this class.
        /// </summary>
        public const string CONDITION_TYPE_CATE = "category";
        public const string CONDITION_TYPE_SUPPLIER = "supplier";
        public const string CONDITION_TYPE_PRO = "product";
        public const string CONDITION_TYPE_ALL = "all";

        public const string DISCOUNT_FROM_MEMBER = "会员折扣";
        public const string DISCOUNT_FROM_NORMAL = "单品打折";
        public const string DISCOUNT_FROM_PROMOTION = "打折促销";
        public const string DISCOUNT_FROM_SPECIAL_PRICE_PROMOTION = "特价促销";
        public const string DISCOUNT_FROM_MEET_COUNT_DISCOUNT_PROMOTION = "满件折扣";
        public const string DISCOUNT_FROM_SECOND_DISCOUNT = "第二件打折";
        public const string DISCOUNT_FROM_ALL = "整单打折";
        public const string DISCOUNT_FROM_NONE = "未打折";

        public const string GIFT_FROM_NONE = "未赠送";
        public const string GIFT_FROM__NORMAL = "普通赠送";
        public const string GIFT_FROM__PROMOTION = "促销搭赠";

        /// <summary>
        /// Sizes are kept as text with an mm suffix, not as numbers.
        /// </summary>
        public const string PRINTER_SPE_58 = "58mm";
        public const string PRINTER_SPE_80 = "80mm";
        public const string PRINTER_SPE_76 = "76mm";

        public const string PRINTER_TYPE_NET = "网络打印机";
        public const string PRINTER_TYPE_USB = "usb打印机";
        public const string PRINTER_TYPE_BLUE_TOOTH = "蓝牙打印机";
        public const string PRINTER_TYPE_LPT = "并口打印机";
    }
}
