using System.Linq;
using weltator.module.order;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 第二件打折: of every two units of one ProId+StyleId the second pays second_pro_discount (a
    /// fraction). Both units of a pair carry the pair's average rate, so a line holds whole pairs;
    /// an odd unit left over is split off and stays free for other activities.
    /// </summary>
    public class SecondDiscountPromotionHandler : PromotionHandler
    {
        public SecondDiscountPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        public override bool cancelPromotion()
        {
            var ret = false;
            foreach (var pro in OrderManager.Get().GetPros().Where(pro => getPromotionId().Equals(pro.PromotionId)))
            {
                pro.cancelDiscount();
                pro.PromotionId = "";
                ret = true;
            }
            return ret;
        }

        public override bool setup()
        {
            if (mPromotion == null) return false;
            var rate = DecimalUtils.Parse(mPromotion.second_pro_discount);
            if (rate <= 0 || rate >= 1) return false;
            var pairRate = DecimalUtils.Trim((1 + rate) / 2, 5);
            var pros = OrderManager.Get().GetPros();
            // Units per product, then the units that make whole pairs: 5 units give 4.
            var paired = new Map<string, float>();
            foreach (var pro in pros.Where(isJoinable))
            {
                var key = pro.ProId + pro.StyleId;
                paired.Put(key, paired.Get(key) + pro.Num);
            }
            foreach (var key in paired.Keys.ToArray()) paired.Put(key, (int)(paired.Get(key) / 2) * 2);
            var ret = false;
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                if (!isJoinable(pro)) continue;
                var key = pro.ProId + pro.StyleId;
                var left = paired.Get(key);
                if (left <= 0) continue;
                if (pro.Num > left)
                {
                    // Line of 3 with 2 left: 2 stay here, a copy of 1 goes right after it.
                    var newPro = pro.Copy();
                    newPro.Num = DecimalUtils.Trim(pro.Num - left, 4);
                    pro.Num = left;
                    pros.Insert(++i, newPro);
                }
                setDiscount(pro, pairRate, "第二件打折");
                paired.Put(key, left - pro.Num);
                ret = true;
            }
            return ret;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// In scope, not weighed, and not yet reduced by anything.
        /// </summary>
        private bool isJoinable(OrderPro pro)
        {
            return mPromotion.isOnSale(pro) && TextUtils.isEmpty(pro.PromotionId) && !pro.IsLoose && !pro.IsGift
                   && !pro.IsDiscounted() && !pro.HasReduceOfPromotion() && !pro.IsUnDiscount();
        }
    }
}
