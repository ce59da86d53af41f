using weltator.module.runnable.task;
using weltator.module.runnable.task.result;

namespace weltator.module.product
{
    /// <summary>
    /// Products whose barcode, multi-barcode, item no or scale label is exactly the code. Fails
    /// when there is none.
    /// </summary>
    public class FindProByCodeTask : BaseTask<FindProTaskResult>
    {
        private readonly string code;

        public FindProByCodeTask(string code)
        {
            this.code = code;
        }

        protected override FindProTaskResult Go()
        {
            var pros = ProPool.Get().Find(code);
            if (pros.Count == 0) Error("未找到条码" + code + "的商品");
            return new FindProTaskResult(pros);
        }
    }
}
