/*
 * Builds one operation-log record for upload. It is stamped at creation with the staff, the local
 * time and date, the device serial and a generated flag id, while sync_flag starts at 0.
 */
using weltator.util;
using System;

namespace weltator.module.shop.model
{
    /// <summary>
    /// 日志上报对象
    /// </summary>
    public class OpLogModel
    {
        //日志唯一标识符
        public string flag_id { get; set; }
        //用户id
        public string staff_id { get; set; }
        //用户编号
        public string staff_no { get; set; }
        //操作类型：  扫码1（实体商品）2（虚拟商品，团购）  询价3；取消交易4；上下架操作5 会员登录6  手动输入7查询会员余额和积分8  操作详情接口9  会员退出登录10
        public string operate_type { get; set; }
        //详细的操作内容，[商品名，商品条形码，价格，会员卡号，优惠券码，商品编码，操作数目，会员余额，会员积分，操作原因]
        public string operate_detail { get; set; }
        //操作时间
        public string operate_time { get; set; }
        //操作日期 yyyy-MM-dd
        public string date { get; set; }
        //设备号
        public string device_sn { get; set; }
        //0：未上传1：已上传
        public int sync_flag { get; set; }

        public OpLogModel(){}
        public OpLogModel(string type, Staff staff)
        {
            // Seeding from a fresh Guid hash keeps records created in the same instant from
            // sharing a seed; Next's upper bound is exclusive, so the number runs from 10000 to
            // 99998.
            Random rd = new Random(Guid.NewGuid().GetHashCode());
            int randomNum = rd.Next(10000, 99999);
            flag_id = (DateUtils.getTimeStamp() + randomNum).ToString() ?? "";
            operate_type = type;
            // The staff argument must not be null, because its id and no are read directly.
            staff_id = staff.id;
            staff_no = staff.no;
            operate_time = DateUtils.GetCurFormatDate();
            date = DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd");
            device_sn = DeviceUtils.getSN();
        }

        /// <summary>
        /// Chains to the two-argument constructor and then adds the detail; setDetail does the same
        /// after construction.
        /// </summary>
        public OpLogModel(string type, Staff staff, string detail)
            : this(type, staff)
        {
            operate_detail = detail;
        }

        public void setDetail(string detail)
        {
            operate_detail = detail;
        }

    }
}
