using weltator.util;
using System;
using System.Linq;

namespace weltator.module.shop.model
{
    public class ShopConfigList
    {
        public string allow_input_shopping_card_manually { get; set; }//允许输入储蓄卡号
        public string pay_remnant_add_to_vip_wallet { get; set; }//策略
        public string over_login_times_password { get; set; }//最大登录次数密码
        public string max_member_login_times { get; set; }//最大登录次数
        public string pos_edit_shopping_cart_password { get; set; }//修改购物车密码
        public string bargaining_password { get; set; }//价格密码
        public string bargaining_password_card { get; set; }//价格密码
        public string discount_requires_password { get; set; }//折率密码
        public string discount_requires_password_card { get; set; }//折率密码
        public string pos_edit_shopping_cart_password_is_swiping_card { get; set; }//切换手输/刷卡
        public string pos_shopping_cart_recharge_password { get; set; }////会员充值密码，//会员退款密码，//会员卡退费密码
        public string pos_open_cash_box_password { get; set; }//开启钱柜
        public string expired_goods_message_day { get; set; } //接近过期商品提示天数
        public string sales_expired_goods { get; set; } //允许销售过期商品
        public string sales_expired_goods_card { get; set; } //允许销售过期商品
        public string pos_return_order_password { get; set; } //退单密码
        public string pos_allow_change_total_price { get; set; }//允许改写商品总额
        public string hide_pos_goods_detail { get; set; }//隐藏辅商品
        public string open_single_product_discount { get; set; }//改价权限
        public string pay_service_v2 { get; set; }//设置V2|4V4决定设备型号
        public string able_operate_log { get; set; }//收银员操作记录报表
        public string pos_delete_goods_print_receipts { get; set; } //删除商品打印小票
        public string allow_goods_without_bar_code { get; set; }//允许无码商品
        public string allow_limit_max_reset_order_times { get; set; }//允许挂单设置次数
        public string shopping_card_pay_need_auth { get; set; }//储值卡支付需要授权
        public string allow_delivery_company { get; set; }//允许更改送货公司
        public string register_when_face_pay { get; set; }//刷脸支付需注册
        public string cash_pos_receive_payment_customize { get; set; }//设置固定支付方式
        public string hide_productcategory_list { get; set; }//隐藏商品品类
        public string shop_video_ticket { get; set; }//支持萨米品牌视频小票
        public string cash_register_camera_brand { get; set; }//设置摄像头品牌
        public string cashier_sale_no_barcode { get; set; }//无码商品开启快速建品
        public string scatter_barcode_rule { get; set; }//散装称重称点码更改
        public string scatter_barcode_rule_customize_prefix { get; set; }//散装称重称点码的前缀
        public string pos_dynamic_op_password { get; set; }//动态操作密码
        public string vip_balance_payment_advanced { get; set; } //会员余额支付进阶配置
        public string shift_printing_receipt { get; set; } //交班打印小票
        public string single_product_discount_type { get; set; } //单品折扣类型  1.改价 2.商城折扣
        public string is_only_balance_payment_vip_price { get; set; } //只有会员余额支付才应用会员价: 是/否
        public string shoppe_code_switch { get; set; } //新交班识别码使用开关
        public string shoppe_code_value { get; set; } //新交班识别码
        public string order_ticket_with_order_qrcode { get; set; } //小票带订单号二维码
        public string promotion_priority { get; set; }

        /// <summary>
        /// 小票里的商品是否显示总价
        /// </summary>
        /// <returns></returns>
        public bool getTicketIsDisplaytotalPrice()
        {
            return notEm(whether_display_total_price) && whether_display_total_price.Equals("是");
        }
        public bool getCommonGoodsAccumulatedPrinted()
        {
            return notEm(common_goods_accumulated_printed) && common_goods_accumulated_printed.Equals("是");
        }
        public bool getAllowExitWhenHasHangup()
        {
            return notEm(allow_exit_when_has_hangup) && allow_exit_when_has_hangup.Equals("是");
        }
        /// <summary>
        /// 小票里的商品是否显示总数
        /// </summary>
        /// <returns></returns>
        public bool getTicketIsDisplaytotalnum()
        {
            return notEm(whether_display_total_num) && whether_display_total_num.Equals("是");
        }
        public bool shoppingCardPayNeedVerify()
        {
            return notEm(shopping_card_pay_need_auth) && shopping_card_pay_need_auth.Equals("是");
        }

        public bool ticketWithOrderQrcode()
        {
            return notEm(order_ticket_with_order_qrcode) && order_ticket_with_order_qrcode.Equals("是");
        }

        public bool AllowInputShoppingCardManually()
        {
            return notEm(allow_input_shopping_card_manually) && allow_input_shopping_card_manually.Equals("是");
        }

        public string automatic_fixed_fees { get; set; }

        public string automatic_zeroing_unit { get; set; }

        public string automatic_zeroing_checked { get; set; }

        public string automatic_zeroing { get; set; }
        /**
         * 允许会员储值并输入会员卡号充值
         */
        public bool AllowInputVipNoQueryVip()
        {
            return !Is(vip_balance_payment_advanced, "");
        }

        public string bulk_product_print_num_and_price { get; set; } = "是";//散称商品单独打印数量和价格

