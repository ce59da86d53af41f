using weltator.module.member.model;
using weltator.net.Result;
using System;

namespace weltator.net.result
{
    public class VipPayInfoResult : BaseResult
    {
        /// <summary>
        /// Result resolves to the class below in this namespace, not the paged one from
        /// weltator.net.Result.
        /// </summary>
        public Result result { get; set; }
    }
    public class Result
    {
        public Member vip { get; set; }//vip信息
        public String update_bonus { get; set; }//关联修改的积分
    }
}
