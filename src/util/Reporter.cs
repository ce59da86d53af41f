/*
 * Records operation-log entries and uploads them in batches. Callers use Put or the event-specific
 * helpers, which build a detail string, tag it with the current staff, and, only when the shop
 * config enables reporting, queue a background task that inserts the entry into both the upload
 * table and the detail table. A timer created when Get first builds the instance drains the upload
 * table and deletes rows only after a successful post. PutDetail writes the detail table alone, so
 * those entries are never uploaded.
 */
using weltator.module.database.dbhelper;
using weltator.module.member.model;
using weltator.module.order.model;
using weltator.module.order.model.hanguporder;
using weltator.module.product.model;
using weltator.module.runnable;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.net;
using weltator.net.RestSharp;
using weltator.net.Result;
using System;
using System.Collections.Generic;
using System.Timers;

namespace weltator.util
{
    /// <summary>
    /// 操作日志上报
    /// </summary>
    public class Reporter
    {
        /// <summary>
        /// Type labels stored with each OpLogModel. The public Windows自助购 ones carry the same text
        /// that OpDetailUtils passes as literals.
        /// </summary>
        public const String TYPE_LOGIN = "登录成功";
        const String TYPE_CLEAR_ORDER = "整单清空";
        const String TYPE_CANCEL_PAY = "取消收款";
        const String TYPE_CANCEL_PAY_QUERY = "查单时手动取消";
        const String TYPE_ORDER_DISCOUNT = "整单打折";
        const String TYPE_ORDER_BARGAINING = "整单议价";
        const String TYPE_PRO_DEL = "删除商品";
        const String TYPE_PRO_EDIT = "编辑商品信息";
        const String TYPE_PRO_MODIFY_NUM = "修改商品数量";
        const String APPLY_For_OTHER_STAFF = "申请权限";
        const String TYPE_PRO_MODIFY = "修改商品";
        const String WITHDRAW_ORDER = "订单撤单";
        const String SET_PRO_AS_GIFT = "设为赠品";
        public const String TYPE_HANGUP_ORDER = "挂单";
        const String TYPE_DEL_HANGUP_ORDER = "删除挂单";
        const String TYPE_CLEAR_HANGUP_ORDER = "清空挂单";
        const String TYPE_LOGOUT = "非交班退出";
        const String TYPE_LOGOUT_HANDOVER = "交班退出";
        const String TYPE_CASH_BALANCE = "备用金收支";
        public const String TYPE_OPEN_PRACTICE_MODE = "开启练习模式";
        const String TYPE_OPEN_CASH_BOX_MANUAL = "非交易开钱箱";
        const String TYPE_OPEN_CASH_BOX_BY_BARCODE_LESS_PRO = "无码商品开钱箱";
        public const String TYPE_MEMBER_LOGIN = "Windows自助购-会员登录";
        public const String TYPE_MEMBER_LOGOUT = "Windows自助购-会员登出";
        public const String TYPE_ORDER_PRO_ADD = "Windows自助购-商品加入购物车";
        public const String TYPE_PAY_ONCE = "Windows自助购-支付收款";
        public const String TYPE_ORDER_FINISH = "Windows自助购-结算完成";
        public const String TYPE_SCAN_BARCODE_PRO = "Windows自助购-扫商品码";
        public const String TYPE_SCAN_BARCODE_PAY = "Windows自助购-扫付款码";
        public const String TYPE_SCAN_OTHER = "Windows自助购-其他";
        public const String TYPE_WINDOW_EVENT = "Windows自助购-窗口变化";
        public const String TYPE_TASK_EVENT = "Windows自助购-任务事件";
        private static Reporter sInstance;
        private Timer mTimer;

        /// <summary>
        /// Upload period in milliseconds, 120000 by default. Because it is static, the
        /// constructor's debug division changes it for the whole class.
        /// </summary>
        private static int sIntervalUpload = 2 * 60 * 1000; //2分钟上报一次
        private static Reporter mInstance;
        /// <summary>
        /// Set while a batch is being read and posted, so a timer tick that fires during an upload
        /// returns at once.
        /// </summary>
        private bool mIsUploading;

        public static Reporter Get()
        {
            return mInstance ?? (mInstance = new Reporter());
        }

        /// <summary>
        /// Upper bound on rows read and posted in one tick.
        /// </summary>
        private int MAX_COMMIT_COUNT = 500;

        private Reporter()
        {
            // When Debug.debug is set, the period drops to 120000 / 8 = 15000 ms, an upload
            // attempt every 15 seconds.
            if (Debug.debug)
            {
                //Debug状态下
                sIntervalUpload = sIntervalUpload / 8;
            }
            InitTimer();
        }

