/*
 * Loads the full product list into ProPool, preferring the copy cached in the product table and
 * patching it with a version diff, and downloading page by page when that cache is missing, too
 * old or unusable. Go compares the stored version id with the server's latest, calls LoadOfLocal
 * or LoadProList, indexes the products, adds the multi-barcode relations, hands everything to the
 * pool in one Replace call and stores the version id. The cached rows are JSON arrays of products,
 * rewritten through Save2db after a download or a merge. The chained setters and cancel set flags
 * that Go and the paging loops read while they run.
 */
using weltator.module.product;
using weltator.module.runnable.task.result;

namespace weltator.module.runnable.task {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using util;
    using net;
    using net.RestSharp;
    using net.Result;
    using product.model;
    using database.dbhelper;
    using @global;
    using net.result;
    using weltator.module.product.model;
    using weltator.module.shop.model;

    public class LoadProListTask : BaseTask<result.LoadProTaskResult> {
        /// <summary>
        /// Passed to PostSync as its third argument, and also bounds the consecutive page failures
        /// retried in both paging loops.
        /// </summary>
        private const int MAX_ERROR_COUNT = 10;
        private Action<int, int> mActionLoadProcess;
        private Action<result.LoadProTaskResult> mActionPreLoad;
        /// <summary>
        /// When set, the local cache is never tried and products are always downloaded.
        /// </summary>
        private bool mIsActive = false;
        /// <summary>
        /// Same effect as mIsActive on the cache: Go skips LoadOfLocal and downloads every page.
        /// </summary>
        private bool mForceOnlineLoad = false;
        /// <summary>
        /// When false, per-page progress is not reported, though the three fixed stage reports in
        /// Go still are.
        /// </summary>
        private bool mProcessCallback = true;
        private bool mCanceled;
        /// <summary>
        /// Set at the start of Go and cleared just before it returns the result.
        /// </summary>
        public bool mLoading = false;
        /// <summary>
        /// Set by LoadOfLocal when a diff was merged into the cached list, and passed on in the
        /// task result.
        /// </summary>
        private bool mIsIncrLoaded = false;

        protected override result.LoadProTaskResult Go()
        {
            mLoading = true;
            var needLoadProList = true;
            var latestVersionId = "";
            // Both ids start from the stored value; if offline or the version query fails, latest
            // equals current, so a non-empty cache is used as it is.
            var currentVersionId = LocalData.Get("PRO_VER_ID_LOCAL", "");
            latestVersionId = currentVersionId;
            var latestUpdateTime = LocalData.Get("CUR_PRO_UPDATE_TIME", "");
            if (!Global.sOfflineMode)
            {
                var verResult = HttpRequester.PostSync<LatestProVerResult>(ApiClient.GET_LATEST_PRO_VER, Map(),
                    MAX_ERROR_COUNT);
                if (verResult != null && verResult.IsSucceed())
                {
                    latestVersionId = verResult.result.latest_version_id;
                    latestUpdateTime = verResult.result.update_time;
                }
            }

            var proList = new List<Product>();
            // The cache is tried only when neither flag is set and both ids are known; any
            // exception while reading it falls back to a full download.
            if (!mForceOnlineLoad && !mIsActive && !string.IsNullOrEmpty(latestVersionId) &&
                !string.IsNullOrEmpty(currentVersionId))
            {
                try
                {
                    needLoadProList = LoadOfLocal(latestVersionId, currentVersionId, proList);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "本地加载商品异常");
                    needLoadProList = true;
                }
            }

            // A download also happens when the cache gave no products, e.g. an empty product table
            // even though the version ids match.
            if ((mForceOnlineLoad | needLoadProList) || proList.Count == 0)
            {
                proList = LoadProList();
            }

