/*
 * Holds the promotion activities in result.activity; template_list is a public field of untyped
 * objects.
 */
using weltator.module.promotion.promotionactivity;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class PromotionListResult : BaseResult
    {
        public class Result
        {
            public List<object> template_list;

            public List<PromotionActivity> activity { get; set; }
        }

        public Result result { get; set; }
    }
}
