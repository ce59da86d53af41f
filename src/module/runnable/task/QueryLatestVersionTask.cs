using System;
using weltator.net;
using weltator.net.RestSharp;
using weltator.net.result;
using weltator.util;

namespace weltator.module.runnable.task
{
    /// <summary>
    /// Asks the server for the program's latest version. Returns it when it is newer than this
    /// program and the staff has not chosen to ignore it, otherwise null.
    /// </summary>
    public class QueryLatestVersionTask : BaseTask<QueryLatestVersionResult.Result>
    {
        protected override QueryLatestVersionResult.Result Go()
        {
            var result = HttpRequester.PostSync<QueryLatestVersionResult>(ApiClient.QUERY_LATEST_VERSION, Map());
            CheckResult(result);
            var soft = result.soft;
            if (soft == null) return null;
            if (soft.version_name.Equals(LocalData.Get(LocalDataKey.IGNORE_UPDATE_VERSION, ""))) return null;
            // version_name ("2.5.0") is compared with the assembly version ("2.4.0.0") part by part.
            return new Version(soft.version_name) > new Version(AppInfo.getVerNo()) ? soft : null;
        }
    }
}
