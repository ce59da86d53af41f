/*
 * Keeps a set-aside order: its id, its display name, the expected price as a formatted string, its
 * sequence and order numbers, its member, and its product list. swap takes over the products and
 * member of a live Order, sums their real prices, and builds a display name from the product
 * names, prefixed by the member name when there is one. Time and DateTime derive display text from
 * hang_up_id through DateUtils.FormatDate.
 */
using System.Collections.Generic;
using weltator.module.member.model;
using weltator.util;

namespace weltator.module.order.model.hanguporder
{
    /// <summary>
    /// 挂单
    /// </summary>
    public class HangupOrder
    {
        /// <summary>
        /// 挂单 ID,一般就是挂单时间戳
        /// </summary>
        public string hang_up_id { get; set; }

        /// <summary>
        /// 挂单名称，一般以商品名称拼接而成
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 期望支付的价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 挂单序号，从 000 开始，顺序加 1
        /// </summary>
        public string hangup_no { get; set; }

        /// <summary>
        /// 本地订单号
        /// </summary>
        public string order_no { get; set; }

        /// <summary>
        /// 挂单会员信息
        /// </summary>
        public Member member { get; set; }

        /// <summary>
        /// 商品列表
        /// </summary>
        public List<OrderPro> pro_list { get; set; }

        /// <summary>
        /// Turns hang_up_id into a date with DateUtils.FormatDate and keeps only the time of day;
        /// DateTime below also includes a two-digit-year date.
        /// </summary>
        public string Time => DateUtils.FormatDate(hang_up_id, false).ToString("HH:mm:ss");

        public string DateTime => DateUtils.FormatDate(hang_up_id, false).ToString("yy-MM-dd HH:mm:ss");

        public HangupOrder()
        {
            // Starts with an empty list so swap can call Clear and AddRange without a null check.
            pro_list = new List<OrderPro>();
        }

        public void swap(Order order)
        {
            // Replaces any earlier contents rather than appending to them.
            pro_list.Clear();
            pro_list.AddRange(order.pro_list);
            var totalPrice = 0f;
            var name = "";
            foreach (var pro in pro_list)
            {
                totalPrice += pro.GetRealPrice();
                // Joins names with a full-width comma; products A and B give "A，B".
                name += (string.IsNullOrEmpty(name) ? "" : "，") + pro.Name;
            }

            member = order.member;
            // A member with a non-empty name is prefixed, so member X gives "会员:X，A，B"; the price
            // stays the sum of GetRealPrice over all products, formatted with DecimalUtils.Format.
            if (member != null && member.name.Length > 0)
            {
                name = "会员:" + member.name + "，" + name;
            }

            this.name = name;
            price = DecimalUtils.Format(totalPrice);
        }
    }
}
