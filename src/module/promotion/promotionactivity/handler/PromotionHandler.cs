/*
 * Base for the promotion handlers. It holds the promotion activity and passes lookups through to
 * it, so subclasses read tiers, product maps and conditions through these methods. setDiscount
 * applies a rate to a line and tags it with the promotion id. Subclass setup methods check that
 * tag to skip lines already claimed, and cancelPromotion uses it to find the lines to undo.
 */
using System.Collections.Generic;

using weltator.util;
using weltator.module.order.model;
using weltator.module.promotion;

namespace weltator.module.promotion.promotionactivity.handler
{
	public abstract class PromotionHandler
	{
		protected PromotionActivity mPromotion;
		public PromotionHandler(PromotionActivity promotion)
		{
			this.mPromotion = promotion;
		}
		public void setDiscount(OrderPro product, float discount_rate, string discount_from)
		{
			product.SetDiscountRate(discount_rate, discount_from);
			product.PromotionId = mPromotion.id;
		}
		public bool hasResultPro()
		{
			return mPromotion.hasResultPro();
		}
		public List<PromotionPro> getProCondition()
		{
			return mPromotion.getConditionPro();
		}
		public List<PromotionPro> getProResult()
		{
			return mPromotion.getResultPro();
		}
		public Map<string, PromotionPro> getConditionProMap()
		{
			return mPromotion.getConditionProMap();
		}
		public Map<string, PromotionPro> getResultProMap()
		{
			return mPromotion.getResultProMap();
		}
		public Map<string, PromotionCondition> getConditionMap()
		{
			return mPromotion.getConditionMap();
		}
		/// <summary>
		/// A null condition type becomes an empty string, so subclasses can call Equals on the
		/// result.
		/// </summary>
		public string getConditionType()
		{
			var conditionType = mPromotion.getConditionType();
			return conditionType == null ? "" : conditionType;
		}
		public bool hasConditionPro()
		{
			return mPromotion.hasConditionPro();
		}
		public string getPromotionId()
		{
			return mPromotion.id;
		}
		public List<FullFold> getFullFold()
		{
			return mPromotion.getFullFold();
		}
		public bool isExcept(OrderPro pro)
		{
			return mPromotion.isExcept(pro);
		}
		public abstract bool cancelPromotion();
		//返回真,表示需要刷新
		//返回假,表示只需要重新计价
		public abstract bool setup();
		/// <summary>
		/// The MeetCountDiscount, MeetCountReduce and MeetPriceReduce handlers all return the
		/// line's Price unchanged.
		/// </summary>
		public abstract double TrialDiscount(OrderPro pro);
	}
}
