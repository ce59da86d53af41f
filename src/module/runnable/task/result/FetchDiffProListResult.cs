/*
 * Carries either a product list or the latest product version id and update time; each constructor
 * fills only its own half and leaves the other properties at their defaults.
 */
using System.Collections.Generic;

using weltator.module.product.model;

namespace weltator.module.runnable.task.result
{
    public class FetchDiffProListResult
    {
        public FetchDiffProListResult(string latestProVerId, string latestUpdateTime)
        {
            latest_pro_ver_id = latestProVerId;
            latest_update_time = latestUpdateTime;
        }

        public FetchDiffProListResult(List<Product> proList)
        {
            pro_list = proList;
        }

        public List<Product> pro_list { get; set; }
        public string latest_pro_ver_id { get; set; }

        public string latest_update_time { get; set; }
    }
}