            // The fixed pairs 10000/10000, 20000/20000 and 30000/30000 mark the list ready, the
            // maps built and the pool replaced, apart from the page/lastPage pairs sent during a
            // download.
            mActionLoadProcess?.Invoke(10000, 10000);
            var prolistMap = new Map<string, Product>();
            var cateMap = new Map<string, List<Product>>();
            var proCodeMap = new Map<string, Product>();
            var combMap = new Map<string, Product>();
            // Products are indexed by bar_code, by no and by cate_id; when two products share a
            // bar code or a code the later one in the list wins, and a product with an empty key
            // is left out of that map.
            foreach (var pro in proList)
            {
                string barCode = pro.bar_code;
                string cateId = pro.cate_id;
                string proCode = pro.no;
                if (!IsEmpty(barCode)) prolistMap.Put(barCode, pro, KeyAlreadyExistAction.REPLACE);
                if (!IsEmpty(proCode)) proCodeMap.Put(proCode, pro, KeyAlreadyExistAction.REPLACE);
                if (!IsEmpty(cateId))
                {
                    if (!cateMap.ContainsKey(cateId))
                        cateMap.Put(cateId, new List<Product>(), KeyAlreadyExistAction.REPLACE);
                    cateMap[cateId].Add(pro);
                }
                // Products of type "散称" are also kept in combMap under their bar code.
                if(pro.type.Equals("散称")) combMap.Put(barCode, pro, KeyAlreadyExistAction.REPLACE);
            }
            mActionLoadProcess?.Invoke(20000, 20000);
            Map<string, List<string>> multiBarcodeMap = new Map<string, List<string>>();
            // If the relations cannot be loaded, the error is logged and the pool gets an empty
            // relation map instead of the whole load failing.
            try
            {
                multiBarcodeMap = loadMultiBarcodeProRelation();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "多品码加载失败");
            }
            ProPool.Get().Replace(prolistMap, cateMap, proCodeMap, multiBarcodeMap, combMap);
            mActionLoadProcess?.Invoke(30000, 30000);
            // An empty server id falls back to the stored one before both keys are written;
            // PRO_VER_ID_TEMP is the id QueryAndReportVerIdTask reports, PRO_VER_ID_LOCAL the one
            // the next load compares against.
            if (IsEmpty(latestVersionId))
            {
                latestVersionId = currentVersionId;
            }
            LocalData.Put("PRO_VER_ID_TEMP", latestVersionId);
            LocalData.Put("PRO_VER_ID_LOCAL", latestVersionId);
            LocalData.Put("CUR_PRO_UPDATE_TIME", latestUpdateTime);
            mLoading = false;
            return new result.LoadProTaskResult(latestVersionId, latestUpdateTime, mIsIncrLoaded);
        }

        /// <summary>
        /// Fills proList from the cached rows and returns whether a full download is still needed:
        /// false when the ids match or a diff was merged, true when the ids are too far apart, the
        /// diff failed, or the ids differ and the cache is empty. Example: stored 120 and latest
        /// 125 differ by 5, within the limit of 1000 checked through DecimalUtils.Diff, so the rows
        /// are read and FetchDiffProListTask(120, 125) supplies the changes.
        /// </summary>
        private bool LoadOfLocal(string latest_version_id, string cur_version_id, List<Product> proList) {
            var needLoadProList = true;
            if (DecimalUtils.Diff(DecimalUtils.ParseInt(latest_version_id), DecimalUtils.ParseInt(cur_version_id), 2) >
                1000)
            {
                LogHelper.Warn("版本差异过大时，放弃本地数据：" + latest_version_id + "," + cur_version_id);
            }
            else
            {
                var proDao = DaoManager.Get().ProductDao();//商品列表
                var list = proDao.QueryAll();// 商品列表
                if (list != null && list.Count > 0) {
                    foreach (var e in list) {
                        // Each row holds one JSON array of products, one per downloaded page or a
                        // single row after a merge; a row that parses to null is skipped.
                        var pl = JsonUtils.fromJson<List<Product>>(e);
                        if (pl != null) proList.AddRange(pl);
                    }
                }
                if (latest_version_id.Equals(cur_version_id)) {
                    needLoadProList = false;
                }
                else{
                    // With no cached products a diff has nothing to patch, so needLoadProList
                    // stays true and Go downloads everything.
                    if (proList.Count > 0)
                    {
                        var fetchTask = new FetchDiffProListTask(DecimalUtils.ParseInt(cur_version_id),
                            DecimalUtils.ParseInt(latest_version_id));
                        var result = fetchTask.Exec();
                        if (result.IsSucceed && result?.Data?.pro_list != null) 
                        {
                            mIsIncrLoaded = true;
                            var data = result.Data;
                            // A changed product replaces its old copy (by proid); a withdrawn one is dropped.
                            var changed = new HashSet<string>(data.pro_list.Select(pro => pro.proid));
                            proList.RemoveAll(pro => changed.Contains(pro.proid));
                            // For example, cached A (proid 1) and B (proid 2) with a diff of B'
                            // (proid 2) and C (proid 3, deprecated) leave A and B'.
                            proList.AddRange(data.pro_list.Where(pro => !pro.deprecated));
                            needLoadProList = false;
                            LogHelper.Info(string.Format("增量更新商品，商品版本号跨度：{0}~{1}，数量：{2}", cur_version_id,
                                latest_version_id,
                                data.pro_list.Count));
                            // The merged list replaces all cached rows with one row, so the next
                            // start reads the patched set.
                            if (list != null) {
                                list.Clear();
                                list.Add(JsonUtils.toJson(proList));
                                Save2db(list);
                            }
                        }
                        else
                        {
                            LogHelper.Warn("增量加载商品失败");
                        }
                    }
                }

                if (mIsActive && proList.Count > 0)
                {
                }
            }
            return needLoadProList;
        }

        /// <summary>
        /// Downloads every page of 5000 products from page 1 up to the server's last_page, then
        /// queues all pages for the product table. lastPage starts at 2 so the first request is
        /// always made; with 12000 products last_page is 3 and pages 1, 2 and 3 are fetched. A
        /// failure on page 1 goes straight to Error; a failure on a later page is retried after two
        /// seconds while errCount stays within MAX_ERROR_COUNT.
        /// </summary>
        private List<Product> LoadProList()
        {
            var proList = new List<Product>();
            var cacheList = new List<string>();
            var page = 1;
            var lastPage = 2;
            var paramsMap = Map();
            var errCount = 0;
            while (page <= lastPage)
            {
                // Cancellation is checked before every page, so cancel takes effect at the next
                // page boundary.
                if (mCanceled)
                {
                    Error("商品加载已取消");
                }

                paramsMap.Clear();
                paramsMap.Put("_page_size", "5000");
                paramsMap.Put("_page", page + "");
                var httpResult = HttpRequester.PostSync<ProListResult>(ApiClient.GET_PRODUCT_LIST, paramsMap,
                    MAX_ERROR_COUNT);
                try
                {
                    CheckResult(httpResult);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    if (page > 1 && errCount <= MAX_ERROR_COUNT)
                    {
                        errCount++;
                        Sleep(2000);
                        continue;
                    }

                    Error("商品加载失败，请重试"); //线程异常
                }

                var result = httpResult.result;
                var innerList = result.data;
                if (innerList != null)
                {
                    proList.AddRange(innerList);
                    cacheList.Add(JsonUtils.toJson(innerList));
                }

                // A good page resets the failure count, so the retry limit counts consecutive
                // failures only.
                errCount = 0;
                lastPage = httpResult.result.last_page;
                if (mProcessCallback)
                {
                    mActionLoadProcess?.Invoke(page, lastPage);
                }

                // The next page follows the page number the server reports rather than the local
                // counter.
                page = ++result.current_page;
            }

            // The cache is rewritten only after every page arrived, one row per page.
            Save2db(cacheList);
            return proList;
        }

        /// <summary>
        /// Queues a task on TaskManager that empties the product table and inserts the given JSON
        /// rows, so the write happens after this method returns. The lock is taken on a string
        /// literal, which is interned and so shared by every call, keeping the delete and insert of
        /// two queued saves from interleaving.
        /// </summary>
        private void Save2db(List<string> listProJson) {
            TaskManager.Get().Enqueue(new SimpleTask(() => {
                lock ("Save2db") {
                    DaoManager.Get().ProductDao().DeleteAll();
                    DaoManager.Get().ProductDao().Insert(listProJson);
                }
            }));
        }

        /// <summary>
        /// Downloads the multi-barcode relations in pages of 2000 and groups them by
        /// multi_bar_code; rows (M, B1) and (M, B2) give M mapped to [B1, B2]. Paging follows
        /// LoadProList with a one-second pause, except that the failure count is raised before the
        /// limit is checked. QueryAndReportVerIdTask calls it on a fresh instance, whose cancel
        /// flag is never set.
        /// </summary>
        public Map<string, List<string>> loadMultiBarcodeProRelation() {
            var list = new List<MultiBarcodeProRelation>();
            var paramsMap = new Map<string, string>();
            paramsMap.Put("_page_size", "2000", KeyAlreadyExistAction.REPLACE);
            var current = 1;
            var lastPage = 2;
            var errCount = 0;
            while (current <= lastPage)
            {
                if (mCanceled) {
                    Error("cancel task");
                }
                paramsMap.Put("_page", current + "", KeyAlreadyExistAction.REPLACE);
                var httpResult = HttpRequester.PostSync<MultiBarcodeProRelationListResult>(ApiClient.GET_MULTI_BARCODE_PRO_RELATION_LIST,
                    paramsMap, MAX_ERROR_COUNT);
                if (httpResult?.result == null)
                {
                    errCount++;
                    if (current > 1 && errCount <= MAX_ERROR_COUNT)
                    {
                        Sleep(1000);
                        continue;
                    }
                    Error("多品码载失败，请重试");//线程异常
                }
                // A reply that arrived but reports failure is not retried.
                if (!httpResult.IsSucceed()) Error(httpResult.getErrMsg());
                errCount = 0;
                lastPage = httpResult.result.last_page;
                current = ++httpResult.result.current_page;
                var result = httpResult.result;
                var innerList = result.data;
                list.AddRange(innerList);
            }

            var resultMap = new Map<string, List<string>>();
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    var multiBarCode = item.multi_bar_code;
                    if (!resultMap.ContainsKey(multiBarCode))
                    {
                        resultMap.Put(multiBarCode, new List<string>(), KeyAlreadyExistAction.REPLACE);
                    }

                    resultMap.Get(multiBarCode).Add(item.bar_code);
                }
            }

            return resultMap;
        }
        /// <summary>
        /// The listener receives (page, lastPage) during a download and the fixed stage pairs from
        /// Go.
        /// </summary>
        public void SetProcessListener(Action<int, int> action) {
            mActionLoadProcess = action;
        }

        /// <summary>
        /// Returns this, so the setters can be chained before Exec.
        /// </summary>
        public LoadProListTask setIsActive(bool active) {
            mIsActive = active;
            return this;
        }

        public LoadProListTask setForceOnlineLoad(bool force) {
            mForceOnlineLoad = force;
            return this;
        }

        public LoadProListTask setProcessCallback(bool processCallback) {
            mProcessCallback = processCallback;
            return this;
        }

        /// <summary>
        /// Only sets a flag, which is read before the next page of either paging loop.
        /// </summary>
        public void cancel() {
            mCanceled = true;
        }
    }
}
