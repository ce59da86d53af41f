/*
 * Carries a list of ProGeneralities in result, next to the shared error code and message.
 */
using weltator.module.product.model;
using System.Collections.Generic;

namespace weltator.net.Result
{
    public class GetCateListResult : BaseResult
    {
        public List<ProGeneralities> result { get; set; }
    }
}
