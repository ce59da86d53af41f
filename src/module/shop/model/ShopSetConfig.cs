using weltator.util;
using System;

namespace weltator.module.shop.model
{
    public class ShopSetConfig
    {
        public string cash_ip { get; set; }
        public string allow_handsel_price_to_reduce { get; set; }//兑换礼品买单活动
        public string handsel_price_reduction_rate { get; set; }//兑换红包抵扣比例（整数）
        public string handsel_price_reduction_range { get; set; }//兑换红包使用范围
        public string card_uses_principal_first { get; set; } = "否"; //储值卡优先使用本金 是/否

        public bool getShoppingCardUsesPrincipalFirst()
        {
            return notEm(card_uses_principal_first) && card_uses_principal_first.Equals("是");
        }

        public bool allowShoppingCardHandsel()
        {
            return notEm(allow_handsel_price_to_reduce) && allow_handsel_price_to_reduce.Equals("是");
        }

        public bool handselAllPro()
        {
            return notEm(handsel_price_reduction_range) && handsel_price_reduction_range.Equals("全场");
        }

        public float handselReduceRate()
        {
            float dikouVal = DecimalUtils.Trim(handsel_price_reduction_rate, 2);
            if (dikouVal == 0)
            {
                return 0;
            }
            return DecimalUtils.Trim(dikouVal / 100, 2);
        }

        bool em(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        bool notEm(string text)
        {
            return !em(text);
        }
    }
}
