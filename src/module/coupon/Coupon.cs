/*
 * Plain property bag for one coupon; it holds strings and a float price and has no behavior or
 * validation.
 */
namespace weltator.module.coupon
{
    public class Coupon
    {
        public string name { get; set; }
        public string type { get; set; }
        public float price { get; set; }
        public string bar_code { get; set; }
        public string remark { get; set; }
        public string qr_code_url { get; set; }
        public string bottom_text { get; set; }
        public string id { get; set; }
    }
}
