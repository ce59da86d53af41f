/*
 * Carries promotion plans in list rather than in result.
 */
using weltator.module.promotion.promotionplan;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class PromotionPlanListResult : BaseResult
    {
        public List<PromotionPlan> list { get; set; }
    }
}
