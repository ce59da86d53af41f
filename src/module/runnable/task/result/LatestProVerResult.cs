/*
 * Server reply carrying the latest product version id and its update time inside result.
 */
using Newtonsoft.Json;

using weltator.net.Result;

namespace weltator.module.runnable.task.result
{
    public class LatestProVerResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class Result
    {
        
        public string latest_version_id { get; set; }

        public string update_time { get; set; }
    }
}
