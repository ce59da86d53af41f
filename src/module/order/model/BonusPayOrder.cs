/*
 * Holds one bonus-points payment record as plain string properties. Its constructor is empty and
 * takes no parameters, so Newtonsoft.Json can use it to build the object.
 */
using Newtonsoft.Json;
using System;

namespace weltator.module.order.model
{
    public class BonusPayOrder
    {

        public String no { get; set; }
        /// <summary>
        /// 剩余积分
        /// </summary>
        public String left_amount { get; set; }
        /// <summary>
        /// 总价(抵扣金额)
        /// </summary>
        public String price { get; set; }
        /// <summary>
        /// 已扣积分
        /// </summary>
        public String bonus { get; set; }
        public String vip_no { get; set; }
        public String biz_no { get; set; }

        public BonusPayOrder()
        {

        }
    }
}
