/*
 * Data model for a member, holding most numbers as strings and converting them on demand through
 * DecimalUtils and TextUtils. It also gives a card number that prefers vip_no over card_no, a
 * masked form of it, a validity check for member rights, and a copy method that duplicates a
 * chosen subset of fields.
 */
using weltator.module.order.model;
using weltator.util;
using System.Collections.Generic;

namespace weltator.module.member.model
{
    /// <summary>
    /// Pairs an activity id and a bar code with a remaining quantity as a float; Member holds a
    /// list of these.
    /// </summary>
    public class LimitSurplus
    {
        public string activity_id { get; set; }

        public string bar_code { get; set; }

        public float left_num { get; set; }
    }

    public class Member
    {
        public string name { get; set; }

        public string vip_no { get; set; }

        public string card_no { get; set; }

        public string bt_no { get; set; }
        public string tel { get; set; }

        public string cash_balance { get; set; }

        public string wallet { get; set; }

        public string present_wallet { get; set; }

        public string password { get; set; }

        public float bonus { get; set; }
        
        public string allow_debt { get; set; }

        public string debt { get; set; }

        public float discount_rate { get; set; }//会员折扣比

        public string vip_price_index { get; set; } //会员价位级别 0：N/A  1..9

        public string grade_id { get; set; } //会员等级

        public int count_card { get; set; }

        public string birthday { get; set; } //会员生日

        public string plus_expire_time { get; set; }

        public string login_times { get; set; }

        public List<JoinActivityData> join_activity_data { get; set; }
        public List<LimitSurplus> activity_product_left_num { get; set; }

        public string update_bonus { get; set; }

        public string consume_bonus { get; set; }

        /// <summary>
        /// 标记是否是输入会员卡后查询的会员
        /// </summary>
        public bool is_InputVipNoQueryVip { get; set; }


        /// <summary>
        /// 会员价位级别
        /// </summary>
        /// <returns></returns>
        public int getVipPriceIndex()
        {
            // vip_price_index is kept as a string and parsed to an int here.
            return DecimalUtils.ParseInt(vip_price_index);
        }

        /// <summary>
        /// 获取会员折扣比
        /// </summary>
        /// <returns></returns>
        public float getDiscountRate()
        {
            // Passes discount_rate through DecimalUtils.Trim with 2 decimal places.
            return DecimalUtils.Trim(discount_rate, 2);
        }

        /// <summary>
        /// 获取会员赠送余额
        /// </summary>
        /// <returns></returns>
        public float getPresentWallet()
        {
            // present_wallet is held as a string and converted through DecimalUtils.Trim with 2
            // decimal places, as getCashWallet does for cash_balance.
            return DecimalUtils.Trim(present_wallet, 2);
        }

        /// <summary>
        /// 获取会员储备金余额
        /// </summary>
        /// <returns></returns>
        public float getCashWallet()
        {
            return DecimalUtils.Trim(cash_balance, 2);
        }

        /// <summary>
        /// 登录次数
        /// </summary>
        /// <returns></returns>
        public int getLoginTimes()
        {
            return DecimalUtils.ParseInt(login_times);
        }

        /// <summary>
        /// 会员权益规则
        /// </summary>
        public string right_rule_nums { get; set; }

        /// <summary>
        /// 会员权益周期
        /// </summary>
        public string right_rule_period { get; set; }

        /// <summary>
        /// 会员权益是否有效
        /// </summary>
        public string right_is_valid { get; set; }

        /// <summary>
        /// 会员权益次数
        /// </summary>
        /// <returns></returns>
        public int GetRightRuleNum()
        {
            return DecimalUtils.ParseInt(right_rule_nums);
        }
        /// <summary>
        /// 会员权益是否有效
        /// </summary>
        /// <returns></returns>
        public bool RightIsValid()
        {
            // True only when right_is_valid is exactly "1"; null, empty, or any other value such
            // as "true" gives false.
            return !TextUtils.isEmpty(right_is_valid) && right_is_valid.Equals("1");
        }

        /// <summary>
        /// Copies only the properties listed below; properties left out keep their defaults in the
        /// new object. join_activity_data refers to the same list as the source, not a new one.
        /// </summary>
        public Member copy()
        {
            var newMember = new Member
            {
                name = this.name,
                vip_no = this.vip_no,
                card_no = this.card_no,
                bt_no = this.bt_no,
                tel = this.tel,
                wallet = this.wallet,
                password = this.password,
                bonus = this.bonus,
                allow_debt = this.allow_debt,
                discount_rate = this.discount_rate,
                vip_price_index = this.vip_price_index,
                count_card = this.count_card,
                update_bonus = this.update_bonus,
                birthday = birthday,
                grade_id = this.grade_id,
                right_is_valid = this.right_is_valid,
                right_rule_period = this.right_rule_period,
                right_rule_nums = this.right_rule_nums,
                join_activity_data = this.join_activity_data,
                login_times = this.login_times
            };
            newMember.update_bonus = this.update_bonus;
            newMember.is_InputVipNoQueryVip = this.is_InputVipNoQueryVip;
            return newMember;
        }

        public string getCardNo()
        {
            // An empty or null vip_no falls back to card_no.
            return !string.IsNullOrEmpty(vip_no) ? vip_no : card_no;
        }

        public string GetMaskCardNo()
        {
            string cardNo = getCardNo();
            // Numbers of five characters or fewer are returned unmasked. Longer ones keep the
            // first 3 and last 2 characters; for example, 12345678 becomes 123****78.
            if (cardNo.Length > 5)
            {
                cardNo = cardNo.Substring(0, 3) + "****" + cardNo.Substring(cardNo.Length - 2, 2);
            }
            return cardNo;
        }

        public string GetGradeId()
        {
            // A null or empty grade_id comes back as "", so callers can compare it without a null
            // check.
            return TextUtils.isEmpty(grade_id) ? "" : grade_id;
        }
    }
}
