/*
 * Carries the queried Member in result.
 */
using weltator.module.member.model;

namespace weltator.net.Result
{
    public class QueryMemberResult:BaseResult
    {
        public Member result { get; set; }
    }
}
