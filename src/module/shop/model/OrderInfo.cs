using weltator.module.member.model;
using weltator.module.order.model;
using weltator.util;
using System;

namespace weltator.module.shop.model
{
    public class OrderInfo
    {
        public string create_time;
        public string finish_time;
        public string no;
        public float original_price;//原价
        public float price;//实付金额
        public string serial_no;//流水单号
        public string staff_id;//员工ID
        public string vip_no;//会员编号
        public string remark;//备注
        public string change_price;//抹零
        public string shoppe_code;//小票交班识别码

        public OrderInfo(Order order)
        {
            this.create_time = order.create_time;
            this.finish_time = order.finish_time;
            this.original_price = order.getProOriginalPrice();
            this.price = order.getPayTypePrice();
            this.serial_no = order.getSerialNoStr();
            if (order.isLogined())
            {
                this.vip_no = order.member.vip_no;
            }
            if (order.staff != null)
            {
                this.staff_id = order.staff.id;
            }

            this.remark = order.remark;
            this.no = order.getNo();
            decimal orderPriChange = DecimalUtils.Trim2decimal(order.change_price, 2);
            if (orderPriChange > Decimal.Zero)
            {
                this.change_price = orderPriChange.ToString("F");
            }
            if (!StringExtensions.IsEmpty(order.shoppe_code))
            {
                this.shoppe_code = order.shoppe_code;
            }
        }
    }
}
