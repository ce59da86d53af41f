/*
 * Gives an order-level cash reduction when the original total of the eligible lines reaches a
 * tier's threshold. The reduction is added to the order as a separate pay method carrying the
 * promotion id. The eligible lines are only tagged with that id, not repriced. cancelPromotion
 * removes those pay methods and clears the tags.
 */
using System;
using System.Collections.Generic;

using weltator.module.order;
using weltator.module.order.model;

using weltator.util;

namespace weltator.module.promotion.promotionactivity.handler
{
	// 订单:订单价前满,达到条件进行优惠
	public class MeetPriceReducePromotionHandler : PromotionHandler
	{
		public MeetPriceReducePromotionHandler(PromotionActivity promotion) : base(promotion)
		{

		}

		public override bool cancelPromotion()
		{
			var changed = false;
			var order = OrderManager.Get().GetOrder();
			var payList = order.pay_list;
			var promotionId = getPromotionId();
			// Only pay methods that carry this promotion id and are of the meet-price-reduce kind
			// are removed; other pay methods with the same id stay.
			payList.RemoveAll((payMethod) => {
				var localPromotionId = payMethod.promotion_id;
				var remove = false;
				// 是这个活动的优惠信息
				if(!TextUtils.isEmpty(localPromotionId) && 
					promotionId.Equals(localPromotionId))
				{
					// 付款方式是订单批量优惠,则移除
					if(payMethod.isMeetPriceReducePromotionPay())
					{
						changed = true;
						remove = true;
					}
				}
				return remove;
			});

			var productList = order.pro_list;
			foreach(var orderPro in productList) {
				var proPromotionId = orderPro.PromotionId;
				if(!TextUtils.isEmpty(proPromotionId) && proPromotionId.Equals(promotionId)) {
					orderPro.PromotionId = "";
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// 根据满足优惠的规则订立订单中满足优惠的商品
		/// </summary>
		/// <returns>是否处理了订单</returns>
		public override bool setup()
		{
			if(mPromotion == null) return false;
			var ret = false;
			var pros = OrderManager.Get().GetPros();
			var totalPrice = 0f;
			var satisfiedPrice = 0f;
			var proList = new List<OrderPro>();
			foreach (var pro in pros) {
				// totalPrice covers every line, eligible or not. satisfiedPrice covers only
				// eligible, untagged lines.
				totalPrice += pro.GetTotalOriginalPrice ();
				if(!isOnSale(pro))
				{
					continue;
				}
				if(!TextUtils.isEmpty(pro.PromotionId) || pro.HasDiscounts() || pro.IsUnDiscount())
				{
					continue;
				}
				satisfiedPrice += pro.GetTotalOriginalPrice ();
				proList.Add (pro);
			}
			var folds = getFullFold();
			// Tiers are sorted by reduction value, largest first, and the first tier whose
			// threshold (getCount) the eligible total reaches is used. With an eligible 120 and
			// tiers of 50 off at 200 and 20 off at 100, the 50 tier fails and 20 is applied.
			folds.Sort (delegate(FullFold o1, FullFold o2) {
				return o2.getValue().CompareTo(o1.getValue());
			});
			var promotionId = getPromotionId ();
			foreach(var fold in folds) {
				var limitPrice = fold.getCount();
				// 当满足范围才可以使用
				if(satisfiedPrice >= limitPrice) {
					var reducePrice = fold.getValue ();
					// 减少金额不能低于总金额
					if (totalPrice <= reducePrice || reducePrice <= 0) {
						continue;
					}
					OrderManager.Get().addPay (PayMethod.newMeetPriceReducePayMethod (reducePrice, promotionId));
					foreach (var pro in proList) {
						pro.PromotionId = promotionId;
						// ret becomes true only through tagging, so it stays false when proList is
						// empty.
						ret = true;
					}
					break;
				}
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
