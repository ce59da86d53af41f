/*
 * Gives a fixed promotional unit price to products bought in whole multiples of a per-product
 * quantity. setup sums eligible quantities per ProId+StyleId key and rounds each sum down to a
 * multiple of the result product's per_order_limit. It then hands that matched quantity out to
 * order lines in list order, storing the per-unit difference in PromotionStagedDiffPrice and
 * tagging the line. cancelPromotion clears that difference and the tag on every line carrying this
 * promotion's id.
 */
using System;

using weltator.util;
using weltator.module.order;
using weltator.module.order.model;

namespace weltator.module.promotion.promotionactivity.handler
{
	public class MeetCountReducePromotionHandler : PromotionHandler
	{
		public MeetCountReducePromotionHandler(PromotionActivity promotion) : base(promotion)
		{

		}

		public override bool cancelPromotion()
		{
			var ret = false;
			var pros = OrderManager.Get().GetPros();
			foreach(var pro in pros)
			{
				if(!TextUtils.isEmpty(pro.PromotionId) && pro.PromotionId.Equals(getPromotionId()))
				{
					pro.PromotionStagedDiffPrice = 0;
					pro.PromotionId = "";
					ret = true;
				}
			}
			return ret;
		}

		public override bool setup()
		{
			if(mPromotion == null) return false;
			var ret = false;
			var pros = OrderManager.Get().GetPros();
			var map = getResultProMap();
			// Three maps keyed by ProId+StyleId hold the summed quantity, the group size from
			// per_order_limit and the promotional price trimmed to 2 decimals. The last two come
			// from the result product and are set once per key.
			var counter = new Map<string, float> ();
			var counterLimit = new Map<string, float> ();
			var counterPrice = new Map<string, float> ();
			foreach(var pro in pros)
			{
				// 是否激活
				if(!isOnSale(pro))
				{
					continue;
				}
				// 从未参与过其他促销或优惠活动
				if(!TextUtils.isEmpty(pro.PromotionId) || pro.HasDiscounts() || pro.IsUnDiscount())
				{
					continue;
				}
				var key = pro.ProId + pro.StyleId;
				if(!map.ContainsKey(key)) {
					continue;
				}
				var resultPro = map.Get(key);
				var number = pro.Num;
				if(!counter.ContainsKey(key))
				{
					counter.Put(key, 0, KeyAlreadyExistAction.REPLACE);
				}
				if(!counterLimit.ContainsKey(key))
				{
					counterLimit.Put(key, resultPro.per_order_limit, KeyAlreadyExistAction.REPLACE);
				}
				if(!counterPrice.ContainsKey(key))
				{
					counterPrice.Put(key, DecimalUtils.Trim(resultPro.price, 2), KeyAlreadyExistAction.REPLACE);
				}
				counter.Put(key, counter.Get(key) + number, KeyAlreadyExistAction.REPLACE);
			}

			var matches = new Map<string, float> ();
			foreach(var item in counter)
			{
				var proId = item.Key;
				if(!counterLimit.ContainsKey(proId))
					continue;
				var count = item.Value;
				var limit = counterLimit.Get(proId); // 10
				// Rounds down to whole groups: 25 units with a limit of 10 make 2 groups, so 20
				// units get the price and 5 do not.
				var number = (int)(count / limit);
				matches.Put(proId, (number * limit), KeyAlreadyExistAction.REPLACE);
			}

			for(var i=0; i<pros.Count; i++) {
				var pro = pros[i];
				if(!isOnSale(pro))
					continue;
				if(!TextUtils.isEmpty(pro.PromotionId) || pro.IsGift || pro.HasReduceOfPromotion() || pro.IsUnDiscount())
				{
					continue;
				}
				var key = pro.ProId + pro.StyleId;
				if(!matches.ContainsKey(key))
					continue;
				var limit = counterLimit.Get(key);
				var total = pro.Num;
				var remainingCount = matches.Get(key);
				if(remainingCount<=0)
					continue;
				var usedCount = remainingCount;
				
				var price = counterPrice.Get(key);
				var proPrice = pro.Price;
				// Lines already at or below the promotional price are skipped, and the matched
				// quantity stays for later lines of the key.
				if(price >= proPrice)
					continue;
				var diffPrice = proPrice - price;
				// Say 20 units are matched and one key has lines of 15 and 8. The first line is
				// tagged whole and leaves 5, and the second is split into a tagged 5 and an
				// untagged 3.
				if (DecimalExtensions.ToDecimal (remainingCount, 4) >= DecimalExtensions.ToDecimal (total, 4)) {
					pro.PromotionId = getPromotionId ();
					pro.PromotionStagedDiffPrice = diffPrice;
					usedCount = total;
				} else {
					var firstCount = DecimalUtils.Trim (remainingCount, 4);
					var lastCount = DecimalUtils.Trim (total - remainingCount, 4);
					var newPro = pro.Copy ();
					pro.Num = firstCount;
					newPro.Num = lastCount;
					newPro.PromotionId = "";
					pro.PromotionStagedDiffPrice = diffPrice;
					pro.PromotionId = getPromotionId();
					// The post-increment inserts the untagged copy at the line's old index, ahead
					// of it, and moves i on, so neither line is visited again. usedCount stays at
					// remainingCount, so this key's quantity drops to zero.
					var nextIndex = i++;
					pros.Insert (nextIndex, newPro);
				}
				remainingCount -= usedCount;
				matches.Put(key, remainingCount, KeyAlreadyExistAction.REPLACE);
				ret = true;
			}
			return ret;
		}

		public override double TrialDiscount(OrderPro pro) {
			return pro.Price;
		}

		private bool isOnSale(OrderPro pro)
		{
			if(isExcept(pro))
			{
				return false;
			}
			var conditionType = getConditionType ();
			if (conditionType.Equals ("all")) {
				return true;
			}
			if (conditionType.Equals ("product")) {
				var key = pro.ProId + pro.StyleId;
				return getResultProMap().ContainsKey(key);
			}
			var condition = "";
			if(conditionType.Equals("category"))
			{
				condition = pro.CateId;
			} else if(conditionType.Equals("supplier"))
			{
				condition = pro.SupplierId;
			}
			var conditionMap = getConditionMap();
			return conditionMap != null && conditionMap.ContainsKey(condition);
		}
	}
}