        public string whether_display_total_price { get; set; } = "是"; //小票里的商品是否显示总价

        public string common_goods_accumulated_printed { get; set; } = "否"; //常规商品金额累计打印

        public string whether_display_total_num { get; set; } = "否"; //小票里的商品是否显示总数

        public string allow_exit_when_has_hangup { get; set; } = "是"; //允许有挂单退出

        public string editShoppingCartPsw()
        {
            return this.pos_edit_shopping_cart_password ?? "";
        }

        public string getBargainingPassword()
        {
            return this.bargaining_password ?? "";
        }

        public string getMaxMemberLoginTimes()
        {
            return this.max_member_login_times ?? "";
        }

        public string getOverMemberLoginTimesPsw()
        {
            return this.over_login_times_password ?? "";
        }

        public string getDiscountRequiresAndBargainingPassword()
        {
            return this.discount_requires_password ?? "";
        }

        public string shoppingCartRechargePsw()
        {
            return this.pos_shopping_cart_recharge_password ?? "";
        }

        public string openCashBoxPsw()
        {
            return this.pos_open_cash_box_password ?? "";
        }
        public string productExpiredWarning()
        {
            return this.expired_goods_message_day ?? "";
        }

        public string isAllowSalesExpiredPro()
        {
            return this.sales_expired_goods ?? "";
        }

        public string memberRemnantStrategy()
        {
            return this.pay_remnant_add_to_vip_wallet ?? "";
        }

        public string AlterProPricePsw()
        {
            return this.pos_allow_change_total_price;
        }

        public bool AllowChangePrice()
        {
            return Is(open_single_product_discount, "");
        }
        bool Is(string value, string comp = "是")
        {
            return !TextUtils.isEmpty(value) && value.Equals(comp);
        }

        public bool getIsHandInputPsw()
        {
            return !Is(pos_edit_shopping_cart_password_is_swiping_card, "");
        }

        public bool getIsBargainingPswCard()
        {
            return Is(bargaining_password_card, "");
        }

        public string RefundOrderPsw()
        {
            return this.pos_return_order_password ?? "";
        }

        public bool hideViceProList()
        {
            return Is(hide_pos_goods_detail, "");
        }

        public bool allowBarcodeLessPro()
        {
            return TextUtils.isEmpty(allow_goods_without_bar_code) || allow_goods_without_bar_code.Equals("是");
        }

        public bool reportOpLog()
        {
            return !TextUtils.isEmpty(able_operate_log) && able_operate_log.Contains("收银日志");
        }

        public bool printAUDTicket()
        {
            return Is(pos_delete_goods_print_receipts);
        }

        public string getMaxHangupCount()
        {
            return allow_limit_max_reset_order_times ?? "";
        }

        public bool isHideTicketRealPrice()
        {
            return TextUtils.isEmpty(bulk_product_print_num_and_price) || bulk_product_print_num_and_price.Equals("否");
        }

        public bool registerWhenFacePay()
        {
            return Is(register_when_face_pay, "");
        }

        public bool loginWhenFacePay()
        {
            return registerWhenFacePay();
        }

        public bool enableSunmiOsd()
        {
            return Is(shop_video_ticket);
        }

        public bool allowDeliveryOrder()
        {
            return Is(allow_delivery_company);
        }

        public bool enableQuickCreatePro()
        {
            return Is(cashier_sale_no_barcode);
        }

        public string cameraBrand()
        {
            return cash_register_camera_brand;
        }

        public string getHiddenCateList()
        {
            return this.hide_productcategory_list;
        }

        public string getFixedPayment()
        {
            return this.cash_pos_receive_payment_customize;
        }

        public bool enableCustomLoosePrefix()
        {
            return Is(scatter_barcode_rule, "") && !TextUtils.isEmpty(scatter_barcode_rule_customize_prefix);
        }

        public string customLoosePrefix()
        {
            return scatter_barcode_rule_customize_prefix;
        }

        bool em(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        bool notEm(string text)
        {
            return !em(text);
        }

        public bool dynamicOpPassword()
        {
            return em(pos_dynamic_op_password) || Is(pos_dynamic_op_password, "");
        }

        public string getShoppeCode()
        {
            return Is(shoppe_code_switch) ? shoppe_code_value : null;
        }

        public bool getIsPrintHandTrick()
        {
            if (StringExtensions.IsEmpty(shift_printing_receipt)) shift_printing_receipt = "是";
            return Is(this.shift_printing_receipt);
        }

        public bool swipingCardSalesExpiredPro()
        {
            if (StringExtensions.IsEmpty(this.sales_expired_goods_card)) this.sales_expired_goods_card = "是";
            return Is(this.sales_expired_goods_card);
        }

        public bool getDiscountRequiresPasswordCard()
        {
            if (StringExtensions.IsEmpty(this.discount_requires_password_card)) this.discount_requires_password_card = "否";
            return Is(this.discount_requires_password_card);
        }

        public bool getIsOnlyMemberPayApplyVipPrice()
        {
            if (StringExtensions.IsEmpty(is_only_balance_payment_vip_price)) is_only_balance_payment_vip_price = "否";
            return Is(is_only_balance_payment_vip_price);
        }
    }
}