        /// <summary>
        /// Stops any earlier timer before creating a new one. System.Timers.Timer repeats by
        /// default and raises Elapsed on thread-pool threads.
        /// </summary>
        private void InitTimer()
        {
            mTimer?.Stop();
            mTimer = new Timer(sIntervalUpload);
            mTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                // Checked before the finally below, which would clear the running upload's flag.
                if (mIsUploading) return;
                try
                {
                    //不用这个定时器也可以，用旁路任务，一直在后台跑，有添加任务立马执行！
                    try {
                        if (!ReportEnable())
                        {
                            return; //不上报的话，不用计算时间
                        }
                        mIsUploading = true;
                        // Reads at most 500 rows from offset 0 of the table that Put fills. Rows
                        // written by PutDetail live in the other table and never reach this query.
                        List<OpLogModel> list = Dao().Query(MAX_COMMIT_COUNT, 0);
                        if (list != null && list.Count > 0)
                        { //大于0条才上报
                          //末端节点数据同步到云端
                            var param = new Map<string, string>();
                            param.Put("data", JsonUtils.toJson(list), KeyAlreadyExistAction.REPLACE);
                            // The whole batch is posted as one JSON array under the form key data.
                            var result = HttpRequester.PostSync<BaseResult>(ApiClient.REPORT_OP_LOG, param, 10);
                            if (result.IsSucceed())
                            {
                                // Rows are deleted only after a successful response. A failed or
                                // thrown upload leaves them to be read again from offset 0 on a
                                // later tick.
                                Dao().Delete(list);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        LogHelper.Warn("上报操作日志失败", e);
                    }
                }
                finally {
                    // Also runs when the reporting check returns early, which is harmless because
                    // the flag was not yet set.
                    mIsUploading = false;
                }
            };
            mTimer.Start();
        }



        static OpLogDao Dao()
        {
            return DaoManager.Get().OpLogDao();
        }
        static OpDetailLogDao DaoOpDetail()
        {
            return DaoManager.Get().OpDetailLogDao();
        }


        /// <summary>
        /// Builds the model with the current staff and passes it to the private Put, which checks
        /// ReportEnable again before storing anything.
        /// </summary>
        public void Put(String type, String detail)
        {

            if (!ReportEnable()) return;
            var model = new OpLogModel(type, Staff());
            model.setDetail(detail);
            Put(model);
        }

        public void Put(String type)
        {
            Put(type, "");
        }

        
        /// <summary>
        /// 放入操作日志到数据库
        /// </summary>
        /// <param name="model"></param>
        private void Put(OpLogModel model)
        {
            if (!ReportEnable()) return;
            // The insert runs later on TaskManager's stack under the "sql" key with 50. Both
            // tables get the same model, and any database exception is swallowed, so a failed
            // insert loses that entry silently.
            TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                try
                {
                    Dao().Insert(model);
                    DaoOpDetail().Insert(model);
                }
                catch (Exception)
                {
                }
            }), "sql", 50);
        }
        /// <summary>
        /// 只插入操作详情数据，不用上报
        /// </summary>
        /// <param name="model"></param>
        public void PutDetail(OpLogModel model)
        {
            // Same background path as Put, but only the detail table is written, so the upload
            // timer never sees this entry.
            if (!ReportEnable()) return;
            TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                try
                {
                    DaoOpDetail().Insert(model);
                }
                catch (Exception)
                {
                }
            }), "sql", 50);
        }

        public void DelOrderPro(OrderPro pro)
        {
            // Building the detail goes ahead when either reporting or printAUDTicket is on.
            // Storing it still depends on ReportEnable inside Put.
            var reportEnable = ReportEnable();
            var printEnable = ShopConfigUtils.get().printAUDTicket();
            if (!reportEnable && !printEnable)
            {
                return;//当不需要记录操作日志，也不用打印小票，就不用执行操作
            }
            var name = pro.Name;
            var unitName = pro.UnitName;
            var detail = "删除商品：" + name + "，数量：" + DecimalUtils.Format(pro.Num) + unitName + "。";
            var model = new OpLogModel(TYPE_PRO_DEL, Staff());
            model.setDetail(detail);
            Put(model);
        }

        public void EditProduct(Product pro,String detail)
        {
            if (!ReportEnable()) return;
            detail = "编辑商品信息【" + pro.name + "-" + pro.bar_code + "】： " + detail + "。";
            var model = new OpLogModel(TYPE_PRO_EDIT, Staff());
            model.setDetail(detail);
            Put(model);
        }

        public void ModifyOrderProNum(OrderPro pro, float oldNum, float curNum)
        {
            var name = pro.Name;
            var unitName = pro.UnitName;
            // For example, 1 changed to 2.5 with unit kg gives "名称，数量从1kg修改为2.5kg。", with both
            // amounts formatted by Format3.
            var detail = name + "，数量从" + Format3(oldNum) + unitName + "修改为" + Format3(curNum) + unitName + "。";
            Put(TYPE_PRO_MODIFY_NUM, detail);
        }
        public void ApplyForOtherStaff(String detail)
        {
            Put(APPLY_For_OTHER_STAFF, detail);
        }
        public void WithdrawOrder(string detail)
        {
            Put(WITHDRAW_ORDER, detail);
        }

        public void SetProAsGift(string detail)
        {
            Put(SET_PRO_AS_GIFT, detail);
        }

        public void TypeOrderBargaining(string detail)
        {
            Put(TYPE_ORDER_BARGAINING, detail);
        }

        public void TypeProEdit(string detail)
        {
            Put(TYPE_PRO_EDIT, detail);
        }

        public void EditOrderPro(OrderPro pro)
        {
            var name = pro.Name;
            // The subtotal is the product's GetRealPrice, formatted as money, while the quantity
            // uses Format3.
            var detail = "修改商品：" + name + "，数量：" + Format3(pro.Num) + "，小计："
                    + Format(pro.GetRealPrice()) + "。";
            Put(TYPE_PRO_MODIFY, detail);
        }

        public void ClearOrder(Order order)
        {
            var reportEnable = ReportEnable();
            // Proceeds if either reporting or printAUDTicket is enabled, as in DelOrderPro.
            var printEnable = ShopConfigUtils.get().printAUDTicket();
            if (!reportEnable && !printEnable)
            {//无需要上报也不需要打印
                return;
            }
            Member member = null;
            if (order.member != null)
            {
                member = order.member;
            }

            float totalPrice = 0;
            var s = "";
            // The product list is copied before iterating, and prices and names are read from the
            // copy.
            var orderProList = new List<OrderPro>(order.pro_list);
            foreach (var orderPro in orderProList)
            {
                totalPrice += orderPro.GetRealPrice();
                // Names are joined with "，". For example, products priced 3 and 5 give an amount
                // of 8 followed by both names.
                s += (TextUtils.isEmpty(s) ? "" : "，") + orderPro.Name;
            }
            // A member with a non-empty name is prefixed as 会员:name ahead of the product names.
            if (member != null && member.name.Length > 0)
            {
                s = "会员:" + member.name + "，" + s;
            }
            var detail = "订单信息：金额：" + DecimalUtils.Format(totalPrice) + "，" + s;
            var model = new OpLogModel(TYPE_CLEAR_ORDER, Staff());
            model.setDetail(detail);
            Put(model);
        }

        public void Logout()
        {
            Put(TYPE_LOGOUT);
        }

        public void HandoverAndLogout()
        {
            Put(TYPE_LOGOUT_HANDOVER);
        }

        public void DiscountForOrder(float discountRate)
        {
            Put(TYPE_ORDER_DISCOUNT, "整单折扣：" + Format(discountRate));
        }

        public void DelHangupOrder(HangupOrder order)
        {
            var detail = "删除挂起单，金额：" + DecimalUtils.Format(order.price) + "，" + order.name;
            OpLogModel model = new OpLogModel(TYPE_DEL_HANGUP_ORDER, Staff(), detail);
            Put(model);
        }

        public void ClearHangupOrder(Map<String, HangupOrder> hangupOrderMap)
        {
            // Logs only how many hang-up orders the map holds, not their contents.
            var detail = "删除挂起单数量：" + hangupOrderMap.Count.ToString();
            var model = new OpLogModel(TYPE_CLEAR_HANGUP_ORDER, Staff(), detail);
            Put(model);
        }

        public void CancelPay(float totalPrice)
        {
            var detail = "从支付界面返回，订单总额：" + Format(totalPrice);
            Put(TYPE_CANCEL_PAY, detail);
        }

        public void OpenCashBoxManual()
        { //非交易开钱箱
            // The public overload always logs the fixed detail 手动开钱箱.
            OpenCashBoxManual("手动开钱箱");
        }

        private void OpenCashBoxManual(String detail)
        {
            Put(TYPE_OPEN_CASH_BOX_MANUAL, detail);
        }


        /// <summary>
        /// A config read that throws counts as disabled, so every Put helper quietly does nothing.
        /// </summary>
        private static bool ReportEnable()
        {
            try {
                return ShopConfigUtils.get().reportOpLog();
            }catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Read at the moment each entry is built, so an entry names whoever is the current staff
        /// then.
        /// </summary>
        private static Staff Staff()
        {
            return ShopConfigUtils.get().GetCurStaff();
        }

        /// <summary>
        /// Quantities go through Format3, while prices and discount rates go through Format.
        /// </summary>
        private static String Format3(float v)
        {
            return DecimalUtils.Format3(v);
        }

        private static String Format(float v)
        {
            return DecimalUtils.Format(v);
        }


        public void CancelPayQuery(string no, float price)
        {
            String detail = "移动付款时手动取消查询，订单号：" + no + "，金额：" + DecimalUtils.Format(price);
            Put(TYPE_CANCEL_PAY_QUERY, detail);
        }

     
    }
}
