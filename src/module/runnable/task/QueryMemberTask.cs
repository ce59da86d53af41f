/*
 * Looks up a member by a code that may be a phone number or a member number, sending the same code
 * as both phone and vip_no, and returns the member with card_no set from vip_no when that is
 * present.
 */
using weltator.module.other;

namespace weltator.module.runnable.task {
    using member.model;
    using net;
    using net.RestSharp;
    using net.Result;

    public class QueryMemberTask : BaseTask<Member> {
        private string mCode;

        public QueryMemberTask(string mCode){
            this.mCode = mCode;
        }

        protected override Member Go() {
            if (IsEmpty(mCode)) Error("会员号不能为空");
            // The search is announced on OpEventBus before the request, even if the lookup then
            // fails.
            OpEventBus.Get().NotifySearchMember(mCode);
            var @params = Map("phone", mCode)
                .Put("vip_no", mCode);
            var httpResult =
                HttpRequester.PostSync<QueryMemberResult>(ApiClient.QUERY_MEMBER, @params);
            CheckResult(httpResult);
            var member = httpResult.result;
            if (member == null) Error("找不到该会员");

            if (member != null && !string.IsNullOrEmpty(member.vip_no))
            {
                member.card_no = member.vip_no;
            }
            return member;
        }
    }
}
