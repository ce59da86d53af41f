/*
 * Holds a list of products; the list is kept by reference, so the caller's later changes show
 * through.
 */
using System.Collections.Generic;
using weltator.module.product.model;

namespace weltator.module.runnable.task.result
{
    public class FindProTaskResult
    {
        public List<Product> ProList { get; set; }

        public FindProTaskResult(List<Product> proList)
        {
            ProList = proList;
        }
    }
}
