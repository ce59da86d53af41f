/*
 * Keeps a process-wide cache of promotion plans, loaded lazily from the local promotion plan table
 * and replaced wholesale when fresh plans arrive, and answers price lookups against the plans
 * whose time window contains now. The singleton holds the list in mListPromotion; replace writes
 * memory and storage together, and getPromotionList fills it on first use. The three lookup
 * methods share one scan: walk plans in list order, skip those outside their window, build a
 * product key and return the first qualifying entry's price, or -1 when nothing qualifies.
 */
using System.Collections.Generic;

using weltator.module.database.dbhelper;
using weltator.module.database.tablemodel;
using weltator.module.order.model;
using weltator.module.product.model;
using weltator.util;

namespace weltator.module.promotion.promotionplan
{
    public class PromotionUtils
    {
        /// <summary>
        /// Null until the first load or replace; once set, getPromotionList returns it without
        /// reading the database again, so only replace brings in new plans.
        /// </summary>
        private List<PromotionPlan> mListPromotion;

        private static PromotionUtils sInstance = new PromotionUtils();

        public static PromotionUtils get()
        {
            return sInstance;
        }

        private PromotionUtils() { }

        public void replace(List<PromotionPlan> list)
        {
            mListPromotion = list;
            // The whole list is stored as one JSON row, so the cache and the stored copy hold the
            // same plans.
            DaoManager.Get().PromotionPlanDao().Update(new PromotionPlanTableModel(JsonUtils.toJson(list)));
        }

        public List<PromotionPlan> getPromotionList()
        {
            if (mListPromotion != null) return mListPromotion;
            // The cache is set to an empty list before querying, so a null or empty query result
            // still leaves a non-null cache and later calls skip the database.
            mListPromotion = new List<PromotionPlan>();
            List<PromotionPlanTableModel> data= Dao().Query();
            if (data == null) return mListPromotion;
            
            if (data.Count > 0)
            {
                // Only the first row is read; its content is the JSON list that replace writes.
                List<PromotionPlan> promotionList = JsonUtils.fromJson<List<PromotionPlan>>(data[0].content, false);
                if (promotionList != null) mListPromotion.AddRange(promotionList);
            }
            // With more than one stored row, all rows are deleted and the list taken from the
            // first row is written back as a single row.
            if (data.Count > 1)
            {
                Dao().DeleteAll();
                Dao().Update(new PromotionPlanTableModel(JsonUtils.toJson(mListPromotion)));
            }
            return mListPromotion;
        }

        /// <summary>
        /// 关于零价随机：当前时间存在某个 营销活动的时间内；
        /// </summary>
        public float ZeroPriceCasualGood(Product pro)
        {
            long currentTimeSeconds = DateUtils.getTimeStampSeconds();
            List<PromotionPlan> promotionPlanList = getPromotionList();
            if (promotionPlanList == null || promotionPlanList.Count == 0)
            {
                return -1;
            }
            foreach (PromotionPlan promotionPlan in promotionPlanList)
            {
                List<PromotionPlanPro> productList = promotionPlan.product_list;
                // Both bounds are strict and in seconds, so a plan is not active at exactly its
                // start_time or end_time.
                if (promotionPlan.start_time < currentTimeSeconds && currentTimeSeconds < promotionPlan.end_time)
                {
                    
                    foreach (PromotionPlanPro proTmp in productList)
                    {
                        // The key is proid plus "|" plus sku_no when set and not "0": proid 12
                        // with sku 3 gives "12|3", with sku "0" gives "12|".
                        string proId = pro.proid + "|";
                        if (!string.IsNullOrEmpty(pro.sku_no) && !pro.sku_no.Equals("0"))
                        {
                            proId += pro.sku_no;
                        }
                        if (proId.Equals(proTmp.product_id))
                        {
                            // Returns the first match among active plans, whatever its price
                            // compared with the product's own price.
                            return (float)proTmp.price;
                        }
                    }
                }
            }
            return -1;

       
        }


        /// <summary>
        /// 当前时间存在某个 营销活动的时间内，且原价>促销价；
        /// </summary>
        public float onSale(Product pro)
        {
            long currentTimeSeconds = DateUtils.getTimeStampSeconds();
            List<PromotionPlan> promotionPlanList = getPromotionList();
            if (promotionPlanList == null || promotionPlanList.Count == 0)
            {
                return -1;
            }
            foreach (PromotionPlan promotionPlan in promotionPlanList)
            {
                List<PromotionPlanPro> productList = promotionPlan.product_list;
                if (promotionPlan.start_time < currentTimeSeconds && currentTimeSeconds < promotionPlan.end_time)
                {
                    foreach (PromotionPlanPro proTmp in productList)
                    {
                        string proId = pro.proid + "|";
                        if (!string.IsNullOrEmpty(pro.sku_no) && !pro.sku_no.Equals("0"))
                        {
                            proId += pro.sku_no;
                        }
                        if (proId.Equals(proTmp.product_id))
                        {
                            // Only a plan price strictly below the product price trimmed to 2
                            // decimals counts; an equal or higher match is skipped and the scan
                            // continues.
                            if (proTmp.price.CompareTo(DecimalUtils.Trim(pro.price, 2)) < 0)
                            {
                                return (float)proTmp.price;
                            }

                        }
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// 当前时间存在某个 营销活动的时间内，且原价>促销价；
        /// </summary>
        public float onSale(OrderPro pro)
        {
            long currentTimeSeconds = DateUtils.getTimeStampSeconds();
            List<PromotionPlan> promotionPlanList = getPromotionList();
            if (promotionPlanList == null || promotionPlanList.Count == 0)
                return -1;

            foreach (PromotionPlan promotionPlan in promotionPlanList)
            {
                List<PromotionPlanPro> productList = promotionPlan.product_list;
                if (promotionPlan.start_time < currentTimeSeconds && currentTimeSeconds < promotionPlan.end_time)
                {
                    foreach (PromotionPlanPro proTmp in productList)
                    {
                        string proId = pro.ProId + "|";
                        // Same key rule as for Product, using ProId and StyleId.
                        if (!string.IsNullOrEmpty(pro.StyleId) && !pro.StyleId.Equals("0"))
                        {
                            proId += pro.StyleId;
                        }
                        if (proId.Equals(proTmp.product_id))
                        {
                            // E.g. a plan price of 8.5 against an item price of 10 stores a
                            // difference of 1.5 and this plan's number on the item and returns
                            // 8.5; when nothing qualifies the item is left unchanged.
                            float discountValue = DecimalUtils.Trim(proTmp.price, 2);
                            if (discountValue.CompareTo(pro.Price) < 0)
                            {
                                pro.PromotionDiffPrice = (pro.Price - discountValue);
                                pro.PromotionPlanNo = promotionPlan.no;
                                return discountValue;
                            }
                        }
                    }
                }
            }
            return -1;


        }

        private PromotionPlanDao Dao() {
            return DaoManager.Get().PromotionPlanDao();
        }
    }
}
