namespace weltator.module.shop.model
{
    public class IotParams
    {


        public string trade_source { get; set; }

        public string no { get; set; }

        public string pay_no { get; set; }
        public string biz_tid { get; set; }
        public string app_id { get; set; }
        public string biz_app_id { get; set; }
        public string pid { get; set; }
        public string smid { get; set; }
        public string ali_customer_id { get; set; }
        public string pay_status { get; set; }
        public string shop_id { get; set; }
        public float change_price { get; set; }
        public float save_price { get; set; }
    }
}
