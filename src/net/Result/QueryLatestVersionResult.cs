/*
 * The latest version record arrives under soft, not result; every field in it, including the
 * version number, is text.
 */
using weltator.net.Result;

namespace weltator.net.result
{
    public class QueryLatestVersionResult : BaseResult
    {
        public Result soft { get; set; }
        public class Result
        {
            public string id { get; set; }
            public string soft_name { get; set; }
            public string admin_attachmen_id { get; set; }
            public string soft_url { get; set; }
            public string version_name { get; set; }
            public string version_num { get; set; }
            public string description { get; set; }
            public string update_time { get; set; }
            public string create_time { get; set; }
        }
    }
}
