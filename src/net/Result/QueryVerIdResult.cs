/*
 * Carries the version ids and update time used to detect changes, plus the changed products as id
 * and barcode pairs.
 */
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class QueryVerIdResult : BaseResult
    {
        public string latest_version_id { get; set; }
        public string pro_update_time { get; set; }
        public string promotion_version_id { get; set; }
        public List<PatchPro> prolist { get; set; }
    }
    public class PatchPro
    {
        public string proid { get; set; }
        public string bar_code { get; set; }

    }
}
