using System;
using System.Collections.Generic;
using System.Linq;
using weltator.module.product.model;
using weltator.module.runnable.task.result;
using weltator.util;

namespace weltator.module.product
{
    /// <summary>
    /// 内存商品库: the shop's products indexed by barcode, category, item no (货号), multi-barcode
    /// and weighed-item (散称) code. Lookups hand out copies, so callers may change them.
    /// </summary>
    public class ProPool
    {
        private static ProPool sInstance;

        public Map<string, Product> MapPro { get; private set; } = new Map<string, Product>();
        private Map<string, List<Product>> mMapCate = new Map<string, List<Product>>();
        private Map<string, Product> mMapNo = new Map<string, Product>();
        private Map<string, List<string>> mMapMultiCode = new Map<string, List<string>>();
        private Map<string, Product> mMapLoose = new Map<string, Product>();

        public static ProPool Get()
        {
            return sInstance ?? (sInstance = new ProPool());
        }

        public static void SetEmpty()
        {
            sInstance = null;
        }

        public void Replace(Map<string, Product> byBarcode, Map<string, List<Product>> byCate, Map<string, Product> byNo,
            Map<string, List<string>> multiCode, Map<string, Product> loose)
        {
            lock (this)
            {
                MapPro = byBarcode;
                mMapCate = byCate;
                mMapNo = byNo;
                mMapMultiCode = multiCode;
                mMapLoose = loose;
            }
        }

        public void ReplaceMultiCode(Map<string, List<string>> multiCode)
        {
            mMapMultiCode = multiCode;
        }

        /// <summary>
        /// Drops the product with this barcode from every index.
        /// </summary>
        public void Deprecate(string barCode)
        {
            lock (this)
            {
                var pro = MapPro.Get(barCode);
                MapPro.Remove(barCode);
                mMapLoose.Remove(barCode);
                if (pro == null) return;
                if (!string.IsNullOrEmpty(pro.no) && mMapNo.Get(pro.no) == pro) mMapNo.Remove(pro.no);
                if (!string.IsNullOrEmpty(pro.cate_id)) mMapCate.Get(pro.cate_id)?.Remove(pro);
            }
        }

        /// <summary>
        /// Adds or replaces a product in every index, as LoadProListTask builds them. A deprecated
        /// product is only dropped.
        /// </summary>
        public void Put(Product pro)
        {
            if (string.IsNullOrEmpty(pro.bar_code)) return;
            lock (this)
            {
                Deprecate(pro.bar_code);
                if (pro.deprecated) return;
                MapPro.Put(pro.bar_code, pro);
                if (!string.IsNullOrEmpty(pro.no)) mMapNo.Put(pro.no, pro);
                if (!string.IsNullOrEmpty(pro.cate_id))
                {
                    if (!mMapCate.ContainsKey(pro.cate_id)) mMapCate.Put(pro.cate_id, new List<Product>());
                    mMapCate.Get(pro.cate_id).Add(pro);
                }
                if ("散称".Equals(pro.type)) mMapLoose.Put(pro.bar_code, pro);
            }
        }

        /// <summary>
        /// Copies of the products this code names exactly: barcode, multi-barcode, item no. Failing
        /// those, a scale label (2-char prefix, 5-char PLU, weight in grams, check digit) gives the
        /// weighed product with the label's weight as num.
        /// </summary>
        public List<Product> Find(string code)
        {
            var found = new List<Product>();
            if (string.IsNullOrEmpty(code)) return found;
            lock (this)
            {
                found.Add(MapPro.Get(code));
                foreach (var barCode in mMapMultiCode.Get(code) ?? new List<string>()) found.Add(MapPro.Get(barCode));
                found.Add(mMapNo.Get(code));
                found = found.Where(pro => pro != null).Distinct().Select(pro => pro.Copy()).ToList();
                if (found.Count > 0 || code.Length != 13) return found;
                var loose = mMapLoose.Get(code.Substring(0, 7)) ?? mMapLoose.Get(code.Substring(2, 5));
                if (loose == null) return found;
                var weighed = loose.Copy();
                weighed.loose_bar_code = code;
                weighed.num = DecimalUtils.Trim2Str(ProductUtils.getWeightByUnit(DecimalUtils.ParseInt(code.Substring(7, 5)), weighed.unit_name), 4);
                found.Add(weighed);
                return found;
            }
        }

        /// <summary>
        /// 本地查找, no request: the first product for the code, or null.
        /// </summary>
        public Product GetProduct(string code)
        {
            return Find(code).FirstOrDefault();
        }

        /// <summary>
        /// done is called before this returns.
        /// </summary>
        public void FindProByCode(string code, Action<TaskResult<FindProTaskResult>> done)
        {
            done(new FindProByCodeTask(code).Exec());
        }
    }
}
