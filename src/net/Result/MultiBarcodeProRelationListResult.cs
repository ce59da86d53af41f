/*
 * Wraps one page of MultiBarcodeProRelation entries along with total, per_page, current_page and
 * last_page, under a nested Result.
 */
using weltator.module.product.model;
using weltator.net.Result;
using System.Collections.Generic;

namespace weltator.net.result
{
    public class MultiBarcodeProRelationListResult : BaseResult
    {
        public class Result
        {
            public int total { get; set; }
            public int per_page { get; set; }
            public int current_page { get; set; }
            public int last_page { get; set; }
            public List<MultiBarcodeProRelation> data { get; set; }
        }
        public Result result { get; set; }
    }
}
