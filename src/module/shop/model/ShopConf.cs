/*
 * Shop-level settings from the server. Most flags are stored as text and turned into booleans by
 * exact comparisons: "Y" for the SMS check, "是" for direct QR pay and the union channel, and list
 * membership for the VIP modes. The two rate methods turn a percentage into a multiplier.
 */
using weltator.module.order.model;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace weltator.module.shop.model
{
    /// <summary>
    /// 商店参数
    /// </summary>
    public class ShopConf
    {
        public List<String> pay_method_list { get; set; }
        public List<String> discount_rate_list { get; set; }//会员折扣率可选列表
        public List<DiyPayChannel> diy_pay_channel { get; set; }//自定义支付方式
        public string call_customer_num { get; set; }//店铺叫号  0 关闭叫号 1：开启叫号
        public string check_vip_smscode { get; set; }//是否需要验证短信验证码才能登录会员账户的操作   N(不需要)或是Y(需要)
        public string debt_code_need { get; set; }//关闭积分赊账码弹窗 Y（是） N（否）
        public string wanyou_shop_enable { get; set; }//是否启用微众现金
        public string boting_shop_enable { get; set; }//是否启用庄行钱包
        /// <summary>
        /// 购物卡赠送余额抵扣比例 10
        /// </summary>
        public string member_gift_balance_consumption_proportion { get; set; }

        //购物卡赠送余额抵扣比例反的折扣比例
        public float memberHandselReduceRate()
        {
            // For example, "10" gives 0.1. Zero, negative values and anything from 100 up give 1,
            // which leaves the full gift balance usable.
            var proportion = member_gift_balance_consumption_proportion.Trim(2);
            if (proportion > 0 && proportion < 100)
            {
                return DecimalUtils.Trim(proportion / 100, 2);
            }
            return 1;
        }
        /// <summary>
        /// 小票配置
        /// </summary>
        public TicketConfig print_config { get; set; }
        /// <summary>
        /// 积分抵扣比例上限
        /// </summary>
        public float deductible_limit { get; set; }
        //积分抵扣比例上限
        public float memberBonusPayReduceRate()
        {
            // Same mapping as memberHandselReduceRate, but from a numeric field; for example, a
            // limit of 30 gives 0.3, and 0 or 100 gives 1.
            var proportion = DecimalUtils.Trim(deductible_limit, 2);
            if (proportion > 0 && proportion < 100)
            {
                return DecimalUtils.Trim(proportion / 100, 2);
            }
            return 1;
        }
        /// <summary>
        /// 直连二维码支付
        /// </summary>
        public string direct_qrcode_pay { get; set; }
        /// <summary>
        /// 是否允许收取手续费
        /// </summary>
        public string is_union_channel { get; set; }
        /// <summary>
        /// 会员折扣/会员价格
        /// </summary>
        public List<string> vip_discount { get; set; }
        public bool directQrCodePay()
        {
            return !string.IsNullOrEmpty(direct_qrcode_pay) && direct_qrcode_pay.Equals("是");
        }
        /// <summary>
        /// 是否允许收取手续费
        /// </summary>
        public bool isUnionPayChannel()
        {
            return !string.IsNullOrEmpty(is_union_channel) && is_union_channel.Equals("是");
        }
        public bool getCheckVipSmscode()
        {
            return !string.IsNullOrEmpty(check_vip_smscode) && check_vip_smscode.Equals("Y");
        }
        /// <summary>
        /// Discount and VIP price are separate entries, so both can be enabled together; a null
        /// list disables both.
        /// </summary>
        public bool IsEnableDiscount()
        {
            return vip_discount != null && vip_discount.Contains("discount");
        }
        public bool IsEnableVipPrice()
        {
            return vip_discount != null && vip_discount.Contains("vip_price");
        }
    }
}
