using System.Collections.Generic;

namespace weltator.module.promotion.promotionactivity
{
    /// <summary>
    /// Times when an activity applies. start_time and end_time are 10-digit Unix timestamps, which
    /// are seconds and not milliseconds.
    /// </summary>
    public class TimeLimit
    {
        /// <summary>
        /// 开始时间(10位时间戳）
        /// </summary>
        public long start_time { get; set; }

        /// <summary>
        /// 结束时间(10位时间戳）
        /// </summary>
        public long end_time { get; set; }

        /// <summary>
        /// 时间段
        /// </summary>
        public List<string> time_slot { get; set; }

        /// <summary>
        /// 周期类型 (daily每天、weekday按周循环、monthday按月循环)
        /// </summary>
        public string cycle_type { get; set; }

        /// <summary>
        /// 周期具体日期
        /// </summary>
        public string cycle_detail { get; set; }

        /// <summary>
        /// 单品赠送预计到账日期（2021-01-01）
        /// </summary>
        public string expect_date { get; set; }
    }
}
