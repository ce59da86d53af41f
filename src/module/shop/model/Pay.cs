using weltator.module.order.model;

namespace weltator.module.shop.model
{
    public class Pay
    {
        public string name;
        public float price;//支付金额
        public string type;//支付方式类型（微信支付/支付宝支付）
        public string pay_no;
        public float fee;//手续费
        public float fee_back_price;//退手续费的金额
        public string openid;
        public string sn;
        public string pay_type;//支付方式（扫码枪支付/刷脸支付）
        public bool is_coupon;//是否优惠券支付: true是/false否

        public Pay(PayMethod pay)
        {
            this.fee = pay.fee;
            this.fee_back_price = pay.fee_back_price;
            this.type = pay.type;
            this.name = pay.name;
            this.price = pay.price;
            if (!string.IsNullOrEmpty(pay.pay_no))
            {
                this.pay_no = pay.pay_no;
                if (!string.IsNullOrEmpty(pay.auth_code))
                {
                    this.pay_type = pay.is_face_pay ? "face_pay" : "micro_pay";
                }
            }
            this.is_coupon = pay.is_coupon;
            this.openid = pay.openid;
            this.sn = pay.sn;
        }
    }
}
