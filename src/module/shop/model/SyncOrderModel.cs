using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.member.model;
using weltator.dorvovik;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.shop.model
{
    public class SyncOrderModel
    {


        public OrderInfo order_info;
        public VipInfo vip_info;
        public VipPayInfoModel bonus_info;
        public string print_data;
        public IotParams iot_params;
        public List<Pay> order_pay = new List<Pay>();
        public List<Pro> order_pro = new List<Pro>();

        public void setUpdateBonusInfo(VipPayInfoModel updateBonusInfo)
        {
            this.bonus_info = updateBonusInfo;
        }

        public void SetPrintData(string printdata)
        {
            this.print_data = printdata;
        }
        public SyncOrderModel(Order order)
        {
            if (order.sale_staff != null)
            {
                foreach (OrderPro orderPro in order.pro_list.Where(orderPro => orderPro.SaleStaff == null))
                {
                    orderPro.SaleStaff = order.sale_staff;
                }
            }
            this.order_info = new OrderInfo(order);
            if (order.isLogined()) this.vip_info = new VipInfo(order.member);
            foreach (OrderPro orderPro in order.pro_list)
            {
                this.order_pro.Add(new Pro(orderPro));
            }
            foreach (PayMethod payMethod in order.pay_list)
            {
                this.order_pay.Add(new Pay(payMethod));
            }
            if (QtUtils.Enable())
            {
                this.iot_params = new IotParams();
                string payNo = "";
                string customerId = "";
                for (var i = order.pay_list.Count - 1; i >= 0; i--)
                {
                    PayMethod payMethod = order.pay_list[i];
                    string payName = payMethod.name;
                    if (payName.Equals("支付宝支付"))
                    {
                        customerId = payMethod.openid;
                        payNo = payMethod.pay_no;
                    }
                    else if (payName.Equals("微信支付"))
                    {
                        if (string.IsNullOrEmpty(payNo))
                        {
                            customerId = payMethod.openid;
                            payNo = payMethod.pay_no;
                        }
                    }
                    if (payMethod.type.Equals("支付"))
                    {
                        string src = "other";
                        if (payMethod.is_face_pay)
                        {
                            src = "face";
                        }
                        else if (payMethod.is_barcode_pay)
                        {
                            src = "barcode";
                        }
                        iot_params.trade_source = src;
                    }
                }

                var orderNo = order.getNo();
                this.iot_params.no = QtUtils.Get().getTradeNoPayOrderNo(orderNo);
                this.iot_params.pay_no = payNo;
                try
                {
                    this.iot_params.biz_tid = QtUtils.Get().GetBizTid();
                }
                catch (Exception)
                {
                }
                this.iot_params.app_id = "YOUR_ALIPAY_APP_ID";
                this.iot_params.biz_app_id = "YOUR_ALIPAY_APP_ID";
                this.iot_params.pay_status = "success";
                this.iot_params.shop_id = ShopConfigUtils.get().GetShop().id;

                if (!String.IsNullOrEmpty(customerId))
                {
                    this.iot_params.ali_customer_id = customerId;
                }
                iot_params.change_price = order.change_price;
                iot_params.save_price = order.save_price;
            }
        }
    }
}
