/*
 * Reports a product load: the latest version id and update time it reached, plus the
 * incremental-load flag the caller passes in.
 */
using weltator.module.product.model;

namespace weltator.module.runnable.task.result
{
    public class LoadProTaskResult
    {
        public LoadProTaskResult(string latestProVerId, string latestUpdateTime, bool isIncrLoaded)
        {
            latest_pro_ver_id = latestProVerId;
            latest_update_time = latestUpdateTime;
            is_incr_loaded = isIncrLoaded;
        }

        public string latest_pro_ver_id { get; set; }

        public string latest_update_time { get; set; }

        public bool is_incr_loaded { get; set; }
    }
}
