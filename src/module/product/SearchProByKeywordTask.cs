/*
 * Searches products for a keyword. Results from FindProByCodeTask come first. Then products in
 * ProPool whose barcode, name, no and cn_py, joined together, contain the keyword are added as
 * copies, skipping ids already found.
 */
using System.Collections.Generic;
using System.Linq;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.runnable.task;
using weltator.module.runnable.task.result;

namespace weltator.module.product
{
    public  class  SearchProByKeywordTask : BaseTask<FindProTaskResult> {

        private readonly  string code;
        private const  int Limit = 30;

        //最大搜索30项


        public SearchProByKeywordTask(string code) {
            this.code =code;
        }

        protected override FindProTaskResult Go() {
            var pros = new List<Product>();

            TaskResult<FindProTaskResult> result = new FindProByCodeTask(code).Exec();
            if (result.IsSucceed) {
                pros.AddRange(result.Data.ProList);
            }

            // Each id is wrapped in commas, for example ",12,34,", so a check for ",3," cannot
            // match inside 34.
            var existId = pros.Aggregate(",", (current, pro) => current + pro.proid + ",");

            // The fields are joined with nothing between them, so a match can cross a boundary. A
            // barcode ending in "12" followed by a name starting with "3" matches "123". Contains
            // is case-sensitive.
            foreach (var product in from c in from product in ProPool.Get().MapPro.Values.Where(product => !existId.Contains("," + product.proid + ","))
                                        select new { product, text = product.bar_code + product.name + product.no + product.cn_py }
                                    where c.text.Contains(code)
                                    select c.product) {
                pros.Add(product.Copy());
                // The count is checked only after an add, with Equals, so the loop breaks when the
                // list reaches exactly 30.
                if (pros.Count.Equals(Limit)) break;
               
            }

            return new FindProTaskResult(pros);
        }












    }
}
