/*
 * A paged product list. The Result class is declared at namespace level, so types in
 * weltator.net.Result that name Result without a nested class of their own resolve to it.
 */
using weltator.module.product.model;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class ProListResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class Result
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public string latest_version_id { get; set; }
        public List<string> undiscount_pro { get; set; }
        public List<Product> data { get; set; }
        /// <summary>
        /// 一物多码会返回
        /// </summary>
        public string code { get; set; }
        public string price { get; set; }
        public string use_limit { get; set; }
    }
}
