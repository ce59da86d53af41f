using System.Collections.Generic;
using System.Linq;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.order
{
    public partial class OrderManager
    {
        /// <summary>
        /// 合并和排序. merge folds a line into an earlier equal one (both with a barcode); resort puts
        /// the lines of one product next to its first line, keeping the order otherwise. Promotions,
        /// recount and saving are left to the caller.
        /// </summary>
        public void MergeAndResortPros(bool merge = true, bool resort = true)
        {
            var pros = GetPros();
            if (merge)
            {
                for (int i = 0; i < pros.Count; i++)
                {
                    if (pros[i].Barcode.IsEmpty()) continue;
                    for (int j = i + 1; j < pros.Count; j++)
                    {
                        if (!pros[i].Equals(pros[j])) continue;
                        pros[i].addNum(pros[j].Num);
                        pros[i].OriginalNum += pros[j].OriginalNum;
                        pros.RemoveAt(j--);
                    }
                }
            }
            if (resort)
            {
                var sorted = pros.GroupBy(pro => pro.ProId + pro.StyleId).SelectMany(group => group).ToList();
                pros.Clear();
                pros.AddRange(sorted);
            }
        }

        /// <summary>
        /// Puts saved lines back as they are, without running promotions (hung-up orders).
        /// </summary>
        public void RestorePros(List<OrderPro> pros)
        {
            addPro(pros);
        }
    }
}
