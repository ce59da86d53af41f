/*
 * Applies a buy-N or spend-X percentage discount to order lines, using the promotion's tiers.
 * setup first pools the quantity of each eligible product and style. It then carves those pools
 * into tier-sized matches and walks the order lines, tagging them through setDiscount and
 * splitting a line when a match covers only part of it. Combination promotions skip this path and
 * go through SetCombinationMeetDiscount, which pools all listed products together and applies one
 * tier. cancelPromotion undoes the discount on every line tagged with this promotion's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using weltator.util;
using weltator.module.order;
using weltator.module.order.model;

namespace weltator.module.promotion.promotionactivity.handler
{
	public class MeetCountDiscountPromotionHandler : PromotionHandler
	{
		public MeetCountDiscountPromotionHandler(PromotionActivity promotion) : base(promotion)
		{

		}

		/// <summary>
		/// Returns true if at least one line carried this promotion's id. Those lines get their
		/// discount cancelled and their tag cleared, so setup's eligibility checks accept them
		/// again.
		/// </summary>
		public override bool cancelPromotion()
		{
			var ret = false;
			var pros = OrderManager.Get().GetPros();
			foreach(var pro in pros)
			{
				if(!TextUtils.isEmpty(pro.PromotionId) && pro.PromotionId.Equals(getPromotionId()))
				{
					pro.cancelDiscount();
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
			var list = getFullFold();
			// Without tiers nothing can match, and a null list is treated the same way.
			if(list==null || list.Count == 0) return false;
			// 组合
			if(mPromotion.isCombination) return SetCombinationMeetDiscount (list);
			// 非组合
			var rate = mPromotion.discount_rate;
			var pros = OrderManager.Get().GetPros();
			var order = OrderManager.Get().GetOrder();
			var isLogined = order.isLogined();
			var sharedVipDiscount = mPromotion.SharedVipDiscount ();
			var discountAfterDiscount = mPromotion.getDiscountAfterDiscount ();
			var discountAfterDiscountOut = isLogined && sharedVipDiscount && discountAfterDiscount;
			var isFullAmountPromotion = !TextUtils.isEmpty(mPromotion.rule_type) && mPromotion.rule_type.Equals("full_amount");

			// counter holds the summed quantity per ProId+StyleId key, so several lines of one
			// product and style count toward a single threshold. referenceMap keeps the last such
			// line, and its Price stands for the whole key in the amount rule.
			var counter = new Map<string, float> ();
			var referenceMap = new Map<string, OrderPro> ();
			foreach(var pro in pros)
			{
				var key = pro.ProId + pro.StyleId;
				// 是否激活
				if(!isOnSale(pro))
				{
					continue;
				}
				// 从未参与过其他促销或优惠活动
				if(!TextUtils.isEmpty(pro.PromotionId) || pro.IsGift || pro.IsDiscounted() || pro.isMarkdownOfPromotion() || pro.IsUnDiscount())
				{
					continue;
				}
				var num = pro.Num;
				if(counter.ContainsKey(key))
				{
					num += counter.Get(key);
				}
				counter.Put(key, num, KeyAlreadyExistAction.REPLACE);
				referenceMap.Put(key, pro, KeyAlreadyExistAction.REPLACE);
			}
			var matches = new Map<string, List<FullFold>> ();
			// Tiers are tried in list order, and each takes as many matches as the remaining pool
			// allows before the next tier sees the rest.
			foreach(var fold in list) {
				// The keys are copied with ToArray because the inner loops remove exhausted keys
				// from counter during the iteration.
				foreach(string key in counter.Keys.ToArray ()) {
					var num = 0f;
					if(isFullAmountPromotion) { // 满X格
						while((num = counter.Get(key)) > 0) {
							var amountLimit = fold.getAmount(); // 5
							var referencePro = referenceMap.Get(key);
							var referencePrice = referencePro.Price; // 2
							if(num * referencePrice < amountLimit)
								break;
							// 打折
							var discount = DecimalUtils.Trim(fold.getValue() * 10, 4);
							if(discount<=0 || discount>=10)
								break;
							// Finds the smallest count whose price reaches the limit. With a limit
							// of 5 and a price of 2, count 1 gives 2, count 2 gives 4 and count 3
							// gives 6, so 3 units form one match and are taken from the pool.
							var count = 1;
							while(count <= num) {
								var beforeMatchTotalAmount = DecimalUtils.Trim(count * referencePrice, 2);
								if(beforeMatchTotalAmount >= amountLimit) {
									break;
								}
								count++;
							}
							if(!matches.ContainsKey(key)) {
								matches.Put(key, new List<FullFold>(), KeyAlreadyExistAction.REPLACE);
							}
							var folds = matches.Get(key);
							var resultFold = new FullFold();
							resultFold.setCount(count);
							resultFold.setDiscountRate(discount);
							folds.Add(resultFold);
							var surplus = num - count;
							if (DecimalUtils.Trim2decimal (surplus, 4) <= 0) {
								counter.Remove (key);
							} else {
								counter.Put (key, surplus, KeyAlreadyExistAction.REPLACE);
							}
						}
					} else { // 满X件
						while((num = counter.Get(key)) > 0) { // 仍有商品
							var countLimit = fold.getCount(); // 3
							// With 7 units and a limit of 3, this loop records two matches of 3
							// and leaves 1 in the pool for the next tier.
							if(num <= 0 || countLimit <=0 || num < countLimit) { // 不满足折扣
								break;
							}
							// 打折
							var discountValue = DecimalUtils.Trim(fold.getValue(), 4);
							if(discountValue<=0 || discountValue>=10) {
								break;
							}
							if(!matches.ContainsKey(key)) {
								matches.Put(key, new List<FullFold>(), KeyAlreadyExistAction.REPLACE);
							}
							var folds = matches.Get(key);
							var resultFold = new FullFold();
							resultFold.setCount(countLimit);
							resultFold.setDiscountRate(discountValue);
							folds.Add(resultFold);
							var surplus = num - countLimit;
							if (DecimalUtils.Trim2decimal (surplus, 4) <= 0) {
								counter.Remove (key);
							} else {
								counter.Put (key, surplus, KeyAlreadyExistAction.REPLACE);
							}
						}
					}
				}
			}
			if(matches.Count == 0) return false;
			// An index loop is used because split-off lines are inserted right after the current
			// one and must be visited in turn.
			for(var i=0; i<pros.Count; i++) {
				var pro = pros[i];
				if(!TextUtils.isEmpty(pro.PromotionId) || pro.IsGift || pro.IsDiscounted() || pro.isMarkdownOfPromotion() || pro.IsUnDiscount())
				{
					continue;
				}
				var key = pro.ProId + pro.StyleId;
				if(!matches.ContainsKey(key))
					continue;
				var folds = matches.Get(key);
				// Only the first match with count left is used per line. Matches are FullFold
				// objects shared by all lines of the key, and setCount writes back what is left,
				// so the next line continues from there.
				foreach(var fold in folds) {
					var remainingCount = fold.getCount();
					if(remainingCount<=0)
						continue;
					var total = pro.Num;
					var discountRate = fold.getValue();
					// In the amount rule the whole line is discounted whatever its size, so
					// remainingCount can drop below zero, and that match is skipped for later
					// lines.
					if (isFullAmountPromotion ||  DecimalExtensions.ToDecimal (remainingCount, 4) >= DecimalExtensions.ToDecimal (total, 4)) {
						remainingCount -= total;
						setDiscount (pro, discountRate, "满件折扣");
					} else {
						// For partial cover, take a match of 3 and a line of 5: this line keeps 3
						// and is discounted, and an untagged copy of 2 is inserted after it to
						// take a later match or stay at full price.
						var firstCount = DecimalUtils.Trim (remainingCount, 4);
						var lastCount = DecimalUtils.Trim (total - firstCount, 4);
						remainingCount -= firstCount;
						var newPro = pro.Copy ();
						pro.Num = firstCount;
						newPro.Num = lastCount;
						newPro.PromotionId = "";
						setDiscount (pro, discountRate, "满件折扣");
						pros.Insert (i + 1, newPro);
					}
					fold.setCount (remainingCount);
					break;
				}
				// ret turns true for every line whose key matched, even when all of its matches
				// were already used up.
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Sorts the tiers by threshold, highest first, so the first tier the pooled totals reach
		/// is the highest one. Every pooled line then gets that tier's rate and the method returns
		/// true, or it returns false when no tier is reached.
		/// </summary>
		public bool SetCombinationMeetDiscount(List<FullFold> list)
		{
			var pros = OrderManager.Get().GetPros();
			var proList = mPromotion.pro_result;
			var order = OrderManager.Get().GetOrder();
			var isLogined = order.isLogined();
			var sharedVipDiscount = mPromotion.SharedVipDiscount ();
			var discountAfterDiscount = mPromotion.getDiscountAfterDiscount ();
			var discountAfterDiscountOut = isLogined && sharedVipDiscount && discountAfterDiscount;
			var isFullAmountPromotion = !TextUtils.isEmpty(mPromotion.rule_type) && mPromotion.rule_type.Equals("full_amount");
			if(isFullAmountPromotion) { // 满X格
				list.Sort (delegate(FullFold o1, FullFold o2) {
					return o2.getAmount().CompareTo(o1.getAmount());
				});
			} else {
				list.Sort (delegate(FullFold o1, FullFold o2) {
					return o2.getCount().CompareTo(o1.getCount());
				});
			}
			var count = 0f;
			var allPrice = 0f; // 满X格
			var arrays = new List<OrderPro> ();
			// Order lines are matched to promotion products by ProId only, so all styles of a
			// listed product are pooled, each line once.
			foreach(var comb in proList.SelectMany(promotionPro => pros, (promotionPro, pro) => new{promotionPro, pro})
				.Where(c => isOnSale(c.pro))
				.Where(c => string.IsNullOrEmpty(c.pro.PromotionId) && !c.pro.IsGift && !c.pro.IsDiscounted() && !c.pro.isMarkdownOfPromotion() && !c.pro.IsUnDiscount())
				.Select(c => new {pair = c, key = c.pro.ProId + c.pro.StyleId})
				.Where(c => c.pair.promotionPro.proid.Equals(c.pair.pro.ProId))
				.Select(c => c.pair.pro))
			{
				// A line can pair with several pro_result entries that share its ProId, so the
				// reference check counts each line only once in the totals.
				if(arrays.Any(line => ReferenceEquals(line, comb))) continue;
				arrays.Add(comb);
				allPrice += DecimalUtils.Trim (comb.GetTotalOriginalPrice (), 2);
				count += comb.Num;
			}
			// 满X格
			if(isFullAmountPromotion) {
				foreach(var fold in list.Where(fullFold => allPrice >= fullFold.amount))
				{
					foreach(var comb in arrays)
					{
						// Only the amount rule cancels a line's VIP price, and only when the
						// promotion does not share with VIP discounts; the count rule leaves the
						// VIP price alone.
						if(!sharedVipDiscount)
						{
							if(comb.UseVipPrice())
							{
								comb.CancelVipPrice();
							}
						}
						setDiscount(comb, fold.rate, "满件折扣");
					}
					return true;
				}
			} else {
				foreach(var fold in list.Where(fullFold => count >= fullFold.count))
				{
					foreach(var comb in arrays)
					{
						setDiscount(comb, fold.rate, "满件折扣");
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the unit price unchanged; no discount is estimated.
		/// </summary>
		public override double TrialDiscount(OrderPro pro) {
			return pro.Price;
		}

		/// <summary>
		/// An excluded line is never on sale. Otherwise the condition type decides: "all" accepts
		/// every line, "product" looks up the ProId+StyleId key in the condition product map, and
		/// "category" or "supplier" look up CateId or SupplierId in the condition map. Any other
		/// type looks up an empty string, and a null map rejects the line.
		/// </summary>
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
				return getConditionProMap().ContainsKey(key);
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
