/*
 * Uploads one date's locally stored operation-detail log rows to the server in pages of 500, then
 * marks them synced. For today, only rows with sync_flag 0 are sent and no progress is reported.
 * For another date, every row for that date is sent. The server first opens a fetch task whose id
 * is used to report progress: status 1 at the start, 2 per page, 3 at the end, and 4 from
 * OnException on failure. The returned FetchLogTask carries the count, final offset, status and
 * task id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.database.dbhelper;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.net;
using weltator.net.Result;
using weltator.net.RestSharp;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class CommitOpLogTask : BaseTask<FetchLogTask>
    {
        private string date;

        private string mTaskId;

        /// <summary>
        /// Compared against the date when the task is constructed, formatted yyyy-MM-dd.
        /// </summary>
        private readonly bool isToday;

        public CommitOpLogTask(string date)
        {
            this.date = date;
            // Equals is called on date here, so a null date makes the constructor throw before
            // Go's empty check runs.
            isToday = date.Equals(DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd"));
        }

        protected override FetchLogTask Go()
        {
            if (this.IsEmpty(date))
            {
                Error("date不能为空");
            }

            // Interning makes every task for the same date in this process lock the same string,
            // so uploads for one date run one at a time.
            lock (string.Intern("commitOpLog" + date))
            {
                var fetchLog = new FetchLogTask();

                var dao = DaoManager.Get().OpDetailLogDao();
                var select = $"date = '{date.Replace("'", "''")}'";
                // For today, only unsynced rows are selected; flags are set only after the loop,
                // so the selected set stays fixed while pages are read by offset.
                if (isToday)
                {
                    select += " and sync_flag = 0";
                }

                int count = dao.Count(select, "date");
                fetchLog.total = count;
                int offset = 0;
                int status = 1;
                int limit = 500;
                var map = new Map<String, String>();
                map.Put("shop_id", ShopConfigUtils.get().GetShopId());
                map.Put("total_count", count + "");
                map.Put("suc_count", offset + "");
                map.Put("offset", offset + "");
                map.Put("status", status + "");
                map.Put("date", date);
                if (!isToday)
                {
                    var report = HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                        ApiClient.REPORT_FETCH_TASK_PROGRESS, map, 10);
                    this.CheckResult(report);
                    // mTaskId stays null for today, which also stops OnException from sending a
                    // failure report.
                    mTaskId = report.data["task_id"];
                    map.Put("task_id", mTaskId);
                }

                string ids = "";
                // Caps the number of pages. For example, 1200 rows gives 1200/500 + 100 = 102, and
                // the pre-decrement lets the loop run at most 101 times.
                int loop_count = count / limit + 100;
                var opLogModels = dao.Query(limit, offset, select);
                LogHelper.Info("opLogModelsCount " + opLogModels.Count);
                while (opLogModels.Count > 0 && --loop_count > 0)
                {
                    status = 2;
                    // The offset advances by the rows just read, so it also counts rows sent and
                    // is reported as suc_count.
                    offset += opLogModels.Count;
                    // The same map is reused for every page, so shop_id, date and, for past dates,
                    // task_id go with each page, and data is overwritten.
                    map.Put("data", JsonUtils.toJson(opLogModels));
                    var result = HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                        ApiClient.COMMIT_DETAIL_OP_LOG, map, 10);
                    // A failed page throws here and leaves the loop; SetSyncFlag is not reached,
                    // so rows sent earlier keep their flags.
                    this.CheckResult(result);
                    if (!isToday)
                    {
                        map.Put("suc_count", offset + "");
                        map.Put("offset", offset + "");
                        map.Put("status", status + "");
                        HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                            ApiClient.REPORT_FETCH_TASK_PROGRESS, map, 10);
                    }

                    // Builds a list of quoted flag ids, each followed by a comma, for example
                    // "'a','b',", which is passed as is to SetSyncFlag.
                    ids = opLogModels.Aggregate(ids, (current, m) => current + ("'" + m.flag_id + "',"));
                    // Waits one second between pages.
                    Sleep(1000);
                    opLogModels = dao.Query(limit, offset, select);
                }

                status = 3;
                if (!isToday)
                {
                    map.Put("suc_count", offset + "");
                    map.Put("offset", offset + "");
                    map.Put("status", status + "");
                    HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                        ApiClient.REPORT_FETCH_TASK_PROGRESS, map, 10);
                }

                // Runs for past dates too, after the final progress report.
                dao.SetSyncFlag(ids);
                fetchLog.status = status;
                fetchLog.total = count;
                fetchLog.taskId = DecimalUtils.ParseInt(mTaskId);
                fetchLog.offset = offset;
                return fetchLog;
            }
        }

        /// <summary>
        /// Reports status 4 with the exception message as remark when a server task id exists; a
        /// failure of this report is dropped so it does not replace the original error.
        /// </summary>
        protected override void OnException(Exception ex)
        {
            LogHelper.Error(ex, "上报操作明细日志失败");
            try
            {
                if (mTaskId != null)
                {
                    Map<String, String> map = new Map<String, String>();
                    map.Put("shop_id", ShopConfigUtils.get().GetShopId());
                    map.Put("remark", ex.Message);
                    map.Put("task_id", mTaskId);
                    map.Put("status", 4 + "");
                    HttpRequester.PostSync<LorsaliaResult<object>>(
                        ApiClient.REPORT_FETCH_TASK_PROGRESS, map, 10);
                }
            }
            catch (Exception exception)
            {
            }
        }
    }
}
