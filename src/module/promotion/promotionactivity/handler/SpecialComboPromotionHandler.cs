using System;
using System.Linq;
using weltator.module.order;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 组合特价活动: a set is num units (at least 1) of every product in the activity's product list.
    /// Units in complete sets sell at the product's special_price; the gap per unit goes to
    /// PromotionSpecialComboDiffPrice. combinate_limit_count caps the sets when above 0.
    /// </summary>
    public class SpecialComboPromotionHandler : PromotionHandler
    {
        public SpecialComboPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        public override bool cancelPromotion()
        {
            var ret = false;
            foreach (var pro in OrderManager.Get().GetPros().Where(pro => getPromotionId().Equals(pro.PromotionId)))
            {
                pro.PromotionSpecialComboDiffPrice = 0;
                pro.PromotionId = "";
                pro.RemoveAttachValue("tip");
                ret = true;
            }
            return ret;
        }

        public override bool setup()
        {
            if (mPromotion == null) return false;
            var proMap = getConditionProMap();
            if (proMap.Count == 0) return false;
            var pros = OrderManager.Get().GetPros();
            var available = new Map<string, float>();
            foreach (var pro in pros.Where(isJoinable))
            {
                var key = pro.ProId + pro.StyleId;
                available.Put(key, available.Get(key) + pro.Num);
            }
            var sets = proMap.Min(item => (int)(available.Get(item.Key) / SetNum(item.Value)));
            if (mPromotion.getComboLimit() > 0) sets = Math.Min(sets, mPromotion.getComboLimit());
            if (sets <= 0) return false;
            // Units still to be taken per product.
            var left = new Map<string, float>();
            foreach (var item in proMap) left.Put(item.Key, sets * SetNum(item.Value));
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                if (!isJoinable(pro)) continue;
                var key = pro.ProId + pro.StyleId;
                if (left.Get(key) <= 0) continue;
                if (pro.Num > left.Get(key))
                {
                    var newPro = pro.Copy();
                    newPro.Num = DecimalUtils.Trim(pro.Num - left.Get(key), 4);
                    pro.Num = left.Get(key);
                    pros.Insert(++i, newPro);
                }
                // 会员折扣 gives way to the combination price, as in 组合活动.
                pro.cancelDiscount();
                pro.PromotionSpecialComboDiffPrice = Math.Max(pro.Price - proMap.Get(key).special_price, 0);
                pro.PromotionId = getPromotionId();
                pro.PutAttachValue("tip", mPromotion.activity_name);
                left.Put(key, left.Get(key) - pro.Num);
            }
            return true;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        private static float SetNum(PromotionPro pro)
        {
            return pro.num > 0 ? pro.num : 1;
        }

        /// <summary>
        /// A listed product that carries no other promotion, reduction or gift; a member discount
        /// may be overridden.
        /// </summary>
        private bool isJoinable(OrderPro pro)
        {
            return getConditionProMap().ContainsKey(pro.ProId + pro.StyleId) && !isExcept(pro)
                   && TextUtils.isEmpty(pro.PromotionId) && (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣"))
                   && !pro.HasReduceOfPromotion() && !pro.IsGift;
        }
    }
}
